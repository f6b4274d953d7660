/*
 * Supplies WCF plumbing shared by hosts and clients. It holds prebuilt bindings with their URI
 * schemes per binding type and security mode, the WCF timeout, and lookup of request types by full
 * name. It also raises events when channel factories and service hosts are created or hosts close.
 * Every binding is streamed, accepts messages up to Int32.MaxValue bytes, and gets its timeouts
 * and reader quotas from OnBindingCreated. The bindings are built during static initialization, so
 * they keep the WcfTimeout value read at that moment.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text.RegularExpressions;
using System.Xml;
using Jaltalia.Collections;
using Jaltalia.Configuration;
using Jaltalia.Internal;
using Jaltalia.ServiceModel;

namespace Jaltalia.Messaging.Internal
{
    public static class HostingHelper
    {
        const string serviceReplacement = "${prefix}Service.svc";
        /// <summary>
        /// Applied with serviceReplacement, this turns "GetOrderRequest" into
        /// "GetOrderService.svc"; names not ending in "Request" do not match.
        /// </summary>
        static readonly Regex replaceRequestPostfix = new Regex("(?'prefix'.*)Request$", RegexOptions.Compiled);
        /// <summary>
        /// Six entries, one binding per binding type and security mode: HTTP uses http without
        /// security and https otherwise, while NetTcp uses net.tcp in all three modes.
        /// </summary>
        static readonly Dictionary<BindingType, IDictionary<SecurityMode, ServletHostingInfo>> hostingInfoItems = new Dictionary<BindingType, IDictionary<SecurityMode, ServletHostingInfo>>
        {
            {
                BindingType.BasicHttp,
                new Dictionary<SecurityMode, ServletHostingInfo>
                {
                    { SecurityMode.None, new ServletHostingInfo("http", CreateHttpBinding(SecurityMode.None)) },
                    { SecurityMode.Transport, new ServletHostingInfo("https", CreateHttpBinding(SecurityMode.Transport)) },
                    { SecurityMode.TransportWithMessageCredential, new ServletHostingInfo("https", CreateHttpBinding(SecurityMode.TransportWithMessageCredential)) }
                }
            },
            {
                BindingType.NetTcp,
                new Dictionary<SecurityMode, ServletHostingInfo>
                {
                    { SecurityMode.None, new ServletHostingInfo("net.tcp", CreateNetTcpBinding(SecurityMode.None)) },
                    { SecurityMode.Transport, new ServletHostingInfo("net.tcp", CreateNetTcpBinding(SecurityMode.Transport)) },
                    { SecurityMode.TransportWithMessageCredential, new ServletHostingInfo("net.tcp", CreateNetTcpBinding(SecurityMode.TransportWithMessageCredential)) }
                }
            }
        };

        /// <summary>
        /// Falls back to ten minutes when JaltaliaServiceConfiguration.Current supplies no value,
        /// for example when Current is null.
        /// </summary>
        internal static TimeSpan WcfTimeout => JaltaliaServiceConfiguration.Current?.WcfTimeout ?? TimeSpan.FromMinutes(10);

        static Dictionary<string, Type> CreateRequestTypes()
        {
            // ToLookup followed by First keeps the first type when several implementations share a
            // FullName, where ToDictionary alone would throw on the duplicate key.
            return InterfaceImplementationInspector<IRequestBase>.Instance.ImplementationTypes
                .ToLookup(type => type.FullName)
                .ToDictionary(item => item.Key, item => item.First());
        }

        public static event EventHandler<WcfChannelFactoryCreatedEventArgs> ChannelFactoryCreated;

        internal static void OnChannelFactoryCreated(ChannelFactory factory, Type interfaceType)
        {
            // The factory is also the sender; with no subscribers, nothing is raised.
            ChannelFactoryCreated?.Invoke(factory, new WcfChannelFactoryCreatedEventArgs(factory, interfaceType));
        }

        public static event EventHandler<WcfServiceHostCreatedEventArgs> ServiceHostCreated;

        internal static void OnServiceHostCreated(ServiceHost host, Type interfaceType)
        {
            ServiceHostCreated?.Invoke(host, new WcfServiceHostCreatedEventArgs(host, interfaceType));
        }

        public static event EventHandler<EventArgs> ServiceHostClosing;

        internal static void OnServiceHostClosing(object sender)
        {
            ServiceHostClosing?.Invoke(sender, EventArgs.Empty);
        }

        static void OnBindingCreated(Binding binding, XmlDictionaryReaderQuotas quotas)
        {
            // Send and receive timeouts share one value; the quotas lift reader limits to
            // Int32.MaxValue, except nesting depth, which is capped at 255.
            binding.SendTimeout = binding.ReceiveTimeout = WcfTimeout;
            quotas.MaxArrayLength = Int32.MaxValue;
            quotas.MaxBytesPerRead = Int32.MaxValue;
            quotas.MaxDepth = 255;
            quotas.MaxNameTableCharCount = Int32.MaxValue;
            quotas.MaxStringContentLength = Int32.MaxValue;
        }

        static BasicHttpBinding CreateHttpBinding(SecurityMode securityMode)
        {
            var result = new BasicHttpBinding(GetSecurityMode<BasicHttpSecurityMode>(securityMode))
            {
                TransferMode = TransferMode.Streamed,
                MaxReceivedMessageSize = Int32.MaxValue
            };

            // Only TransportWithMessageCredential asks for client certificates at both levels; the
            // other modes use UserName at message level and no transport client credential.
            if (securityMode == SecurityMode.TransportWithMessageCredential)
            {
                result.Security.Message.ClientCredentialType = BasicHttpMessageCredentialType.Certificate;
                result.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
            }
            else
            {
                result.Security.Message.ClientCredentialType = BasicHttpMessageCredentialType.UserName;
                result.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
            }

            OnBindingCreated(result, result.ReaderQuotas);
            return result;
        }

        static NetTcpBinding CreateNetTcpBinding(SecurityMode securityMode)
        {
            var result = new NetTcpBinding(GetSecurityMode<System.ServiceModel.SecurityMode>(securityMode))
            {
                TransferMode = TransferMode.Streamed,
                MaxReceivedMessageSize = Int32.MaxValue
            };

            // As for HTTP, only TransportWithMessageCredential requires certificates; the other
            // modes request no client credentials at either level.
            if (securityMode == SecurityMode.TransportWithMessageCredential)
            {
                result.Security.Message.ClientCredentialType = MessageCredentialType.Certificate;
                result.Security.Transport.ClientCredentialType = TcpClientCredentialType.Certificate;
            }
            else
            {
                result.Security.Message.ClientCredentialType = MessageCredentialType.None;
                result.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
            }

            OnBindingCreated(result, result.ReaderQuotas);
            return result;
        }

        /// <summary>
        /// Maps by member name, e.g. Transport becomes BasicHttpSecurityMode.Transport; Enum.Parse
        /// throws ArgumentException when the target enum has no member of that name.
        /// </summary>
        static TSecurityMode GetSecurityMode<TSecurityMode>(SecurityMode securityMode) => (TSecurityMode)Enum.Parse(typeof(TSecurityMode), securityMode.ToString());

        /// <summary>
        /// Built on the first TryGetRequestType call; Lazy's default mode runs CreateRequestTypes
        /// once even under concurrent first calls.
        /// </summary>
        static readonly Lazy<Dictionary<string, Type>> requestTypes = new Lazy<Dictionary<string, Type>>(CreateRequestTypes);

        internal static bool TryGetRequestType(string requestName, [MaybeNullWhen(false)] [NotNullWhen(true)] out Type type) =>
            requestTypes.Value.TryGetValue(requestName, out type) && type != null;

        static Type[] GetGenericArguments(Type requestType)
        {
            // The walk starts at the base type and stops at a constructed RequestMessageBase<,>,
            // at a type whose base is RequestBase, or at a type whose base is null. For class
            // GetOrder : RequestMessageBase<A, B> it stops at once and returns { A, B }. A
            // non-generic stopping type gives an empty array. A requestType without a base type
            // makes type.BaseType throw NullReferenceException.
            Type type = requestType.BaseType;
            while (type.BaseType != null && type.BaseType != typeof(RequestBase) && (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(RequestMessageBase<,>)))
                type = type.BaseType;

            if (!type.IsGenericType)
                return Type.EmptyTypes;

            return type.GetGenericArguments();
        }


        /// <summary>
        /// Pairs the URI scheme with the binding for one binding type and security mode.
        /// </summary>
        sealed class ServletHostingInfo
        {
            internal string Scheme { get; }
            internal Binding Binding { get; }

            internal ServletHostingInfo(string scheme, Binding binding)
            {
                Scheme = scheme;
                Binding = binding;
            }
        }
    }
}
