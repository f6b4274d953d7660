namespace Jaltalia.Mail;

[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
internal partial class LogMessages {
    private static global::System.Resources.ResourceManager resourceMan;
    private static global::System.Globalization.CultureInfo resourceCulture;

    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal LogMessages() {
    }
    
    /// <summary>
    ///   Returns the cached ResourceManager instance used by this class.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Resources.ResourceManager ResourceManager {
        get {
            if (object.ReferenceEquals(resourceMan, null)) {
                global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Jaltalia.Mail.LogMessages", typeof(LogMessages).Assembly);
                resourceMan = temp;
            }
            return resourceMan;
        }
    }
    
    /// <summary>
    ///   Overrides the current thread's CurrentUICulture property for all
    ///   resource lookups using this strongly typed resource class.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Globalization.CultureInfo Culture {
        get {
            return resourceCulture;
        }
        set {
            resourceCulture = value;
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to {0}.
    /// </summary>
    internal static string ExceptionMessage {
        get {
            return ResourceManager.GetString("ExceptionMessage", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Mail '{0}' sent.
    /// </summary>
    internal static string MailSent {
        get {
            return ResourceManager.GetString("MailSent", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Nonfatal exception occured while sending mail: {0}.
    /// </summary>
    internal static string NonFatalException {
        get {
            return ResourceManager.GetString("NonFatalException", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Outlook mail '{0}' created.
    /// </summary>
    internal static string OutlookMailCreated {
        get {
            return ResourceManager.GetString("OutlookMailCreated", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Send operation failed: {0}.
    /// </summary>
    internal static string SendException {
        get {
            return ResourceManager.GetString("SendException", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to Send operation failed: {0}. {1}.
    /// </summary>
    internal static string SendExceptionWithDetails {
        get {
            return ResourceManager.GetString("SendExceptionWithDetails", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Looks up a localized string similar to ShellExecute mail '{0}' created.
    /// </summary>
    internal static string ShellExecuteMailCreated {
        get {
            return ResourceManager.GetString("ShellExecuteMailCreated", resourceCulture);
        }
    }
}
