using System.ComponentModel;
using System.Windows.Forms;

namespace Jaltalia.Windows.Forms.Commands
{
	/// <summary>
	/// Basis Command für Kommandos, welche Eigenschaften der aktiven Form oder des aktive Controls otimieren.
	/// </summary>
	/// <remarks>
	/// Verwendung für zb Publish-, Back-, Close-, Next-, SaveOrder-(nur in Order)- usw. -Commands.
	/// </remarks>
	public abstract class ActiveControlCommandBase<TControl> : CommandBase where TControl : Control
	{
		/// <summary>
		/// Liefert das aktive Control, wenn es vom angegebenen Typ ist, ansonsten null.
		/// </summary>
		[Browsable(false)]
		public TControl ActiveControl
		{
			// Without a view model there is no container to search, so this yields null and the
			// command reports not ready.
			get => HasViewModel ? GetActiveControl(ViewModelChecked.ContainerControl) as TControl : null;
		}

		private Control GetActiveControl(ContainerControl containerControl)
		{
			if (containerControl == null)
			{
				return null;
			}

			// Descends through nested container controls to the innermost focused control; for
			// example, a UserControl inside the form returns the focused text box within it, not
			// the UserControl.
			return containerControl.ActiveControl is ContainerControl childContainer
				? GetActiveControl(childContainer)
				: containerControl.ActiveControl;
		}

		/// <summary>
		/// Left null, the command follows focus; set, it always acts on this control whatever has
		/// focus.
		/// </summary>
		[Browsable(true)]
		[Description("Control, auf das das Command wirkt. null für aktives Control")]
		public TControl Target { get; set; }
		
		/// <summary>
		/// Liefert das Control, auf das das Command wirkt: Target für die explizit bestimmte Control, oder für null das aktive Control
		/// </summary>
		protected TControl EffectiveTarget => Target ?? ActiveControl;

		/// <summary>
		/// Ready ist das Command, wenn das effektive Target nicht null ist.
		/// </summary>
		protected internal override bool IsTargetReady => EffectiveTarget != null;
	}
}
