/*
 * Immutable data for one received broadcast: the message name, key and notification kind. It can
 * only be created inside this assembly.
 */
#region Using Directives

using System;

#endregion

namespace Jaltalia.Windows.Forms
{
	public sealed class BroadcastEventArgs : EventArgs
	{
		internal BroadcastEventArgs(string messageName, string key, BroadcastNotificationKind notificationKind)
		{
			MessageName = messageName;
			Key = key;
			NotificationKind = notificationKind;
		}

		public string MessageName { get; }

		public string Key { get; }

		public BroadcastNotificationKind NotificationKind { get; }
	}
}
