/*
 * Decides whether an exception is of a type that warrants a retry.
 */
using System;

namespace Jaltalia.Messaging
{
    public interface IRetryExceptionTypeCollection
    {
        bool IsRetryException(Exception exception);
    }
}
