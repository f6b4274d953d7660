using System.Globalization;

namespace Jaltalia.Globalization
{
    /// <summary>
    /// Sets the culture and UI culture of the current thread until disposed, then restores the previous ones.
    /// </summary>
    public sealed class CultureSwitch : IDisposable
    {
        private readonly CultureInfo previousCulture = Thread.CurrentThread.CurrentCulture;
        private readonly CultureInfo previousUICulture = Thread.CurrentThread.CurrentUICulture;

        /// <summary>
        /// Switches both cultures to the language id (LCID); 0 means no language was given and keeps the current ones.
        /// </summary>
        public CultureSwitch(int languageId)
            : this(languageId == 0 ? null : CultureInfo.GetCultureInfo(languageId))
        {
        }

        public CultureSwitch(CultureInfo culture)
            : this(culture, culture)
        {
        }

        public CultureSwitch(CultureInfo culture, CultureInfo uiCulture)
        {
            if (culture != null)
                Thread.CurrentThread.CurrentCulture = culture;
            if (uiCulture != null)
                Thread.CurrentThread.CurrentUICulture = uiCulture;
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = previousCulture;
            Thread.CurrentThread.CurrentUICulture = previousUICulture;
        }
    }
}
