/*
 * Immutable value describing how a request is bound: binding type, security mode and options.
 */
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.Messaging.Internal
{
    [SuppressMessage("Performance", "CA1815:Override equals and operator equals on value types")]
    public readonly struct RequestBindingInfo
    {
        /// <summary>
        /// Defaults give no security and required metadata; default(RequestBindingInfo) skips this
        /// constructor and yields zero enum values instead.
        /// </summary>
        public RequestBindingInfo(BindingType bindingType, SecurityMode securityMode = SecurityMode.None, RequestBindingOptions options = RequestBindingOptions.MetadataRequired)
        {
            BindingType = bindingType;
            SecurityMode = securityMode;
            Options = options;
        }

        public BindingType BindingType { get; }
        public SecurityMode SecurityMode { get; }
        public RequestBindingOptions Options { get; }
    }
}
