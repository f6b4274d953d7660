/*
 * Carries an external task request's id, worker id, business key, typed variables and extension
 * properties, all settable.
 */
namespace Jaltalia.Workflow.Messaging
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public interface IExternalTaskRequestBase
    {
        string Id
        {
            get;
            set;
        }

        string WorkerId
        {
            get;
            set;
        }

        string BusinessKey
        {
            get;
            set;
        }

        IReadOnlyDictionary<string, IVariableValueDto> Variables
        {
            get;
            set;
        }

        IReadOnlyDictionary<string, string> ExtensionProperties
        {
            get;
            set;
        }

        /// <summary>
        /// Runs the request and produces an ExternalTaskReply asynchronously; tenantId may be null.
        /// </summary>
        Task<ExternalTaskReply> ExecuteLocalAsync(long? tenantId);
    }
}
