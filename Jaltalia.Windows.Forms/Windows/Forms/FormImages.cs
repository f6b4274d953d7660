using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;
using Jaltalia.Diagnostics;

namespace Jaltalia.Windows.Forms {

	/// <summary>
	/// Central storage place for all images used within this framework. If images of the same names
	/// (be careful on the subtle difference of the letter A) in this class are registered in the 
	/// PrimaryFormImages resource manager, their will be used instead of the images in this class
	/// Use this component in the project the UserControl and/or dialogs are in to assign a project
	/// specific image your app the <see cref="FormImages"/> but keep the standard ones
	/// you won't need to retype the image name if 
	/// <list type="bullet">
	///     <item>
	///         they are stored in a resource file, e.g. properties.Resources, named PrimaryFormImages. 
	///         This resource is used instead of the same named 
	///         resource in this <see cref="FormImages"/>, but all new may be added.
	///     </item>
	///     
	///     <item>
	///         the primary resource manager entered <see cref="Registry" /> under HKEY_CURRENT_USER\Software\JALTALIA\WindowsForms  entry "PrimaryFormImagesTypeName" (string type) and set to the fully qualified name of a resource type containing a ResourceManager. The central type is used then instead of the PrimaryResourceManagers in this class, but all new may be added.
	///     </item>
	/// </list>
	/// </summary>
	public static class FormImages {
		private static ResourceManager ?resourceManager;

		/// <summary>
		/// Primary <see cref="System.Resources.ResourceManager"/> to get images from
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static ResourceManager ResourceManager {
			// Created lazily on first access and then reused for every image lookup; there is no
			// locking, so concurrent first calls may each create one.
			get {
				if (resourceManager == null) {
					resourceManager = new ResourceManager("Jaltalia.Windows.Forms.FormImages", typeof(FormImages).Assembly);
				}

				return resourceManager;
			}
		}

		/// <summary>
		/// Gets or sets resource <see cref="CultureInfo"/> to use to load images.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static CultureInfo? Culture { get; set; }

		private static ResourceManager? primaryResourceManager;
		
		/// <summary>
		/// Gets program wide unique <see cref="ResourceManager"/> to use before our own version
		/// This is used if the application has its own FormImages resource with implementations of the
		/// <see cref="ResourceManager"/> properties here, we want to take their version first
		/// </summary>
		public static ResourceManager? PrimaryResourceManager {
			get {
				Type? resourceType;
				// The registry type name is read only while EnvironmentHelper reports design mode;
				// at run time the primary manager comes from the setter alone. A failed lookup is
				// not cached, so the registry is read again on each access while it stays null.
				if (primaryResourceManager == null
				    && EnvironmentHelper.IsDesignMode
				    && TryGetType(getPrimaryResourceManagerTypeName.Invoke(), out resourceType)) {
				    primaryResourceManager = new ResourceManager(resourceType);
				}
				return primaryResourceManager;
			}
			// Setting null turns off the override, and in design mode the registry lookup is then
			// retried on the next read.
			set { primaryResourceManager = value; }
		}

		/// <summary>
		/// Held in a delegate field so the registry read can be replaced without changing the
		/// getter.
		/// </summary>
		private static Func<string> getPrimaryResourceManagerTypeName = GetPrimaryResourceManagerTypeName;


