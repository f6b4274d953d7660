/*
 * Hosts one UserControl of a configurable type and makes it fill the proxy. The instance is
 * created on demand, either when the handle is created or when GetUserControl is called. A type
 * change disposes the existing instance and builds one of the new type.
 */
namespace Jaltalia.Windows.Forms.ComponentModel
{
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;
	using Jaltalia.ComponentModel;

	/// <summary>
	/// Proxy für ein <see cref="UserControl"/>.
	/// </summary>
	public sealed class UserControlProxy : ContainerControl
	{
		private UserControl control;
		private Type userControlType;
		/// <summary>
		/// Once the handle exists, setting a type creates the control at once; before that,
		/// creation waits for OnHandleCreated.
		/// </summary>
		private bool wasHandleCreated;

		public UserControlProxy() 
		{
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			BackColor = System.Drawing.Color.Transparent;
			Dock = DockStyle.Fill;	
		}

		/// <summary>
		/// Type of the user control.
		/// </summary>
		[Category("Design")]
		[DefaultValue(null)]
		[TypeConverter(typeof(UserControlTypeConverter))]
		public Type UserControlType
		{
			get => userControlType;
			set
			{
				if (userControlType == value)
				{
					return;
				}

				userControlType = value;
				if (control != null)
				{
					// An existing instance is replaced; if the new type is null, none is
					// recreated.
					RecycleUserControl();
				}
				else if (wasHandleCreated)
				{
					GetUserControl();
				}
			}
		}

		/// <summary>
		/// Gets the user control.
		/// </summary>
		/// <returns>The user control, or <see langword="null"/> if <see cref="UserControlType" /> is <see langword="null"/>.</returns>
		public UserControl GetUserControl()
		{
			if (UserControlType == null)
			{
				return null;
			}

			if (control == null)
			{
				// Activator needs a public parameterless constructor, and the cast fails if the
				// type is not a UserControl.
				control = (UserControl)Activator.CreateInstance(UserControlType);
				Controls.Add(control);
				control.Dock = DockStyle.Fill;
			}

			return control;
		}

		/// <summary>
		/// Recycles the <see cref="UserControl" />.
		/// </summary>
		public void RecycleUserControl()
		{
			if (control == null)
			{
				return;
			}
			// The old control is removed and disposed before its replacement is added, so only one
			// child is hosted at a time.
			Controls.Remove(control);
			control.Dispose();
			control = null;
			GetUserControl();
		}

		public T GetUserControl<T>() where T : UserControl
		{
			// Throws when no type is set or the instance is not a T.
			return (GetUserControl() as T) ?? throw new InvalidOperationException(typeof(T).Name);
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			// Set before creating the control, so later changes to UserControlType create
			// instances immediately.
			wasHandleCreated = true;
			GetUserControl();
			base.OnHandleCreated(e);
		}

		private sealed class UserControlTypeConverter : TypeConverterBase
		{
			protected override Type BaseType => typeof(UserControl);
		}
	}
}
