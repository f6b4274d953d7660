namespace Jaltalia.Workflow {
    /// <summary>
    ///   Uma classe de recurso fortemente tipada para pesquisar cadeias de caractere localizadas etc.
    /// </summary>
    // StronglyTypedResourceBuilder gerou automaticamente esta classe
    // através de uma ferramenta como ResGen ou Visual Studio.
    // Para acrescentar ou remover um associado, edite o arquivo .ResX e execute ResGen
    // novamente com a opção /str ou recrie o projeto do VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class WorkflowMessages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal WorkflowMessages() {
        }
        
        /// <summary>
        ///   Retorna a instância de ResourceManager armazenada em cache usada por esta classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Jaltalia.Workflow.WorkflowMessages", typeof(WorkflowMessages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Substitui a propriedade CurrentUICulture do thread atual para todas as
        ///   pesquisas de recursos que usam essa classe de recurso fortemente tipada.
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
        ///   Procura uma cadeia de caracteres localizada semelhante a Event &apos;{0}&apos; was fired by application on state machine &apos;{1}&apos;. New state &apos;{2}&apos;..
        /// </summary>
        internal static string AutoEventFired {
            get {
                return ResourceManager.GetString("AutoEventFired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Procura uma cadeia de caracteres localizada semelhante a Auto-transfer was used to put the state machine &apos;{0}&apos; in state &apos;{1}&apos;..
        /// </summary>
        internal static string AutoStateChanged {
            get {
                return ResourceManager.GetString("AutoStateChanged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Procura uma cadeia de caracteres localizada semelhante a BackToState was called by the application on state machine &apos;{0}&apos;. New state &apos;{1}&apos;..
        /// </summary>
        internal static string BackToStateCalled {
            get {
                return ResourceManager.GetString("BackToStateCalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Procura uma cadeia de caracteres localizada semelhante a Event &apos;{0}&apos; was fired by application on state machine &apos;{1}&apos;. New state &apos;{2}&apos;.
        /// </summary>
        internal static string EventFired {
            get {
                return ResourceManager.GetString("EventFired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Procura uma cadeia de caracteres localizada semelhante a The state machine &apos;{0}&apos; state was changed from &apos;{1}&apos; to &apos;{2}&apos;..
        /// </summary>
        internal static string ExecutionStateChanged {
            get {
                return ResourceManager.GetString("ExecutionStateChanged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Procura uma cadeia de caracteres localizada semelhante a ForceFinish was called by the application on state machine &apos;{0}&apos;. New state &apos;Finished&apos;..
        /// </summary>
        internal static string ForceFinishedCalled {
            get {
                return ResourceManager.GetString("ForceFinishedCalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Procura uma cadeia de caracteres localizada semelhante a The state machine &apos;{0}&apos; has changed state from &apos;{1}&apos; to &apos;{2}&apos;..
        /// </summary>
        internal static string StateChanged {
            get {
                return ResourceManager.GetString("StateChanged", resourceCulture);
            }
        }
    }
}
