namespace Jaltalia.Workflow {
    /// <summary>
    ///   Uma classe de recurso fortemente tipada para pesquisar cadeias de caractere localizadas etc.
    /// </summary>
    // StronglyTypedResourceBuilder gerou automaticamente esta classe
    // através de uma ferramenta como ResGen ou Visual Studio.
    // Para acrescentar ou remover um associado, edite o arquivo .ResX e execute ResGen
    // novamente com a opção /str ou recrie o projeto do VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class WorkflowErrors {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal WorkflowErrors() {
        }
        
        /// <summary>
        ///   Retorna a instância de ResourceManager armazenada em cache usada por esta classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Jaltalia.Workflow.WorkflowErrors", typeof(WorkflowErrors).Assembly);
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
        ///   Procura uma cadeia de caracteres localizada semelhante a Cannot call Initialize of the state machine &apos;{0}&apos; because it is already initialized..
        /// </summary>
        internal static string AlreadyInitialized {
            get {
                return ResourceManager.GetString("AlreadyInitialized", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Procura uma cadeia de caracteres localizada semelhante a A possible auto-event conversion crashed on &apos;{0}&apos; method..
        /// </summary>
        internal static string AmbiguousEvent {
            get {
                return ResourceManager.GetString("AmbiguousEvent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Procura uma cadeia de caracteres localizada semelhante a The state &apos;{0}&apos;, that is auto-transfer state, must have only one transfer transition! If this state has multiple targets you must use one state do govern the multiple transitions..
        /// </summary>
        internal static string AutoTransitionMustBeOnlyOne {
            get {
                return ResourceManager.GetString("AutoTransitionMustBeOnlyOne", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Procura uma cadeia de caracteres localizada semelhante a It is not allowed to use BeforeExit methods on final states..
        /// </summary>
        internal static string BeforeExitOnFinalStepsNotAllowed {
            get {
                return ResourceManager.GetString("BeforeExitOnFinalStepsNotAllowed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Procura uma cadeia de caracteres localizada semelhante a Process step of type &apos;{0}&apos; tried to mapped to state &apos;{1}&apos; but has already a step defined. A process state must have only one process step..
        /// </summary>
        internal static string DuplicateStepForProcessState {
            get {
                return ResourceManager.GetString("DuplicateStepForProcessState", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Procura uma cadeia de caracteres localizada semelhante a Cannot transform object of type &apos;{0}&apos; to a enumeration of type &apos;{1}&apos;, namespace &apos;{2}&apos;!.
        /// </summary>
        internal static string EventConversionError {
            get {
                return ResourceManager.GetString("EventConversionError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Procura uma cadeia de caracteres localizada semelhante a The state &apos;{0}&apos;, that is defined as a &apos;Final State&apos;, cannot have any transition leaving it..
        /// </summary>
        internal static string FinalStateCannotBeLeaved {
            get {
                return ResourceManager.GetString("FinalStateCannotBeLeaved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Procura uma cadeia de caracteres localizada semelhante a The state &apos;{0}&apos;, that is defined as a &apos;Final State&apos;, is not reachable. Check the transitions related with this state. Maybe is missing a new transition..
        /// </summary>
        internal static string FinalStateNotReachable {
            get {
                return ResourceManager.GetString("FinalStateNotReachable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Procura uma cadeia de caracteres localizada semelhante a History doesn&apos;t contain any previous value of &apos;{0}&apos;; date &lt; {1}.
        /// </summary>
        internal static string HistoryDoesntContainState {
            get {
                return ResourceManager.GetString("HistoryDoesntContainState", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Procura uma cadeia de caracteres localizada semelhante a The state name cannot be empty!.
        /// </summary>
        internal static string InvalidStateName {
            get {
                return ResourceManager.GetString("InvalidStateName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Procura uma cadeia de caracteres localizada semelhante a The state &apos;{0}&apos; is a invalid target state! The transition &apos;{1}&apos; (&apos;{2}&apos; -&gt; {3}) does not contain the state as target state!.
        /// </summary>
        internal static string InvalidTargetState {
            get {
                return ResourceManager.GetString("InvalidTargetState", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Procura uma cadeia de caracteres localizada semelhante a Manipulation is not allowed outside of a state machine. It is allowed only on &apos;BeforeExit&apos; and on the same state where the manipulation was triggered. Check the code..
        /// </summary>
        internal static string ManipulationNotAllowed {
            get {
                return ResourceManager.GetString("ManipulationNotAllowed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Procura uma cadeia de caracteres localizada semelhante a There is no step defined for state &apos;{1}&apos;!.
        /// </summary>
        internal static string MissingProcessStep {
            get {
                return ResourceManager.GetString("MissingProcessStep", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Procura uma cadeia de caracteres localizada semelhante a The state &apos;{0}&apos; does not exist, but is referenced!.
        /// </summary>
        internal static string MissingState {
            get {
                return ResourceManager.GetString("MissingState", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Procura uma cadeia de caracteres localizada semelhante a Every state (except final states or sub state machines) must have a transition! The state &apos;{0}&apos; has no transition..
        /// </summary>
        internal static string MissingTransition {
            get {
                return ResourceManager.GetString("MissingTransition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Procura uma cadeia de caracteres localizada semelhante a You cannot combine simple states with substates! The state &apos;{0}&apos; was defined as simple state and as substate..
        /// </summary>
        internal static string MultipleStates {
            get {
                return ResourceManager.GetString("MultipleStates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Procura uma cadeia de caracteres localizada semelhante a The state &apos;{0}&apos; is the single initial state, so it <b>cannot</b> have any predecessors!.
        /// </summary>
        internal static string NoPredecessorsAllowed {
            get {
                return ResourceManager.GetString("NoPredecessorsAllowed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Procura uma cadeia de caracteres localizada semelhante a There is no sub state machine running..
        /// </summary>
        internal static string NoRunningSubStateMachine {
            get {
                return ResourceManager.GetString("NoRunningSubStateMachine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Procura uma cadeia de caracteres localizada semelhante a The state &apos;{0}&apos; is a final state, therefore it <b>cannot</b> have any successors!.
        /// </summary>
        internal static string NoSuccessorsAllowed {
            get {
                return ResourceManager.GetString("NoSuccessorsAllowed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Procura uma cadeia de caracteres localizada semelhante a The state &apos;{0}&apos; is not reachable from the single initial state!.
        /// </summary>
        internal static string NotReachableFromInitialState {
            get {
                return ResourceManager.GetString("NotReachableFromInitialState", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Procura uma cadeia de caracteres localizada semelhante a The state machine &apos;{0}&apos; has already been initialized for the current state machine instance!.
        /// </summary>
        internal static string StateMachineAlreadyInitialized {
            get {
                return ResourceManager.GetString("StateMachineAlreadyInitialized", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Procura uma cadeia de caracteres localizada semelhante a The event cannot be fired because the state machine is finisehd!. Please restart the state machine..
        /// </summary>
        internal static string StateMachineIsFinished {
            get {
                return ResourceManager.GetString("StateMachineIsFinished", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Procura uma cadeia de caracteres localizada semelhante a The state machine &apos;{0}&apos; has not yet been initialized for the current state machine instance!. Use the Initialize method before you interact with the the state machine..
        /// </summary>
        internal static string StateMachineNotInitialized {
            get {
                return ResourceManager.GetString("StateMachineNotInitialized", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Procura uma cadeia de caracteres localizada semelhante a There are no states defined!.
        /// </summary>
        internal static string StatesNotDefined {
            get {
                return ResourceManager.GetString("StatesNotDefined", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Procura uma cadeia de caracteres localizada semelhante a There is a sub state machine already running. Please, finish the sub state machine before firing an event on parent.
        ///You can do this calling FireEvent on sub state machine or forcibly using method ForceFinish..
        /// </summary>
        internal static string SubStateMachineIsRunning {
            get {
                return ResourceManager.GetString("SubStateMachineIsRunning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Procura uma cadeia de caracteres localizada semelhante a Discovered too much signalless autotransfer events! &quot;{0}&quot; will be configured as last systemevent in step chain..
        /// </summary>
        internal static string TooMuchAutoTransferTransitions {
            get {
                return ResourceManager.GetString("TooMuchAutoTransferTransitions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Procura uma cadeia de caracteres localizada semelhante a The type &apos;{0}&apos; does not represent a state machine (missing attribute [StateMachine]!.
        /// </summary>
        internal static string TypeIsNotAStateMachine {
            get {
                return ResourceManager.GetString("TypeIsNotAStateMachine", resourceCulture);
            }
        }
    }
}