		private static bool TryGetType(string typeName, [NotNullWhen(true)] out Type? resourceType) {
			resourceType = null;
			if (typeName.IsNullOrWhiteSpace()) {
				return false;
			}

			// With throwOnError false an unknown or unloadable type name gives false instead of an
			// exception, so a bad registry value simply means no primary manager.
			resourceType = Type.GetType(typeName, throwOnError: false);

			if (resourceType == null) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Falls back to an empty string both when the key or value is missing and when
		/// Registry.GetValue returns null, so TryGetType sees a blank name and returns false.
		/// </summary>
		private static string GetPrimaryResourceManagerTypeName()
			=> (string)Microsoft.Win32.Registry
					.GetValue(@"HKEY_CURRENT_USER\Software\JALTALIA\WindowsForms", 
                        "PrimaryFormImagesTypeName", 
						string.Empty)
                  ?? string.Empty;

		private static TResourceValue? GetResourceValue<TResourceValue> (string resourceName)
			where TResourceValue : class {
			TResourceValue? resourceValue = null;

			#region Primary resource
			if (PrimaryResourceManager != null) {
				// A resource name missing from the primary manager yields null, which falls
				// through to this assembly's own images below; an entry of another type throws
				// InvalidCastException.
				resourceValue = (TResourceValue?)PrimaryResourceManager.GetObject(resourceName, Culture);
			}
			#endregion

			// Null when neither manager has the name, so every image property can return null.
			return resourceValue ?? (TResourceValue?)ResourceManager.GetObject(resourceName, Culture);
		}

		/// <summary>
		/// The explicit nameof arguments below override CallerMemberName; the resource key is
		/// always the exact property name, including the 32 suffix for large images.
		/// </summary>
		private static Bitmap? GetBitmap([CallerMemberName] string resourceName = "") => GetResourceValue<Bitmap>(resourceName);

		public static Bitmap? ImageAddNew => GetBitmap(nameof(ImageAddNew));

		public static Bitmap? ImageAddNew32 => GetBitmap(nameof(ImageAddNew32));

		public static Bitmap? ImageContextCommit => GetBitmap(nameof(ImageContextCommit));

		public static Bitmap? ImageContextCommit32 => GetBitmap(nameof(ImageContextCommit32));

		public static Bitmap? ImageContextRollback => GetBitmap(nameof(ImageContextRollback));

		public static Bitmap? ImageContextRollback32 => GetBitmap(nameof(ImageContextRollback32));

		public static Bitmap? ImageCancelExecution => GetBitmap(nameof(ImageCancelExecution));

		public static Bitmap? ImageCancelExecution32 => GetBitmap(nameof(ImageCancelExecution32));

		public static Bitmap? ImageDelete => GetBitmap(nameof(ImageDelete));

		public static Bitmap? ImageDelete32 => GetBitmap(nameof(ImageDelete32));

		public static Bitmap? ImageRemove => GetBitmap(nameof(ImageRemove));

		public static Bitmap? ImageRemove32 => GetBitmap(nameof(ImageRemove32));

		public static Bitmap? ImageDocumentEdit => GetBitmap(nameof(ImageDocumentEdit));

		public static Bitmap? ImageDocumentEdit32 => GetBitmap(nameof(ImageDocumentEdit32));

		public static Bitmap? ImageDocumentNew => GetBitmap(nameof(ImageDocumentNew));

		public static Bitmap? ImageDocumentNew32 => GetBitmap(nameof(ImageDocumentNew32));

		public static Bitmap? ImageEditCopy => GetBitmap(nameof(ImageEditCopy));

		public static Bitmap? ImageEditCopy32 => GetBitmap(nameof(ImageEditCopy32));

		public static Bitmap? ImageEditCut => GetBitmap(nameof(ImageEditCut));

		public static Bitmap? ImageEditCut32 => GetBitmap(nameof(ImageEditCut32));

		public static Bitmap? ImageEditPaste => GetBitmap(nameof(ImageEditPaste));

		public static Bitmap? ImageEditPaste32 => GetBitmap(nameof(ImageEditPaste32));

		public static Bitmap? ImageEditRedo => GetBitmap(nameof(ImageEditRedo));

		public static Bitmap? ImageEditRedo32 => GetBitmap(nameof(ImageEditRedo32));

		public static Bitmap? ImageEditUndo => GetBitmap(nameof(ImageEditUndo));

		public static Bitmap? ImageEditUndo32 => GetBitmap(nameof(ImageEditUndo32));

		public static Bitmap? ImageEditDelete => GetBitmap(nameof(ImageEditDelete));

		public static Bitmap? ImageEditDelete32 => GetBitmap(nameof(ImageEditDelete32));

		public static Bitmap? ImageFileExit => GetBitmap(nameof(ImageFileExit));

		public static Bitmap? ImageFileExit32 => GetBitmap(nameof(ImageFileExit32));

		public static Bitmap? ImageFileOpen => GetBitmap(nameof(ImageFileOpen));

		public static Bitmap? ImageFileOpen32 => GetBitmap(nameof(ImageFileOpen32));

		public static Bitmap? ImageFileSave => GetBitmap(nameof(ImageFileSave));

		public static Bitmap? ImageFileSave32 => GetBitmap(nameof(ImageFileSave32));

		public static Bitmap? ImageFileSaveAs => GetBitmap(nameof(ImageFileSaveAs));

		public static Bitmap? ImageFileSaveAs32 => GetBitmap(nameof(ImageFileSaveAs32));

		public static Bitmap? ImageFind => GetBitmap(nameof(ImageFind));

		public static Bitmap? ImageFind32 => GetBitmap(nameof(ImageFind32));

		public static Bitmap? ImageKeys => GetBitmap(nameof(ImageKeys));

		public static Bitmap? ImageNavigateNext => GetBitmap(nameof(ImageNavigateNext));

		public static Bitmap? ImageNavigateNext32 => GetBitmap(nameof(ImageNavigateNext32));

		public static Bitmap? ImageNavigatePrevious => GetBitmap(nameof(ImageNavigatePrevious));

		public static Bitmap? ImageNavigatePrevious32 => GetBitmap(nameof(ImageNavigatePrevious32));

		public static Bitmap? ImageOk => GetBitmap(nameof(ImageOk));

		public static Bitmap? ImageOk32 => GetBitmap(nameof(ImageOk32));

		public static Bitmap? ImagePrinter => GetBitmap(nameof(ImagePrinter));

		public static Bitmap? ImagePrinter32 => GetBitmap(nameof(ImagePrinter32));

		public static Bitmap? ImagePrinterPreferences => GetBitmap(nameof(ImagePrinterPreferences));

		public static Bitmap? ImagePrinterPreferences32 => GetBitmap(nameof(ImagePrinterPreferences32));

		public static Bitmap? ImageRefresh => GetBitmap(nameof(ImageRefresh));

		public static Bitmap? ImageRefresh32 => GetBitmap(nameof(ImageRefresh32));

		public static Bitmap? ImageUserControl => GetBitmap(nameof(ImageUserControl));

		public static Bitmap? ImageUp => GetBitmap(nameof(ImageUp));

		public static Bitmap? ImageDown => GetBitmap(nameof(ImageDown));

		public static Bitmap? ImageMoveUp => GetBitmap(nameof(ImageMoveUp));

		public static Bitmap? ImageMoveUp32 => GetBitmap(nameof(ImageMoveUp32));

		public static Bitmap? ImageMoveDown => GetBitmap(nameof(ImageMoveDown));

		public static Bitmap? ImageMoveDown32 => GetBitmap(nameof(ImageMoveDown32));

		public static Bitmap? ImageShare => GetBitmap(nameof(ImageShare));
	}
}
