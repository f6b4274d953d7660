using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Jaltalia.Windows.Forms.Commands
{
    using System.Drawing;

    using Jaltalia.Gui;
    using Jaltalia.Windows.Forms.Interfaces;

    using PersistenceFramework;

    /// <summary>
    /// Represents an action in the GUI.
    /// </summary>
    public interface IJaltaliaCommand
    {
        /// <summary>
        /// Gets a value indicating whether the <see cref="IJaltaliaCommand.ExecuteCommand"/> method can be executed.
        /// </summary>
        /// <param name="parameter">An optional parameter.</param>
        /// <returns><c>true</c>, if the <c>ExecuteCommand</c> method can be executed, <c>false</c> otherwise.</returns>
        bool CanExecute(object parameter = null);

        /// <summary>
        /// Invokes the command on domain command target or on form command targets.
        /// </summary>
        /// <param name="parameter">An optional parameter.</param>
        void ExecuteCommand(object parameter = null);

#pragma warning disable CA1033
#pragma warning disable CA1716 // Bezeichnerrichtlinien testen: Schlüsselwörtern nicht als Namespaceteil
        /// <summary>
        /// Occurs when changes occur that affect whether or not the command should execute.
        /// </summary>
        event EventHandler CanExecuteChanged; // ReSharper disable ExplicitCallerInfoArgument
#pragma warning restore CA1033

        /// <summary>
        /// Adds a target to the command.
        /// </summary>
        /// <param name="target">The Windows Forms target control.</param>
        void AddTarget(Component target);

        /// <summary>
        /// Removes the target.
        /// </summary>
        /// <param name="target">The Windows Forms target control.</param>
        void RemoveTarget(Component target);

        /// <summary>
        /// forces an image update and an RefreshMinimalWidth
        /// </summary>
        void UpdateTargetImages();

        /// <summary>
        /// Determines if a registeres KeyEventArgs is the registered command's shortcut
        /// and executes the command. The shortcut is set by using <see cref="Shortcut "/> property.
        /// </summary>
        /// <param name="keys">data object for an KeyEventArgs event</param>
        /// <returns>true if the shortcut was recognized otherwise false</returns>
        bool TryHandleKeyPressed(Keys keys);

        /// <summary>
        /// Updates the <see cref="IJaltaliaCommand"/> according to access control permissions of the current user.
        /// </summary>
        void RefreshPermission();

        /// <summary>
        /// Gets the default image.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        Image DefaultImage { get; }

        /// <summary>
        /// Gets the name of this jaltalia command.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// prepares the command for container loaded event
        /// </summary>
        void ContainerControlLoaded();

        /// <summary>
        /// calls all domain command collector items to initialize the domain specific properties
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        void InitializeDomainSpecificProperties();

        /// <summary>
        /// performs initialization tasks like:
        /// Image.MinimalWidth = Math.Max(ImageList.ImageWidth + ImagePaddingRight, value)
        /// </summary>
        /// <param name="force">if set to <c>true</c> [force].</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        void OnUpdate(bool force);
    }
}
