/*
 * Supplies the primary and secondary shortcut key sets as lazily created instances. Outside design
 * mode, each set is built once with its parameterless constructor. In design mode, each set is
 * rebuilt on every property read, and its concrete type may come from a type name stored under a
 * current-user registry key.
 */
using System;
using System.ComponentModel;
using Jaltalia.Diagnostics;
using Microsoft.Win32;

namespace Jaltalia.Windows.Forms.Commands.Shortcuts
{
	public static class ShortcutKeysManager
	{
		private static PrimaryShortcutKeys primary;
		private static SecondaryShortcutKeys secondary;
		/// <summary>
		/// These delegates supply the type names that CreateShortcuts consults; by default they
		/// read the registry values below.
		/// </summary>
		private static Func<string> getPrimaryTypeName = GetPrimaryTypeNameFromRegistry;
		private static Func<string> getSecondaryTypeName = GetSecondaryTypeNameFromRegistry;


		/// <summary>
		/// Returns an instance of the type named by getTypeName only when in design mode and that
		/// name resolves to a type. Otherwise it returns a plain new TShortcutKeys. The cast throws
		/// if the resolved type is not a TShortcutKeys.
		/// </summary>
		private static TShortcutKeys CreateShortcuts<TShortcutKeys>(Func<string> getTypeName)
			where TShortcutKeys : new()
		{
			if (EnvironmentHelper.IsDesignMode)
			{
				var shortcutsTypeName = getTypeName();
				if (shortcutsTypeName != null)
				{
					var shortcutsType = Type.GetType(shortcutsTypeName, false);
					if (shortcutsType != null)
						return (TShortcutKeys)Activator.CreateInstance(shortcutsType);
				}
			}
			return new TShortcutKeys();
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static PrimaryShortcutKeys Primary
		{
			get
			{
				// In design mode the cached instance is ignored, so a changed registry type name
				// takes effect on the next read.
				if (primary == null || EnvironmentHelper.IsDesignMode)
					primary = CreateShortcuts<PrimaryShortcutKeys>(getPrimaryTypeName);

				return primary;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static SecondaryShortcutKeys Secondary
		{
			get
			{
				if (secondary == null || EnvironmentHelper.IsDesignMode)
					secondary = CreateShortcuts<SecondaryShortcutKeys>(getSecondaryTypeName);

				return secondary;
			}
		}

		private static string GetPrimaryTypeNameFromRegistry()
		{
			const string keyName = @"HKEY_CURRENT_USER\Software\JALTALIA\WindowsForms";
			const string valueName = "PrimaryShortcutKeysTypeName";
			// A missing key or value yields the empty string rather than null.
			return (string)Registry.GetValue(keyName, valueName, null) ?? string.Empty;
		}

		private static string GetSecondaryTypeNameFromRegistry()
		{
			const string keyName = @"HKEY_CURRENT_USER\Software\JALTALIA\WindowsForms";
			const string valueName = "SecondaryShortcutKeysTypeName";
			return (string)Registry.GetValue(keyName, valueName, null) ?? string.Empty;
		}
	}
}
