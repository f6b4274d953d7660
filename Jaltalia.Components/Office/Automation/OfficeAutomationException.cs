/*
 * Exception for Office automation failures, marked serializable and UserCausedException, with the
 * three usual constructors and a private one that the runtime uses to rebuild a serialized
 * instance.
 */
using System;
using System.Runtime.Serialization;
using Jaltalia.Diagnostics;

namespace Jaltalia.Office.Automation
{
    [Serializable]
    [UserCausedException]
    public sealed class OfficeAutomationException : Exception
    {
        public OfficeAutomationException()
        {
        }

        public OfficeAutomationException(string message)
            : base(message)
        {
        }

        public OfficeAutomationException(string message, Exception inner)
            : base(message, inner)
        {
        }

        private OfficeAutomationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
