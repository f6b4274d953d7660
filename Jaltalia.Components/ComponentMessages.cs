namespace Jaltalia {
    using System;
    
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse, um lokalisierte Zeichenfolgen usw. zu suchen.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
    // -Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um einen Member hinzuzufügen oder zu entfernen, bearbeiten Sie die ".ResX"-Datei und führen dann ResGen
    // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal partial class ComponentMessages {
        
        /// <summary>
        /// This class is internal, so these texts can be read only inside this assembly, unlike
        /// ComponentErrors.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Null means every lookup uses the calling thread's CurrentUICulture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ComponentMessages() {
        }
        
        /// <summary>
        ///   Gibt die vom ResourceManager
        ///   -Klasse. zurück.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    // The base name differs from the one ComponentErrors uses, so the two classes
                    // read separate resource sets.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Jaltalia.ComponentMessages", typeof(ComponentMessages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Überschreibt die CurrentUICulture-Eigenschaft für alle Ressourcenzuordnungen
        ///   -Suchen, die diese stark typisierte Ressourcenklasse verwenden.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            // This is static, so setting it changes the culture of every lookup in this class on
            // all threads.
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die E-Mail hat unvorhergesehenen Inhalt. Soll diese E-Mail verworfen werden? ähnelt.
        /// </summary>
        internal static string DiscardEmailDecisionCaption {
            get {
                // Caption that goes with DiscardEmailDecisionText. No placeholders.
                return ResourceManager.GetString("DiscardEmailDecisionCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die In der eingegangenen E-Mail können Sie nicht prüfen, ob
        ///der anfordernde Benutzer gegebenenfalls die Bearbeitungsrechte besitzt
        /// Falls Sie die E-Mail verarbeiten, sollten Sie eine eigene Prüfung durchführen!
        /// Soll diese E-Mail verworfen werden? ähnelt.
        /// </summary>
        internal static string DiscardEmailDecisionText {
            // The text contains embedded line breaks, and they reach the display unchanged.
            get {
                return ResourceManager.GetString("DiscardEmailDecisionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die subjectAltName übereinstimmend aus ähnelt.
        /// </summary>
        internal static string IdentityFromAlternativeName {
            // A phrase fragment that is joined with other text, not a full sentence.
            get {
                return ResourceManager.GetString("IdentityFromAlternativeName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die subject übereinstimmend aus ähnelt.
        /// </summary>
        internal static string IdentityFromSubject {
            get {
                return ResourceManager.GetString("IdentityFromSubject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die bis ähnelt.
        /// </summary>
        internal static string IdentityValidity {
            // A single word whose meaning depends on the text it is combined with.
            get {
                return ResourceManager.GetString("IdentityValidity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sie verwenden folgendes Zertifikat: ähnelt.
        /// </summary>
        internal static string PresentedCertificate {
            // Ends in a colon, and the certificate details follow it.
            get {
                return ResourceManager.GetString("PresentedCertificate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Variable &apos;{0}&apos; hat geändert ähnelt.
        /// </summary>
        internal static string VariableChanged {
            // {0} is the variable name, in single quotes.
            get {
                return ResourceManager.GetString("VariableChanged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Variable &apos;{0}&apos; hat Version geändert ähnelt.
        /// </summary>
        internal static string VersionChanged {
            // {0} is the variable name, in single quotes.
            get {
                return ResourceManager.GetString("VersionChanged", resourceCulture);
            }
        }
    }
}
