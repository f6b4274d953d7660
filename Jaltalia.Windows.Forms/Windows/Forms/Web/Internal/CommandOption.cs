using System.Runtime.Serialization;

namespace Jaltalia.Windows.Forms.Web.Internal
{
    /// <summary>
    /// OLECMDEXECOPT codes passed as nCmdExecOpt to IOleCommandTarget.Exec after a cast to uint.
    /// Keep the numbers unchanged.
    /// </summary>
    internal enum CommandOption
    {
        /// <summary>
        /// Default: see command group
        /// </summary>
        [EnumMember]
        OLECMDEXECOPT_DODEFAULT = 0,

        /// <summary>
        /// Prompt the user
        /// </summary>
        [EnumMember]
        OLECMDEXECOPT_PROMPTUSER = 1,

        /// <summary>
        /// Do not prompt the user
        /// </summary>
        [EnumMember]
        OLECMDEXECOPT_DONTPROMPTUSER = 2,

        /// <summary>
        /// Display help
        /// </summary>
        [EnumMember]
        OLECMDEXECOPT_SHOWHELP = 3
    }
}
