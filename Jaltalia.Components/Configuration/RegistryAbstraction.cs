/*
 * Provides per-user storage of values addressed by a key and a name. On Windows it reads and
 * writes the current user's registry hive; elsewhere it reads environment variables and rejects
 * writes. The choice is made once, in the static constructor, from the same OS check that
 * IsAvailable reports. Callers work only through the CurrentUser instance via IImplementation.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Jaltalia.Serialization;

namespace Jaltalia.Configuration
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class RegistryAbstraction
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static IImplementation CurrentUser { get; }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool IsAvailable => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

        static RegistryAbstraction() => CurrentUser = IsAvailable ? (IImplementation)new WindowsImplementation(Registry.CurrentUser) : new EnvironmentVariableImplementation();

        private sealed class EnvironmentVariableImplementation : IImplementation
        {
            [return: MaybeNull]
            T IImplementation.GetValue<T>(string key, string name)
            {
                // Key and name are joined with a dot, so key "App" and name "Width" read the
                // variable "App.Width", whose text StringConvert.ToValue converts to T.
                return StringConvert.ToValue<T>(Environment.GetEnvironmentVariable(key + '.' + name));
            }

            void IImplementation.SetValue<T>(string key, string name, T value)
            {
                throw new PlatformNotSupportedException();
            }
        }

        private sealed class WindowsImplementation : IImplementation
        {
            private readonly RegistryKey root;

            internal WindowsImplementation(RegistryKey root) => this.root = root;

            [return: MaybeNull]
            T IImplementation.GetValue<T>(string key, string name)
            {
                using (RegistryKey rk = root.OpenSubKey(key))
                {
                    // A missing subkey yields null through ?.; otherwise the stored value is cast
                    // directly, so T must match its registry type, e.g. int for a DWORD.
                    return (T)rk?.GetValue(name);
                }
            }

            void IImplementation.SetValue<T>(string key, string name, T value)
            {
                // CreateSubKey opens the key, creating it if needed, with write access.
                using (RegistryKey rk = root.CreateSubKey(key))
                {
                    // A null value deletes the name, and DeleteValue throws if that name does not
                    // exist.
                    if (value == null)
                    {
                        rk.DeleteValue(name);
                    }
                    else
                    {
                        rk.SetValue(name, value);
                    }
                }
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public interface IImplementation
        {
            [return: MaybeNull]
            T GetValue<T>(string key, string name);
            void SetValue<T>(string key, string name, T value);
        }
    }
}
