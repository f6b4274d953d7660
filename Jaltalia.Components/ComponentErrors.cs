namespace Jaltalia {
    using System;
    
    
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse, um lokalisierte Zeichenfolgen usw. zu suchen.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
    // -Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um einen Member hinzuzufügen oder zu entfernen, bearbeiten Sie die ".ResX"-Datei und führen dann ResGen
    // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public partial class ComponentErrors {
        
        /// <summary>
        /// Created on the first read of ResourceManager and kept for the lifetime of the process.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Null means every lookup uses the calling thread's CurrentUICulture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        /// The class has only static members. The internal constructor keeps other assemblies from
        /// creating instances.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ComponentErrors() {
        }
        
        /// <summary>
        ///   Gibt die vom ResourceManager
        ///   -Klasse. zurück.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Concurrent first calls may each build a manager. The last assignment wins, and
                // every instance reads the same base name.
                if ((resourceMan == null)) {
                    // The base name must match the namespace and name of the embedded resources.
                    // If nothing matches, lookups throw MissingManifestResourceException.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Jaltalia.ComponentErrors", typeof(ComponentErrors).Assembly);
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
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            // This is static, so a culture set here applies to every later lookup in this class on
            // every thread, not only the caller's.
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Could not acquire lock on variable because &apos;{0}&apos; is exhausted ähnelt.
        /// </summary>
        public static string AcquireLockFailed {
            get {
                // Each getter uses its own name as the key. That string must stay identical to the
                // entry name in the resources, or the getter returns null. {0} names what is
                // exhausted.
                return ResourceManager.GetString("AcquireLockFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The application has exited (Exit code: {1}): {0} ähnelt.
        /// </summary>
        public static string ApplicationHasExited {
            // The placeholders are out of order: {0} is the text after the colon and {1} is the
            // exit code, so the exit code is the second format argument.
            get {
                return ResourceManager.GetString("ApplicationHasExited", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The application {0} is blocked. The cause was: {1} ähnelt.
        /// </summary>
        public static string ApplicationIsBlocked {
            // {0} is the application and {1} is the cause. Both arguments are needed, or
            // String.Format throws a FormatException.
            get {
                return ResourceManager.GetString("ApplicationIsBlocked", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Application &apos;{0}&apos; is not registered. ähnelt.
        /// </summary>
        public static string ApplicationIsNotRegistered {
            // One argument, set in single quotes. The text already ends in a period.
            get {
                return ResourceManager.GetString("ApplicationIsNotRegistered", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Application {0} not found. ähnelt.
        /// </summary>
        public static string ApplicationNotFound {
            // One argument without quotes, so a name that contains spaces is not set off from the
            // surrounding words.
            get {
                return ResourceManager.GetString("ApplicationNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Argument value &apos;{0}&apos; is not valid for &apos;{1}&apos; in {2}. ähnelt.
        /// </summary>
        public static string ArgumentValueInvalid {
            // Three arguments in the order value, target, place. Passing fewer makes String.Format
            // throw a FormatException.
            get {
                return ResourceManager.GetString("ArgumentValueInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die A row can not be null when exporting the complete worksheet to Excel ähnelt.
        /// </summary>
        public static string CannotExportNullRow {
            // No placeholders, so the text can be used without String.Format.
            get {
                return ResourceManager.GetString("CannotExportNullRow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die An instance of {0} can not be started because there is no e-mail application registered. ähnelt.
        /// </summary>
        public static string CannotStartMailApplication {
            // {0} names what could not be started.
            get {
                return ResourceManager.GetString("CannotStartMailApplication", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Can&apos;t connect to application &apos;{0}&apos;, because no instance of that application is running. ähnelt.
        /// </summary>
        public static string CantConnectToApplication {
            // One quoted argument. The apostrophe in the text is an ordinary character, not a
            // format escape.
            get {
                return ResourceManager.GetString("CantConnectToApplication", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Cell {0}{1} can not be merged with itself. ähnelt.
        /// </summary>
        public static string CellCanNotBeMergedWithItself {
            // {0} and {1} are joined without a separator, so "C" and 5 give "Cell C5 can not be
            // merged with itself."
            get {
                return ResourceManager.GetString("CellCanNotBeMergedWithItself", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The cell does not belong to the worksheet ähnelt.
        /// </summary>
        public static string CellDoesNotBelongToSheet {
            get {
                return ResourceManager.GetString("CellDoesNotBelongToSheet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The cells do not belong to the same column ähnelt.
        /// </summary>
        public static string CellsDoNotBelongToSameColumn {
            get {
                return ResourceManager.GetString("CellsDoNotBelongToSameColumn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The cells do not belong to the same worksheet ähnelt.
        /// </summary>
        public static string CellsDoNotBelongToSameSheet {
            get {
                return ResourceManager.GetString("CellsDoNotBelongToSameSheet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No columns found: ähnelt.
        /// </summary>
        public static string ColumnsNotFound {
            // Ends in a colon with no placeholder, so the caller appends the list of columns after
            // it.
            get {
                return ResourceManager.GetString("ColumnsNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The command &apos;{0}&apos; is already registered ähnelt.
        /// </summary>
        public static string CommandAlreadyRegistered {
            // One quoted argument, the name of the command.
            get {
                return ResourceManager.GetString("CommandAlreadyRegistered", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die ShellExecute or command returned unexpected value {0}. ähnelt.
        /// </summary>
        public static string CommandLineExecutionFailed {
            // {0} is the value that was returned, shown without quotes.
            get {
                return ResourceManager.GetString("CommandLineExecutionFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Connection to variable provider &apos;{0}&apos; could not be established ähnelt.
        /// </summary>
        public static string ConnectionCouldNotBeEstablished {
            // One quoted argument, the name of the provider.
            get {
                return ResourceManager.GetString("ConnectionCouldNotBeEstablished", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The cell being imported from Excel is {0} characters long, but the maximum length is {1} ähnelt.
        /// </summary>
        public static string ExcelCellTooLong {
            // {0} is the actual length and {1} is the limit. For example, 120 and 100 give "... is
            // 120 characters long, but the maximum length is 100".
            get {
                return ResourceManager.GetString("ExcelCellTooLong", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die File &apos;{0}&apos; is already open in Excel ähnelt.
        /// </summary>
        public static string ExcelFileAlreadyOpen {
            // One quoted argument naming the file.
            get {
                return ResourceManager.GetString("ExcelFileAlreadyOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Filename and content must be specified when exporting to excel ähnelt.
        /// </summary>
        public static string ExcelImportFilenameRequired {
            get {
                return ResourceManager.GetString("ExcelImportFilenameRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Cast of excel value &apos;{0}&apos; to {1} failed. ähnelt.
        /// </summary>
        public static string ExcelImportInvalidCast {
            // {0} is the cell value in quotes and {1} is the name of the target type.
            get {
                return ResourceManager.GetString("ExcelImportInvalidCast", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die A value is required for excel import or validation ähnelt.
        /// </summary>
        public static string ExcelImportValueRequired {
            get {
                return ResourceManager.GetString("ExcelImportValueRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Executing the assembly {0} is not allowed because it is only allowed to be at the specified location at {1} ähnelt.
        /// </summary>
        public static string ExecutionTypeNotAllowed {
            // {0} is the assembly and {1} is the permitted location. Neither is quoted, so a path
            // that contains spaces is not delimited.
            get {
                return ResourceManager.GetString("ExecutionTypeNotAllowed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The export to the file &apos;{0}&apos; failed. ähnelt.
        /// </summary>
        public static string ExportFailed {
            get {
                return ResourceManager.GetString("ExportFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Exporting as formula requires value to be of type string ähnelt.
        /// </summary>
        public static string ExportAsFormulaRequiresString {
            get {
                return ResourceManager.GetString("ExportAsFormulaRequiresString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die FTP Connection timed out: {0} ähnelt.
        /// </summary>
        public static string FtpConnectionTimedOut {
            // {0} follows the colon, so the detail goes into the format argument and is not
            // appended by the caller.
            get {
                return ResourceManager.GetString("FtpConnectionTimedOut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Failed to &apos;{0}&apos; file &apos;{1}&apos; after {2} retries: ähnelt.
        /// </summary>
        public static string FtpRetry {
            // {0} is the operation, {1} the file and {2} the retry count. "upload", "a.txt" and 3
            // give "Failed to 'upload' file 'a.txt' after 3 retries:", and whatever follows the
            // colon is up to the caller.
            get {
                return ResourceManager.GetString("FtpRetry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Could not acquire lock on variable. ähnelt.
        /// </summary>
        public static string GenericLockFailed {
            // The plain form of AcquireLockFailed, for when there is nothing exhausted to name.
            get {
                return ResourceManager.GetString("GenericLockFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The IDispatch command object must implement the IEvaluateDispatchCommandFormattedProperty interface to support formattable commands ähnelt.
        /// </summary>
        public static string IDispatchCommandNotSupported {
            // No placeholders. The text names the interface that a command object has to
            // implement.
            get {
                return ResourceManager.GetString("IDispatchCommandNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Implementation for &apos;{0}&apos; could not be found in repository entries for interface &apos;{1}&apos;. ähnelt.
        /// </summary>
        public static string InterfaceImplementationForItemNotFound {
            // {0} is the item and {1} is the interface, both in quotes.
            get {
                return ResourceManager.GetString("InterfaceImplementationForItemNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Could not resolve implementation for interface &apos;{0}&apos;. Found {1} matches in {2}: ähnelt.
        /// </summary>
        public static string InterfaceImplementationIsAmbigouos {
            // {0} is the interface, {1} the number of matches and {2} where they were found. The
            // matches themselves go after the colon.
            get {
                return ResourceManager.GetString("InterfaceImplementationIsAmbigouos", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Could not resolve implementation for interface &apos;{0}&apos;. No implementation types have been registered. ähnelt.
        /// </summary>
        public static string InterfaceImplementationNotFound {
            // One quoted argument, the interface.
            get {
                return ResourceManager.GetString("InterfaceImplementationNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The variable &apos;{0}&apos; does not implement the interface &apos;{1}&apos; ähnelt.
        /// </summary>
        public static string InterfaceNotImplemented {
            // {0} is the variable and {1} is the interface.
            get {
                return ResourceManager.GetString("InterfaceNotImplemented", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The certificate is not valid, because the chain validation failed. See InnerExceptions for more details! ähnelt.
        /// </summary>
        public static string InvalidCertificateChain {
            // No placeholders. The details are expected in the inner exceptions.
            get {
                return ResourceManager.GetString("InvalidCertificateChain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The provided certificate is not valid for the requesting user. ähnelt.
        /// </summary>
        public static string InvalidCertificateForRequestingUser {
            get {
                return ResourceManager.GetString("InvalidCertificateForRequestingUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The certificate is not valid, because the company name is not the expected issuer. ähnelt.
        /// </summary>
        public static string InvalidCertificateIssuer {
            get {
                return ResourceManager.GetString("InvalidCertificateIssuer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The wrapped file is invalid. ähnelt.
        /// </summary>
        public static string InvalidFile {
            get {
                return ResourceManager.GetString("InvalidFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The value repository entry {0} failed: ähnelt.
        /// </summary>
        public static string InvalidServiceRepositoryEntry {
            // {0} is the entry. The failure detail follows the colon.
            get {
                return ResourceManager.GetString("InvalidServiceRepositoryEntry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The value &quot;{0}&quot; is no valid URI ähnelt.
        /// </summary>
        public static string InvalidUri {
            // {0} is set in double quotes, not the single quotes that the other texts use.
            get {
                return ResourceManager.GetString("InvalidUri", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Limit of allowed wipe operations exceeded. ähnelt.
        /// </summary>
        public static string LimitExceeded {
            get {
                return ResourceManager.GetString("LimitExceeded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Outlook is not installed or registered properly. ähnelt.
        /// </summary>
        public static string MailApplicationNotInstalled {
            get {
                return ResourceManager.GetString("MailApplicationNotInstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Mapping from &apos;{0}&apos; to &apos;{1}&apos; failed. ähnelt.
        /// </summary>
        public static string MappingException {
            get {
                return ResourceManager.GetString("MappingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Cannot open a new connection because the maximum connection pool size ({0}) has been exceeded. ähnelt.
        /// </summary>
        public static string MaximumConnectionPoolSizeExceededError {
            // {0} is the pool size limit. The matching warning text uses the same placeholder, so
            // both take the same argument.
            get {
                return ResourceManager.GetString("MaximumConnectionPoolSizeExceededError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die A new connection will be opened because the maximum connection pool size ({0}) has been exceeded. This will hamper performance. ähnelt.
        /// </summary>
        public static string MaximumConnectionPoolSizeExceededWarning {
            // Same single argument as MaximumConnectionPoolSizeExceededError.
            get {
                return ResourceManager.GetString("MaximumConnectionPoolSizeExceededWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Callback support is not yet supported for message queue requests ähnelt.
        /// </summary>
        public static string MessageQueueRequestsDoNotSupportCallbacks {
            // This text and the following message queue texts have no placeholders.
            get {
                return ResourceManager.GetString("MessageQueueRequestsDoNotSupportCallbacks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Passive trigger are not supported for message queue requests ähnelt.
        /// </summary>
        public static string MessageQueueRequestsDoNotSupportFinish {
            get {
                return ResourceManager.GetString("MessageQueueRequestsDoNotSupportFinish", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Response retrieval is not supported for message queue requests ähnelt.
        /// </summary>
        public static string MessageQueueRequestsDoNotSupportReplies {
            get {
                return ResourceManager.GetString("MessageQueueRequestsDoNotSupportReplies", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Comparing with states is not supported for message queue requests ähnelt.
        /// </summary>
        public static string MessageQueueRequestsDoNotSupportWaitFor {
            get {
                return ResourceManager.GetString("MessageQueueRequestsDoNotSupportWaitFor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Message queue request must be executed using ExecuteAsync ähnelt.
        /// </summary>
        public static string MessageQueueRequestsMustBeCalledWithExecuteAsync {
            get {
                return ResourceManager.GetString("MessageQueueRequestsMustBeCalledWithExecuteAsync", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Missing value for property corresponding to &apos;{0}&apos; in type &apos;{1}&apos; and no default value has been set. ähnelt.
        /// </summary>
        public static string MissingPropertyValue {
            // {0} is the source name and {1} is the type.
            get {
                return ResourceManager.GetString("MissingPropertyValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The URL is empty in Uri.TryCreate(&apos;{0}&apos;, ParameterString.Empty) in JobScheduleBindingElement.RemoteAddresses. ähnelt.
        /// </summary>
        public static string MissingRemoteAddresses {
            // {0} appears inside call-like text. That text contains parentheses but no braces, so
            // it formats without escaping.
            get {
                return ResourceManager.GetString("MissingRemoteAddresses", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die NetNamedPipeBinding does not support transport with message credential using network socket connection ähnelt.
        /// </summary>
        public static string NetNamedPipeDoesNotSupportTransportWithMessageCredential {
            get {
                return ResourceManager.GetString("NetNamedPipeDoesNotSupportTransportWithMessageCredential", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Count of elements must not be &lt; 0 ähnelt.
        /// </summary>
        public static string NoElements {
            get {
                return ResourceManager.GetString("NoElements", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The user does not have permission to manage HTTP namespaces. ähnelt.
        /// </summary>
        public static string NoHttpPermission {
            get {
                return ResourceManager.GetString("NoHttpPermission", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The session has been closed because the last reference has been disposed! ähnelt.
        /// </summary>
        public static string NoSession {
            get {
                return ResourceManager.GetString("NoSession", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No valid client certificate could be found. ähnelt.
        /// </summary>
        public static string NoValidClientCertificateFound {
            get {
                return ResourceManager.GetString("NoValidClientCertificateFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No valid server certificate could be found. ähnelt.
        /// </summary>
        public static string NoValidServerCertificateFound {
            get {
                return ResourceManager.GetString("NoValidServerCertificateFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Async file opening is not supported. ähnelt.
        /// </summary>
        public static string OpenFileAsyncNotSupported {
            get {
                return ResourceManager.GetString("OpenFileAsyncNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Outlook Mail must not be send as Adminisitrator ähnelt.
        /// </summary>
        public static string OutlookMailMustNotBeSentAsAdmin {
            get {
                return ResourceManager.GetString("OutlookMailMustNotBeSentAsAdmin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The method being marshalled uses a parameter or has a return type that defines an ambigous sequence of properties ähnelt.
        /// </summary>
        public static string PropertiesWithDuplicateOrderFound {
            get {
                return ResourceManager.GetString("PropertiesWithDuplicateOrderFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Executed query {0}. ähnelt.
        /// </summary>
        public static string QueryObjectsTrace {
            // {0} is the query. This is trace text, not an error message.
            get {
                return ResourceManager.GetString("QueryObjectsTrace", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The ReadOnlyTrigger has been disposed while still executing ähnelt.
        /// </summary>
        public static string ReadOnlyTriggerDisposedWhileExecuting {
            get {
                return ResourceManager.GetString("ReadOnlyTriggerDisposedWhileExecuting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Request type &apos;{0}&apos; must have one or two generic parameters ähnelt.
        /// </summary>
        public static string RequestTypeMustHaveOneOrTwoGenericParameters {
            // {0} is the request type.
            get {
                return ResourceManager.GetString("RequestTypeMustHaveOneOrTwoGenericParameters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Missing resource &apos;{0}&apos; for type &apos;{1}&apos; ähnelt.
        /// </summary>
        public static string ResourcesValidatorResourceMissing {
            // {0} is the resource name and {1} is the type.
            get {
                return ResourceManager.GetString("ResourcesValidatorResourceMissing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sequence is unknown or exhausted: ähnelt.
        /// </summary>
        public static string SequenceIsUnknownOrExhausted {
            // The detail is appended by the caller after the colon.
            get {
                return ResourceManager.GetString("SequenceIsUnknownOrExhausted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Serialization of type &apos;{0}&apos; in property &apos;{1}&apos; of &apos;{2}&apos; is not supported by default. Use the type converter interface to implement serialization support or decorate the property with the IgnoreDataMemberAttribute. ähnelt.
        /// </summary>
        public static string SerializationOfPropertyTypeNotSupported {
            // {0} is the type, {1} the property and {2} the declaring type.
            get {
                return ResourceManager.GetString("SerializationOfPropertyTypeNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The worker repository has not been initialized yet ähnelt.
        /// </summary>
        public static string ServiceRepositoryNotInitialized {
            get {
                return ResourceManager.GetString("ServiceRepositoryNotInitialized", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The request does not provide a session token, but it is required for the requested command ähnelt.
        /// </summary>
        public static string SessionAwareRequestMustHaveSessionToken {
            get {
                return ResourceManager.GetString("SessionAwareRequestMustHaveSessionToken", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sheet name &apos;{0}&apos; is invalid ähnelt.
        /// </summary>
        public static string SheetNameIsInvalid {
            // {0} is the sheet name, in quotes.
            get {
                return ResourceManager.GetString("SheetNameIsInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sheet name can not be longer than 31 characters ähnelt.
        /// </summary>
        public static string SheetNameIsTooLong {
            // The limit of 31 is written into the text. A length check that uses another limit
            // does not change this message.
            get {
                return ResourceManager.GetString("SheetNameIsTooLong", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die E-Mail body contains the property {0} but the SmtpServer is missing ähnelt.
        /// </summary>
        public static string SmtpServerMissing {
            // {0} is the property found in the body.
            get {
                return ResourceManager.GetString("SmtpServerMissing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Invocation of this command is not allowed for the synchronous invocation context. ähnelt.
        /// </summary>
        public static string SyncInvokerCommandExecutionDenied {
            get {
                return ResourceManager.GetString("SyncInvokerCommandExecutionDenied", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Tables must have at least one column ähnelt.
        /// </summary>
        public static string TableHasNoColumns {
            get {
                return ResourceManager.GetString("TableHasNoColumns", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die text file ähnelt.
        /// </summary>
        public static string TextFileType {
            // A short label, not a sentence, with no placeholders.
            get {
                return ResourceManager.GetString("TextFileType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The given type &apos;{0}&apos; is no enumeration type ähnelt.
        /// </summary>
        public static string TypeIsNoEnum {
            // {0} is the type.
            get {
                return ResourceManager.GetString("TypeIsNoEnum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The message could not be mapped to a request. ähnelt.
        /// </summary>
        public static string UnknownRequest {
            get {
                return ResourceManager.GetString("UnknownRequest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Unknown XML element &apos;{0}&apos; encountered ähnelt.
        /// </summary>
        public static string UnknownXmlElement {
            // {0} is the element name.
            get {
                return ResourceManager.GetString("UnknownXmlElement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Specified image format is not supported. ähnelt.
        /// </summary>
        public static string UnsupportedImageFormat {
            get {
                return ResourceManager.GetString("UnsupportedImageFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Parameter format starting with a .. YOU MUST USE the AddStringClause method! ähnelt.
        /// </summary>
        public static string UseAddStringClauseForParameterFormats {
            get {
                return ResourceManager.GetString("UseAddStringClauseForParameterFormats", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Could not wait for variable because &apos;{0}&apos; is exhausted ähnelt.
        /// </summary>
        public static string WaitFailed {
            // The waiting counterpart of AcquireLockFailed. {0} names what is exhausted.
            get {
                return ResourceManager.GetString("WaitFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die There was not endpoint found for the given binding is {0} and contract {1}. Add some endpoints. ähnelt.
        /// </summary>
        public static string WcfEndpointNotFound {
            // {0} is the binding and {1} is the contract.
            get {
                return ResourceManager.GetString("WcfEndpointNotFound", resourceCulture);
            }
        }
    }
}
