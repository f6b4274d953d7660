using System;
using Jaltalia.Data.Interfaces;

namespace Jaltalia.ServiceModel.Internal
{
    /// <summary>
    /// A reviser is used only for exception types for which CanHandleExceptionType returns true.
    /// </summary>
    internal interface IExceptionReviser
    {
        /// <summary>
        /// gets a value indicating if the reviser is able to handle the specific exception type
        /// </summary>
        bool CanHandleExceptionType(Type exceptionType);

        Exception Revise(Exception exception, UpdateRecordInformation record, string cancellationId);
    }
}
