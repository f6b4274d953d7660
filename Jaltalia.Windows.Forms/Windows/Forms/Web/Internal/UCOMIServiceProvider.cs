using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Jaltalia.Windows.Forms.Web.Internal
{
    /// <summary>
    /// <para>Provides access to services implemented by an object. This is the managed
    /// definition for the native interface IServiceProvider.</para>
    /// </summary>
    [ComImport]
    [ComVisible(true)]
    [Guid("6D5140C1-7436-11CE-8034-00AA006009FA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    // native API
    internal interface UCOMIServiceProvider
    {
        // native API
        /// <summary>
        /// Gets an implementation of an interface that provides a particular service.
        /// </summary>
        /// <param name="guidService">[in] The GUID for the service that is required.</param>
        /// <param name="refId">[in] A reference to the identifier of the interface that the
        /// caller wants to be returned.</param>
        /// <param name="result">The requested interface pointer.</param>
        /// <returns>An HRESULT value.</returns>
        /// <remarks>
        /// <para>
        /// The service can be identified with a service identifier (SID), which is a GUID
        /// that is defined for each service. In general, there is only one class of object
        /// that implements a service and it therefore uses the same CLSID as its SID.
        /// </para>
        /// </remarks>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        // native API
        int QueryService([In] ref System.Guid guidService, [In] ref System.Guid refId, out System.IntPtr result);
    }
}
