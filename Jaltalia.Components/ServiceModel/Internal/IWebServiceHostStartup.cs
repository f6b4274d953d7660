/*
 * Starts and stops a web service host; RunTask exposes a task callers can await. EditorBrowsable
 * hides it from IntelliSense.
 */
namespace Jaltalia.ServiceModel.Internal
{
    using System.ComponentModel;
    using System.Threading.Tasks;
    using Jaltalia.Messaging.Internal;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IWebServiceHostStartup
    {
        void Start(IWebServiceHostProvider provider, string hostName, SecurityMode echoSecurityMode);

        void Stop();

        Task RunTask { get; }
    }
}
