/*
 * Accepts only the exact non-generic FaultException type, not subclasses such as
 * FaultException<T>. It rebuilds the fault from its reason, code and action alone.
 */
using System;
using System.ServiceModel;
using Jaltalia.Data.Interfaces;

namespace Jaltalia.ServiceModel.Internal
{
    internal sealed class FaultExceptionReviser : IExceptionReviser
    {
        bool IExceptionReviser.CanHandleExceptionType(Type exceptionType)
        {
            return exceptionType == typeof(FaultException);
        }

        Exception IExceptionReviser.Revise(
            Exception exception,
            UpdateRecordInformation record,
            string cancellationId)
        {
            var api = (FaultException)exception;
            return new FaultException(api.Reason, api.Code, api.Action);
        }
    }
}
