using System.Runtime.Serialization;

namespace Jaltalia.Windows.Forms.Web.Internal
{
    /// <summary>
    /// command identifier
    /// </summary>
#pragma warning disable IDE1006 // common names
    internal enum CommandId
    {
        #region Command Family: OLECMDID_MSODC_MISCEX

        /// <summary>
        /// Specifies that OLEAppsActivated be set to false for OLE control sites at document open.
        /// </summary>
        [EnumMember]
        IDM_NOACTIVATENORMALOLECONTROLS = 2332,

        /// <summary>
        /// Specifies that AppsActivated be set to false for OLE designtime control sites at
        /// document open.
        /// </summary>
        [EnumMember]
        IDM_NOACTIVATEDESIGNTIMECONTROLS = 2333,

        /// <summary>
        /// Specifies that AppsActivated be set to false for managed code controls, such as java applets, at document
        /// open.
        /// </summary>
        [EnumMember]
        IDM_NOACTIVATEJAVAAPPLETS = 2334,

        /// <summary>
        /// Specifies that URL fixups on paste should be suppressed. Active in editable documents only.
        /// </summary>
        [EnumMember]
        IDM_NOFIXUPURLSONPASTE = 2335
        #endregion
    }
}
