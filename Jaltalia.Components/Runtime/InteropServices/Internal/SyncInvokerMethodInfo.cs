namespace Jaltalia.Runtime.InteropServices.Internal
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Reflection;

    /// <summary>
    /// Implementierung einer <see cref="MethodInfo"/> für eine <see cref="ISyncInvokerCommand" />
    /// </summary>
    internal sealed class SyncInvokerMethodInfo:MethodInfo
    {
        private readonly string name;

        /// <summary>
        /// A new empty array on each call.
        /// </summary>
        static Attribute[] EmptyAttributes
        {
            get
            {
                return [];
            }
        }

        static ParameterInfo[] EmptyParameters
        {
            get
            {
                return [];
            }
        }


        /// <summary>
        /// Shared descriptor for the generic entry point whose first argument names the command to
        /// run.
        /// </summary>
        internal static SyncInvokerMethodInfo InvokeMethod { get; } = new SyncInvokerMethodInfo(nameof(SyncInvokerObject.InvokeMethod));

        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="SyncInvokerMethodInfo"/>-Klasse
        /// </summary>
        /// <param name="name">Name der this.Method</param>
        internal SyncInvokerMethodInfo(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Gibt die Attribute an, die der Memberinfo zugeordnet sind.
        /// </summary>
        public override MethodAttributes Attributes
        {
            get
            {
                // Plain metadata flags; this method has no real IL behind it.
                return MethodAttributes.PrivateScope;
            }
        }

        /// <summary>
        /// Ruft die Klasse ab, die die Deklaration dieser Methode darstellt.
        /// </summary>
        public override Type DeclaringType
        {
            get
            {
                return typeof(SyncInvokerObject);
            }
        }

        /// <summary>
        /// Gibt die Deklarationsmethode der ersten Implementierung dieser Methode im Vererbungshierarchie zurück. Gibt den MethodInfo -Wert zurück, der die obersten Deklaration oder Definition der Methode im Vererbungshierarchie darstellt.
        /// </summary>
        /// <returns>Gibt den MethodInfo -Wert zurück, der die erste Implementierung der Methode im Vererbungshierarchie darstellt. Gibt null zurück, wenn diese MethodInfo das ursprüngliche Deklaration oder Definition der Methode in der Vererbungshierarchie darstellt.</returns>
        public override MethodInfo GetBaseDefinition()
        {
            // Returns null, since the method has no base definition.
            return null;
        }

        /// <summary>
        /// Gibt die benutzerdefinierten Attribute dieses Members zurück.
        /// </summary>
        /// <param name="inherit">
        /// <see langword="true" />, um die Vererbungshierarchie dieses Member zu suchen; andernfalls <see langword="false" />.
        /// </param>
        /// <returns>
        /// Ein leeres Array.
        /// </returns>
        public override object[] GetCustomAttributes(bool inherit)
        {
            return EmptyAttributes;
        }


        /// <summary>
        /// Gibt die benutzerdefinierten Attribute des angegebenen Typs zurück, die auf diesen Member angewendet werden.
        /// </summary>
        /// <param name="attributeType">The Type Objekt, dem Sie auf die Existenz überprüfen möchten, auf den Member angewendet.</param>
        /// <param name="inherit">
        /// <see langword="true" />, um die Vererbungshierarchie dieses Member zu suchen; andernfalls <see langword="false" />.
        /// </param>
        /// <returns>
        /// Ein leeres Array.
        /// </returns>
        public override object[] GetCustomAttributes(Type attributeType, bool inherit)
        {
            return EmptyAttributes;
        }

        /// <summary>
        /// Gibt die MethodImplAttributes -Kennzeichen für die angegebene Methode.
        /// </summary>
        /// <returns>
        /// MethodImplAttributes-Wert, der die durch die verflochtenen Flags festgelegte implementierungsgrundierung darstellt.
        /// </returns>
        public override MethodImplAttributes GetMethodImplementationFlags()
        {
            // Reported as IL although no method body exists.
            return MethodImplAttributes.IL;
        }

        /// <summary>
        /// Dynamisch, mit angegebenen Bindungseinschränkungen und Argumentlisten Methode aufrufen.
        /// </summary>
        /// <param name="obj">
        /// Das Objekt, auf dem die Methode aufgerufen wird.
        /// </param>
        /// <param name="invokeAttr">
        /// Ein Bitflag, das ein BindingFlags -Wert ist, die angibt, wie die Suche ausgeführt wird. -oder- Für Standardsuche als DefaultLookup festgelegt.
        /// </param>
        /// <param name="binder">
        /// Eine BinderObjekt, das die Gebundenen Typensets, die für den Aufruf verwendet werden, einschließlich Parameterüberprüfung und -Konvertierung definiert.
        /// </param>
        /// <param name="parameters">
        /// Eine Array von Aufruf-Methodenwerte.
        /// </param>
        /// <param name="culture">
        /// Ein CultureInfo -Objekt die zu verwendende Gebietsschemaeinstellungen darstellt. Ermöglicht den Zugriff auf sprach-culturespezifischen methodenaufruf.
        /// </param>
        /// <returns>
        /// Ein Objekt, das die Aufrufung Methode zurückgegeben wird.
        /// </returns>
        [SuppressMessage("Naming", "CA1704:Identifiers should be spelled correctly")]
        public override object Invoke(object obj, BindingFlags invokeAttr, Binder binder, object[] parameters, CultureInfo culture)
        {
            // Ignores obj, flags, binder and culture; the call goes by name to the current
            // instance.
            return SyncInvokerObject.Instance.InvokeMethod(name, parameters);
        }

        /// <summary>
        /// Ruft eine Liste von Parametern für diese Methode und Aufrufsignatur.
        /// </summary>
        /// <returns>Ein Array von Parameterdaten.</returns>
        public override ParameterInfo[] GetParameters()
        {
            // No parameters are declared, so late-bound callers may pass any argument list.
            return EmptyParameters;
        }

        /// <summary>
        /// Gibt einen Wert zurück, der angibt, ob ein oder mehr Instanzen des attributeType Attributklasse wird mindestens einmal angewendet, um diesen Member definiert.
        /// </summary>
        /// <param name="attributeType">The Type Objekt, dem Sie auf die Existenz überprüfen möchten, auf den Member angewendet.</param>
        /// <param name="inherit">
        /// <see langword="true" /> um die Vererbungshierarchie dieses member, andernfalls suchen <see langword="false" />.
        /// </param>
        /// <returns>
        /// Immer <see langword="false" />.
        /// </returns>
        public override bool IsDefined(Type attributeType, bool inherit)
        {
            return false;
        }

        /// <summary>
        /// Ruft einen Handle für die interne Metadaten-Darstellung eines Methods ergriffen.
        /// </summary>
        public override RuntimeMethodHandle MethodHandle
        {
            // Default handle; it refers to no real method.
            get { return default(RuntimeMethodHandle); }
        }

        /// <summary>
        /// Ruft den Namen des aktuellen Members ab.
        /// </summary>
        public override string Name
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// Ruft die Klasse ab, die für das Abrufen des Stammwert die MemberInfo -Objekt verwendet wurde.
        /// </summary>
        public override Type ReflectedType
        {
            get { return typeof(SyncInvokerObject); }
        }

        /// <summary>
        /// Ruft die benutzerdefinierten Attribute der Rückgabetyp ab.
        /// </summary>
        public override ICustomAttributeProvider ReturnTypeCustomAttributes
        {
            // Return-type attributes are not available and null is returned.
            get { return null; }
        }
    }
}
