/*
 * A designer-placeable component that forwards matching broadcasts. At runtime it subscribes to
 * the process-wide BroadcastListener.Instance. When a broadcast's MessageName equals its own, it
 * raises Notification with itself as sender. Dispose removes the subscription.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Drawing;

using Jaltalia.ComponentModel.Internal;
using Jaltalia.Diagnostics;

#endregion

namespace Jaltalia.Windows.Forms
{
	[ToolboxItem(true)]
	[ToolboxBitmap(typeof(FormMessages), "Design.BroadcastNotifier.png")]
	public sealed class BroadcastNotifier : Component
	{
		public BroadcastNotifier()
			: this(null)
		{
		}

		public BroadcastNotifier(IContainer container)
		{
			container?.Add(this);

			// At design time nothing is hooked, so the designer never receives broadcasts.
			if (EnvironmentHelper.IsRuntimeMode)
				BroadcastListener.Instance.BroadcastOccurred += BroadcastOccurred;
		}

		[Description("Name der Meldung, auf die reagiert wird")]
		public string MessageName { get; set; }

		[Description("Ein Broadcast wurde empfangen")]
		public event EventHandler<BroadcastEventArgs> Notification;

		protected override void Dispose(bool disposing)
		{
			// Unsubscribing matters because the singleton's event holds a reference to this
			// component. Without it, a disposed component would stay alive and keep raising
			// Notification.
			if (disposing && EnvironmentHelper.IsRuntimeMode)
				BroadcastListener.Instance.BroadcastOccurred -= BroadcastOccurred;

			base.Dispose(disposing);
		}

		private void BroadcastOccurred(object sender, BroadcastEventArgs e)
		{
			// Plain string equality, which is case-sensitive. A null MessageName matches only
			// broadcasts whose name is also null.
			if (e.MessageName == MessageName)
				Notification?.Invoke(this, e);
		}
	}
}
