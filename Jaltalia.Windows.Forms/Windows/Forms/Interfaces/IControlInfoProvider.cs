using System.Collections.Generic;

namespace Jaltalia.Windows.Forms.Interfaces
{
    using Jaltalia.Gui;

    /// <summary>
    /// Define the method to get all ControlInfos of that component
    /// </summary>
    internal interface IControlInfoProvider // ReSharper disable once UnusedMemberInSuper.Global
    {
        /// <summary>
        /// Returns an enumerable; callers that iterate twice should copy it first.
        /// </summary>
        IEnumerable<IControlInfo> GetAllControlInfos();
    }
}
