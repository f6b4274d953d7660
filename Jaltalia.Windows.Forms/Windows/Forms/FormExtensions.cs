using System;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Jaltalia.Diagnostics;

namespace Jaltalia.Windows.Forms
{
	public static class FormExtensions
	{
		/// <summary>Creates a temporary screenshot of all screens.</summary>
		/// <param name="suppressException">If true, any exception will be ignored and the method returns <see cref="String.Empty"/>.</param>
		/// <returns>The filename of the resulting image.</returns>
		public static string CreateScreenshot(bool suppressException)
		{
            string result = string.Empty;
            try
			{
				// The bitmap covers the whole virtual screen so that all monitors fit.
				var screen = new System.Drawing.Bitmap(SystemInformation.VirtualScreen.Width, SystemInformation.VirtualScreen.Height);
				try
				{
					using (var graphics = System.Drawing.Graphics.FromImage(screen))
					{
						// The copy starts at the virtual screen's origin, which may be negative.
						graphics.CopyFromScreen(SystemInformation.VirtualScreen.X, SystemInformation.VirtualScreen.Y, 0, 0, screen.Size);
					}

					// GetTempFileName creates an empty file; the image is written to that name
					// with ".png" appended.
					result = Path.GetTempFileName() + ".png";
					screen.Save(result, ImageFormat.Png);
				}
				finally
				{
					// The bitmap is disposed even when the copy or the save throws.
					screen?.Dispose();
				}
			}
			catch
			{
				if (!suppressException)
				{
					throw;
				}
				// With suppressException set, every failure returns an empty string instead of a
				// filename.
				result = string.Empty;
			}
            return result;
        }

        /// <summary>Activates the form without stealing back the focus.</summary>
        /// <remarks>If the user moves away from the associated application the form will be forgotten and never brought back to focus.</remarks>
        /// <param name="form">The form to activate.</param>
        /// <param name="callbackScheduler">When to execute the continuation.</param>
        public static void ActivateAsync(this Form form, TaskScheduler callbackScheduler)
        {
            // The continuation runs through callbackScheduler after the current call returns, so
            // Activate happens later on that scheduler's thread.
            Task.Delay(0)
                .ContinueWith(task => form.Activate(), callbackScheduler);
        }
    }
}
