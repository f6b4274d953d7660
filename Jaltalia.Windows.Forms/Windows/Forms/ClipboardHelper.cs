using System.Diagnostics.CodeAnalysis;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Jaltalia.Windows.Forms.Runtime.InteropServices.Internal;

namespace Jaltalia.Windows.Forms
{
	public static class ClipboardHelper
{
		/// <summary>
		/// Gets whether the specified data object exists in the clipboard in the specified
		/// format.
		/// </summary>
		/// <param name="format">The format of the data object to check for.</param>
		/// <returns>True if data using the specified clipboard format is present in the clipboard; otherwise, false.</returns>
		private static  bool ContainsCore(string format)
		{
			if(!TryGetDataObject(out IDataObject? dataObject))
				return false;

			return dataObject.GetDataPresent(format, false);
		}

	    /// <summary>
		/// Gets a value indicating whether the Clipboard contains text data.
		/// </summary>
		/// <value><c>true</c> if clipboard contains text; otherwise, <c>false</c>.</value>
		public static bool ContainsText
		{
			get
			{
				return ContainsCore(DataFormats.UnicodeText);
			}
		}

		/// <summary>
		/// Determines whether the Clipboard contains image data.
		/// </summary>
		/// <returns>true if the Clipboard contains data in the System.Windows.Forms.DataFormats.Bitmap format; otherwise, false.</returns>
		public static bool ContainsImage
		{
			get
			{
				return ContainsCore(DataFormats.Bitmap);
			}
		}

		public static void SetText(string text)
		{
			// The clipboard needs a single-threaded apartment, so the call runs on a dedicated STA
			// thread and Join blocks until it finishes, whatever apartment the caller is in.
			// A failure there is thrown again on the caller's thread, where it does not end the process.
			ExceptionDispatchInfo? error = null;
			var thread = new Thread(() => { try { Clipboard.SetText(text); } catch (Exception exception) { error = ExceptionDispatchInfo.Capture(exception); } });
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join();
			error?.Throw();
		}
		public static string GetText()
		{
			string text = "";
			// Stays empty if the clipboard holds no text.
			var thread = new Thread(() => text = Clipboard.GetText());
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join();
			return text;
		}

		internal static bool TryGetDataObject([MaybeNullWhen(false), NotNullWhen(true)] out IDataObject? dataObject)
		{
			// Zero retries: one attempt only, so a busy clipboard gives false at once.
			return TryGetDataObject(0, 100, out dataObject);
		}

		/// <summary>
		/// Retrieves the data that is currently on the clipboard using <see cref="NativeMethods.OleGetClipboard"/>.
		/// </summary>
		/// <param name="retryTimes">the number of retryTimes</param>
		/// <param name="retryDelay">the delay between two call in ms</param>
		/// <param name="dataObject">A data object that was obtained from the OLE clipboard, or null on failure.</param>
		/// <returns>true if the operation succeeded; otherwise, false.</returns>
		private static bool TryGetDataObject(int retryTimes, int retryDelay, [MaybeNullWhen(false), NotNullWhen(true)] out IDataObject? dataObject)
		{
			dataObject = null;

			System.Runtime.InteropServices.ComTypes.IDataObject? data = null;

			int retrieveResult;
			do
			{
				retrieveResult = NativeMethods.OleGetClipboard(ref data);
				if (retrieveResult != NativeMethods.S_OK)
				{
					// With retryTimes n there are at most n+1 attempts; for example 3 retries and
					// 100 ms give four calls and up to 300 ms of sleep.
					if (retryTimes-- <= 0)
						return false;
					Thread.Sleep(retryDelay);
				}
			} while (retrieveResult != NativeMethods.S_OK);

			if (data == null)  // Sanity check
				return false;
			// A COM object is wrapped in a DataObject even when the cast succeeds, so callers
			// always get a managed wrapper around it.
			dataObject = data as IDataObject;
			if (dataObject == null
			|| System.Runtime.InteropServices.Marshal.IsComObject(data))
				dataObject = new DataObject(data);

			return true;
		}
	}
}
