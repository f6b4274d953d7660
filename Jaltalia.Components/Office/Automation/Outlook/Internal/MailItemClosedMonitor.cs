/*
 * Reports whether one Outlook mail item ends up sent or abandoned. The item is tagged with a fresh
 * id in a custom MAPI property, and its Close and Send events are hooked. A discard on close
 * raises MailCanceled. Send swaps those hooks for an ItemAdd hook on the sent-items folder plus a
 * one-second timer, and whichever claims the shared flag first decides the outcome, the timer
 * scanning the folder itself.
 */
#region Using Directives

using Jaltalia.Message;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Threading;
using System.Threading.Tasks;

#endregion

namespace Jaltalia.Office.Automation.Outlook.Internal {
	internal sealed class MailItemClosedMonitor {
		private const string monitorHeader =
			"http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/X-MailItemMonitor";

		private readonly ComAwareEventInfo closeInfo = new ComAwareEventInfo(typeof(ItemEvents_10_Event), "Close");
		/// <summary>
		/// Kept so the same delegate instances can be removed later.
		/// </summary>
		private ItemEvents_10_CloseEventHandler closeHandler;

		private readonly dynamic mailItem;

		private readonly string monitorId;

		private readonly ComAwareEventInfo sendInfo = new ComAwareEventInfo(typeof(ItemEvents_10_Event), "Send");
		private ItemEvents_10_SendEventHandler sendHandler;

		private readonly dynamic sentFolder;
		private readonly ComAwareEventInfo sentInfo = new ComAwareEventInfo(typeof(ItemEvents_Event), "ItemAdd");
		private ItemsEvents_ItemAddEventHandler sentHandler;

		private static readonly string[] monitorHeaderArray = new[] { monitorHeader };
		private int wasMailSentCalled;

		internal MailItemClosedMonitor(object mailItem) {
			if (mailItem is null) {
				throw new ArgumentNullException(nameof(mailItem));
			}

			this.mailItem = mailItem;
			// Read now because the sent copy is looked for in this folder after Send.
			sentFolder = this.mailItem.SaveSentMessageFolder;
			monitorId = Diagnostics.EnvironmentHelper.NewGuidString(false);
			// The id carries over into the sent copy, letting IsDesiredMailItem tell it apart from
			// other mail in the folder.
			this.mailItem.PropertyAccessor.SetProperty(monitorHeader, monitorId);

			AddMailItemEventHandlers();
		}

		#region MailCanceled Event

		internal event EventHandler MailCanceled;

		#endregion

		#region MailSent Event

		internal event EventHandler<MailSentEventArgs> MailSent;

		#endregion

		private void AddMailItemEventHandlers() {
			closeHandler = MailItem_Close;
			sendHandler = MailItem_Send;

			closeInfo.AddEventHandler(mailItem, closeHandler);
			sendInfo.AddEventHandler(mailItem, sendHandler);
		}

		private void RemoveMailItemEventHandlers() {
			closeInfo.RemoveEventHandler(mailItem, closeHandler);
			sendInfo.RemoveEventHandler(mailItem, sendHandler);
		}

		private void AddSentFolderEventHandlers() {
			sentHandler = MailItem_Sent;

			sentInfo.AddEventHandler(sentFolder.Items, sentHandler);
		}

		private void RemoveSentFolderEventHandlers() {
			sentInfo.RemoveEventHandler(sentFolder.Items, sentHandler);
		}

		private void MailItem_Close(ref bool cancel) {
			if (MessageManager.Show(ComponentMessages.DiscardEmailDecisionText,
				ComponentMessages.DiscardEmailDecisionCaption, JaltaliaMessageIcon.Question, DiscardEmailDecision.Cancel, false,
				GetOutlookWindow()) == DiscardEmailDecision.Discard) {
				// Unhooked first so the discarding Close below does not re-enter this handler.
				RemoveMailItemEventHandlers();

				mailItem.Close(OlInspectorClose.olDiscard);

				MailCanceled?.Invoke(this, EventArgs.Empty);
			} else {
				// Any choice but Discard, including the default Cancel, keeps the item open.
				cancel = true;
			}
		}

		[SuppressMessage("Reliability", "CA2008:Do not create tasks without passing a TaskScheduler", Justification = "Task.Delay nimmt keinen TaskScheduler")]
		private void MailItem_Send(ref bool cancel) {
			// cancel stays false, so the send proceeds.
			RemoveMailItemEventHandlers();
			AddSentFolderEventHandlers();

			Task.Delay(TimeSpan.FromSeconds(1)).ContinueWith(task => Timeout());
		}

		/// <summary>
		/// Only the first caller gets false, and that call sets the flag, so just one of
		/// MailItem_Sent and Timeout raises an event.
		/// </summary>
		private bool WasMailSentCalled => Interlocked.CompareExchange(ref wasMailSentCalled, 1, 0) != 0;

		private bool IsDesiredMailItem(dynamic item) {
			return item.PropertyAccessor.GetProperties(monitorHeaderArray)[0] as string == monitorId;
		}

		private void MailItem_Sent(dynamic item) {
			// The id is checked first so unrelated arrivals in the folder do not claim the flag.
			if (!IsDesiredMailItem(item) || WasMailSentCalled) {
				return;
			}

			RemoveSentFolderEventHandlers();

			MailSent?.Invoke(this, new MailSentEventArgs(item));
		}

		private void Timeout() {
			if (WasMailSentCalled) {
				return;
			}

			RemoveSentFolderEventHandlers();

			dynamic items = sentFolder.Items;

			// Sorted newest first. Indexing is 1-based, so with 25 items n runs 1 to 10, with 3
			// items 1 to 3, and with none the loop is skipped and MailCanceled follows.
			items.Sort("[SentOn]", true);

			for (int i = System.Math.Min(items.Count, 10), n = 1; n <= i; n++) {
				if (IsDesiredMailItem(items[n])) {
					MailSent?.Invoke(this, new MailSentEventArgs(items[n]));

					return;
				}
			}

			MailCanceled?.Invoke(this, EventArgs.Empty);
		}

		private static IntPtr GetOutlookWindow() {
			return Jaltalia.Runtime.InteropServices.Internal.NativeMethods.FindWindow("rctrl_renwnd32", null);
		}
	}
}
