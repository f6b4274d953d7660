/*
 * Adapts a typed delegate to IExceptionReviser. It accepts TException and any subclass. Revise
 * casts the exception and returns whatever the delegate builds from the exception, record and
 * cancellation id.
 */
using System;
using Jaltalia.Data.Interfaces;

namespace Jaltalia.ServiceModel.Internal
{
    internal sealed class ExceptionReviser<TException> : IExceptionReviser where TException : Exception
    {
        private readonly Func<TException, UpdateRecordInformation, string, Exception> revise;

        internal ExceptionReviser(Func<TException, UpdateRecordInformation, string, Exception> revise)
        {
            this.revise = revise;
        }

        bool IExceptionReviser.CanHandleExceptionType(Type exceptionType)
        {
            return typeof(TException).IsAssignableFrom(exceptionType);
        }

        Exception IExceptionReviser.Revise(
            Exception exception,
            UpdateRecordInformation record,
            string cancellationId)
        {
            // The cast throws InvalidCastException for an exception not assignable to TException.
            return this.revise((TException)exception, record, cancellationId);
        }
    }
}
