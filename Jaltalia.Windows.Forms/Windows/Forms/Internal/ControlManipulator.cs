/*
 * Coordinates the edit controls bound to one binding source, collecting their control infos from
 * four providers. Once the container has loaded, it applies database field lengths, installs a
 * read-only trigger, hooks input handling and can extend tooltips. Read-only state is re-evaluated
 * from Application.Idle only after the trigger has signalled a change and the interval timer has
 * elapsed since the previous evaluation. Data source and current-item changes rebuild the trigger,
 * and Dispose detaches the idle handler, event handlers, key interceptor and field binding helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Jaltalia.Diagnostics;
using Jaltalia.Gui;
using Jaltalia.Gui.Internal;
using Jaltalia.Internal;
using Jaltalia.PersistenceFramework;
using Jaltalia.Windows.Forms.EntitySupport;
using Jaltalia.Windows.Forms.Interfaces;
using DevExpress.XtraEditors;
using DevExpress.XtraNavBar;
using DevExpress.XtraRichEdit;
using DevExpress.XtraTreeList;

namespace Jaltalia.Windows.Forms.Internal
{
	internal sealed class ControlManipulator : IDisposable
	{
		private static TimeSpan minWaitTimeForReadOnlyEvaluation = TimeSpan.FromMilliseconds(50);
		/// <summary>
		/// A single shared delegate instance, so the handler added to Binding.Parse is the same one
		/// removed in ReleaseInterception.
		/// </summary>
		private static readonly ConvertEventHandler bindingParse = Binding_Parse;

		private readonly ICollection<IControlInfoProvider> controlInfoProviders;
		private readonly Func<IBindingInfo, IBindingInterceptor> createInterceptor;
		private readonly IntervalTimer readOnlyEvaluationInterval = new IntervalTimer(minWaitTimeForReadOnlyEvaluation);
		/// <summary>
		/// Set semantics give a control bound to several members each key or focus handler only
		/// once.
		/// </summary>
		private readonly HashSet<Control> boundControls = new HashSet<Control>();

		private ICollection<IControlInfo> allControlInfos;
		/// <summary>
		/// A snapshot of the infos that were not read-only when first collected; SetReadOnly,
		/// SetMaxLength and the read-only trigger work only on these.
		/// </summary>
		private ICollection<IControlInfo> controlInfosToManipulate;
		private FieldBindingHelper fieldBindingHelper;
		private IReadOnlyTrigger readOnlyTrigger;
		private IDisposable keyInterceptor;

		private bool isDisposed;
		private bool isLoaded;
		private bool mustRecreateReadOnlyTrigger;
		private bool readOnlyShouldRevaluate = true;
		private bool maxLengthSet;
		private bool isFieldBindingSupportEnabled = true;


		internal ControlManipulator(IBindingSource bindingSource, Func<IBindingInfo, IBindingInterceptor> createInterceptor)
		{
			BindingSource = bindingSource ?? throw new ArgumentNullException(nameof(bindingSource));
			this.createInterceptor = createInterceptor;

			controlInfoProviders = new IControlInfoProvider[]
				{
					new DataBindingControlInfoProvider(bindingSource),
					new GridControlInfoProvider(bindingSource),
					new BarEditItemControlInfoProvider(bindingSource),
					new TreeListControlInfoProvider(bindingSource)
				};
		}

		internal IBindingSource BindingSource { get; }

		internal ICollection<Control> BoundControls => boundControls;

		internal ICollection<IControlInfo> ControlInfosToManipulate
		{
			get
			{
				if (controlInfosToManipulate == null)
					CreateControlInfos();

				return controlInfosToManipulate;
			}
		}

		internal ICollection<IControlInfo> AllControlInfos
		{
			get
			{
				if (allControlInfos == null)
					CreateControlInfos();

				return allControlInfos;
			}
		}

		/// <summary>
		/// Runs once per instance; later calls return at once. The field binding helper is created
		/// before input is intercepted, so a Return key reaching ExecuteBinding already finds it.
		/// </summary>
		internal void ContainerControlLoaded()
		{
			if (isLoaded)
				return;

			isLoaded = true;

			CreateReadOnlyTrigger();
			SetMaxLength();

			if (isFieldBindingSupportEnabled)
				fieldBindingHelper = new FieldBindingHelper(this, createInterceptor);

			InterceptInput();

			if (FormManager.ExtendTooltips)
			{
				foreach (var controlInfo in AllControlInfos.OfType<ITooltipExtender>())
					controlInfo.ExtendTooltip();
			}
		}

		private void InterceptInput()
		{
			// A member named Key gets a KeyControlInterceptor instead of the empty-to-null Parse
			// handler. Every binding's control is still recorded for Return key handling.
			foreach (var bindingInfo in ControlInfosToManipulate.OfType<IBindingInfo>())
			{
				if (bindingInfo.MemberName != "Key")
					bindingInfo.Binding.Parse += bindingParse;
				else
					keyInterceptor = new KeyControlInterceptor(bindingInfo.Binding, BindingSource);

				boundControls.Add(bindingInfo.Binding.Control);
			}

			var keyPressHandler = new KeyPressEventHandler(Control_KeyPress);
			var keyDownHandler = new KeyEventHandler(Control_KeyDown);
			foreach (Control control in boundControls)
			{
				if (control is PopupBaseEdit)
					control.KeyPress += keyPressHandler;
				else
					control.KeyDown += keyDownHandler;
			}

			if (FormManager.SelectAllOnFocus)
			{
				var gotFocusHandler = new EventHandler(Edit_GotFocus);
				foreach (var edit in boundControls.OfType<TextEdit>())
					edit.GotFocus += gotFocusHandler;
			}
		}

		private void ReleaseInterception()
		{
			if (controlInfosToManipulate == null)
				return;

			foreach (var bindingInfo in controlInfosToManipulate.OfType<IBindingInfo>())
				bindingInfo.Binding.Parse -= bindingParse;

			// New delegates for the same instance methods compare equal to the ones added, so
			// these removals detach them. Removing the GotFocus handler when SelectAllOnFocus was
			// off has no effect.
			var keyPressHandler = new KeyPressEventHandler(Control_KeyPress);
			var keyDownHandler = new KeyEventHandler(Control_KeyDown);
			foreach (var control in boundControls)
			{
				if (control is PopupBaseEdit)
					control.KeyPress -= keyPressHandler;
				else
					control.KeyDown -= keyDownHandler;
			}

			var gotFocusHandler = new EventHandler(Edit_GotFocus);
			foreach (var edit in boundControls.OfType<TextEdit>())
				edit.GotFocus -= gotFocusHandler;
		}

		private void Edit_GotFocus(object sender, EventArgs e)
		{
			// Selects all text only when the left mouse button is not down, so focus gained by a
			// left click does not select everything.
			if (sender is TextEdit edit && (Control.MouseButtons & MouseButtons.Left) == 0)
				edit.SelectAll();
		}

		private void Control_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
				ExecuteBinding(sender, new KeyEventArgs(Keys.Return));
		}

		private void Control_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
				ExecuteBinding(sender, e);
		}

		private void ExecuteBinding(object sender, KeyEventArgs e)
		{
			var bindings = (sender as Control)?.DataBindings;
			// Nothing happens before load or after DisableFieldBindingSupport, since
			// fieldBindingHelper is null then.
			if (bindings == null || fieldBindingHelper == null)
				return;

			fieldBindingHelper.WriteBindings(bindings, e);
		}

		private static void Binding_Parse(object sender, ConvertEventArgs e)
		{
			if (e.Value == null)
				return;

			// Values whose text the IsNullOrEmpty helper reports as empty reach the data source as
			// null; for example, an emptied editor stores null rather than an empty string.
			if (e.Value.ToString().IsNullOrEmpty())
				e.Value = null;
		}

		internal void DataSourceChanged()
		{
			if (!isLoaded)
				return;

			CreateReadOnlyTrigger();
			SetMaxLength();

			fieldBindingHelper?.RevaluateBindings();
		}

		internal void CurrentChanged()
		{
			if (!isLoaded)
				return;

			CreateReadOnlyTrigger();
			// Max lengths need an IGuiEditable current item. Once they have been applied, later
			// current changes skip them, and only DataSourceChanged applies them again.
			if (!maxLengthSet)
				SetMaxLength();
		}

		private void CreateControlInfos()
		{
			allControlInfos =
				controlInfoProviders.SelectMany(provider => provider.GetAllControlInfos())
									.ToList();

			controlInfosToManipulate = allControlInfos.Where(controlInfo => !controlInfo.IsReadOnly).ToList();
		}

		private void CreateReadOnlyTrigger()
		{
			if (EnvironmentHelper.IsDesignMode)
				return;

			// A trigger that is executing is not replaced. Instead the request is recorded, the
			// interval timer is stopped, and ApplicationIdle rebuilds the trigger once execution
			// has finished.
			if (readOnlyTrigger != null && readOnlyTrigger.IsExecuting)
			{
				mustRecreateReadOnlyTrigger = true;
				readOnlyEvaluationInterval.Stop();
				return;
			}

			CreateReadOnlyTriggerCore();
		}

		private void CreateReadOnlyTriggerCore()
		{
			// Unsubscribing first keeps the idle handler attached once, however often the trigger
			// is rebuilt.
			Application.Idle -= ApplicationIdle;
			readOnlyTrigger?.Dispose();
			readOnlyTrigger = ReadOnlyTriggerFactory.CreateReadOnlyTrigger(BindingSource, ControlInfosToManipulate);
			// Any state change of the new trigger marks read-only state for evaluation on the next
			// eligible idle pass.
			readOnlyTrigger.StateChanged += (dummySender, dummyArgs) => readOnlyShouldRevaluate = true;
			readOnlyShouldRevaluate = true;

			mustRecreateReadOnlyTrigger = false;

			Application.Idle += ApplicationIdle;
		}

		internal void ApplicationIdle(object sender, EventArgs e)
		{
			if (isDisposed || readOnlyTrigger is null || readOnlyTrigger.IsExecuting)
				return;

			if (mustRecreateReadOnlyTrigger)
				CreateReadOnlyTriggerCore();

			// Evaluation runs only when something has changed and the interval timer reports
			// elapsed; the timer is restarted after each evaluation.
			if (readOnlyShouldRevaluate && readOnlyEvaluationInterval.IsElapsed)
				RevaluateReadOnlyControlsCore();
		}

		/// <summary>
		/// Forces an immediate evaluation regardless of the interval timer, creating the trigger
		/// first if none exists. In design mode no trigger is created, so nothing happens.
		/// </summary>
		internal void RevaluateReadOnlyControls()
		{
			if (isDisposed)
				return;

			if (readOnlyTrigger is null)
				CreateReadOnlyTrigger();

			RevaluateReadOnlyControlsCore();
		}

		private void RevaluateReadOnlyControlsCore()
		{
			if (readOnlyTrigger is null)
				return;

			readOnlyTrigger.Execute();
			// Applied after the trigger runs, so the binding source's key editability takes
			// precedence over any read-only state the trigger gave the Key member.
			SetReadOnly("Key", !BindingSource.IsKeyEditable);

			readOnlyEvaluationInterval.Start();
			readOnlyShouldRevaluate = false;
		}

		internal void DisableFieldBindingSupport()
		{
			if (!isFieldBindingSupportEnabled)
				return;

			isFieldBindingSupportEnabled = false;
			if (fieldBindingHelper != null)
			{
				fieldBindingHelper.Dispose();
				fieldBindingHelper = null;
			}
		}

		internal void SetReadOnly(string propertyName, bool readOnly)
		{
			foreach (var controlInfo in ControlInfosToManipulate)
			{
				if (controlInfo.MemberName == propertyName)
					controlInfo.IsReadOnly = readOnly;
			}
		}

		private void SetMaxLength()
		{
			if (BindingSource.Current is IGuiEditable entity)
			{
				SetMaxLength(entity.GetAllMembers());
				maxLengthSet = true;
			}
		}

		private void SetMaxLength(IEnumerable<IMemberInfo> members)
		{
			// Only string members with a positive length count, keyed by member name, and
			// ToDictionary throws if two share a name. Example: a string field of length 40 sets
			// its control's MaxLength to 40, while a length-0 field or an int field is skipped.
			var dbMembers = members.OfType<IDbFieldInfo>()
								   .Where(info => info.Length > 0 && info.MemberType == typeof(string))
								   .ToDictionary(info => info.MemberName);

			foreach (var controlInfo in ControlInfosToManipulate)
			{
				if (dbMembers.TryGetValue(controlInfo.MemberName, out var dbFieldInfo))
					controlInfo.MaxLength = dbFieldInfo.Length;
			}
		}

		public void Dispose()
		{
			// Idle is detached first, so no evaluation runs against a disposed trigger. isDisposed
			// is set last, after which ApplicationIdle and RevaluateReadOnlyControls return early.
			Application.Idle -= ApplicationIdle;
			readOnlyTrigger?.Dispose();
			readOnlyTrigger = null;
			ReleaseInterception();

			keyInterceptor?.Dispose();
			keyInterceptor = null;

			DisableFieldBindingSupport();

			isDisposed = true;
		}
	}
}
