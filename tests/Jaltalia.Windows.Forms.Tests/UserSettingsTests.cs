/*
 * Checks that UserSettingsPersister stores a form's bounds, window state and extra properties
 * through the registry provider set in the constructor. SaveAndReload saves one form on the Ui
 * thread, then loads the settings into a second form that starts at different bounds and returns
 * what was restored. AutoLoadSettings is off, so loading happens only on the explicit Load call.
 * The tests cover a full round trip, off-screen bounds, ClearAllSettings and minimized windows.
 */
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Jaltalia.ComponentModel;
using Jaltalia.ComponentModel.Internal;
using Xunit;

namespace Jaltalia.Windows.Forms.Tests
{
    public sealed class UserSettingsTests
    {
        /// <summary>
        /// Serves as the key under which the extra property is saved and read.
        /// </summary>
        private enum Setting { Zoom }

        private sealed class SettingsForm : XtraForm { }

        public UserSettingsTests() => UserSettingsPersister.Initialize(new RegistryPersistenceProvider());

        private static (Rectangle Bounds, int? Zoom, FormWindowState State) SaveAndReload(Rectangle bounds, FormWindowState state, int zoom)
        {
            return Ui.Run(() =>
            {
                using (var form = new SettingsForm { StartPosition = FormStartPosition.Manual, Bounds = bounds })
                {
                    var persister = new UserSettingsPersister { ContainerControl = form, AutoLoadSettings = false };
                    // The Saving event adds the zoom value to the stored properties.
                    persister.Saving += (_, e) => e.Properties.Add(Setting.Zoom, zoom);
                    // The window state is set before Save so that it is stored with the bounds.
                    form.WindowState = state;
                    persister.Save();
                }

                // The second form starts at 0,0,300,200, so unchanged bounds show that nothing was
                // restored.
                using (var form = new SettingsForm { StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(0, 0, 300, 200) })
                {
                    int? read = null;
                    var persister = new UserSettingsPersister { ContainerControl = form, AutoLoadSettings = false };
                    // The Loading event reads the stored zoom back into read.
                    persister.Loading += (_, e) => read = e.Properties.Get<int>(Setting.Zoom);
                    persister.Load();
                    return (form.Bounds, read, form.WindowState);
                }
            });
        }

        [Fact]
        public void BoundsAndPropertiesOfAFormAreSavedAndReadBack()
        {
            var (bounds, zoom, _) = SaveAndReload(new Rectangle(40, 30, 420, 310), FormWindowState.Normal, 150);

            Assert.Equal(new Rectangle(40, 30, 420, 310), bounds);
            Assert.Equal(150, zoom);
        }

        [Fact]
        public void BoundsOutsideTheScreenAreNotRestored()
        {
            var (bounds, zoom, _) = SaveAndReload(new Rectangle(-5000, -5000, 420, 310), FormWindowState.Normal, 80);

            // Bounds at -5000,-5000 are not restored, but the zoom still comes back.
            Assert.Equal(new Rectangle(0, 0, 300, 200), bounds);
            Assert.Equal(80, zoom);
        }

        [Fact]
        public void ClearedSettingsAreGone()
        {
            SaveAndReload(new Rectangle(40, 30, 420, 310), FormWindowState.Normal, 150);
            UserSettingsPersister.ClearAllSettings();

            var loaded = Ui.Run(() =>
            {
                using var form = new SettingsForm();
                var persister = new UserSettingsPersister { ContainerControl = form, AutoLoadSettings = false };
                bool raised = false;
                // Loading is not raised when no settings are stored.
                persister.Loading += (_, _) => raised = true;
                persister.Load();
                return raised;
            });

            Assert.False(loaded);
        }

        [Theory]
        [InlineData(FormWindowState.Maximized, FormWindowState.Maximized)]
        [InlineData(FormWindowState.Minimized, FormWindowState.Normal)]
        public void MinimizedWindowsAreNotRestoredMinimized(FormWindowState saved, FormWindowState restored)
        {
            Assert.Equal(restored, SaveAndReload(new Rectangle(40, 30, 420, 310), saved, 100).State);
        }
    }
}
