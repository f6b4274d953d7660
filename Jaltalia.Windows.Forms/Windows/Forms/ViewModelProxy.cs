using Jaltalia.ComponentModel;
using Jaltalia.Diagnostics;
using Jaltalia.Reflection;
using Jaltalia.Windows.Forms.Commands;
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;

namespace Jaltalia.Windows.Forms
{
    /// <summary>
    /// A proxy component for a <see cref="ViewModel"/> that allows to reference it from the Forms/Reports designer.
    /// </summary>
    [ToolboxItem(true)]
    [ToolboxItemFilter("System.Windows.Forms")]
    [ToolboxBitmap(typeof(FormMessages), "Design.ViewModelProxy.bmp")]
    public sealed class ViewModelProxy : Component, INotifyPropertyChanged, IViewModel
    {
        private ContainerControl containerControl;
        private Type viewModelType;
        private ViewModelBase viewModel;
        private ViewModelBase designTimeViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModelProxy"/> class.
        /// </summary>
        public ViewModelProxy()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModelProxy"/> class.
        /// </summary>
        /// <param name="container">The container this component belongs too.</param>
        public ViewModelProxy(IContainer container)
        {
            if (container != null)
            {
                container.Add(this);
            }
        }

        /// <summary>
        /// Gets or sets the container control this proxy belongs too at runtime.
        /// </summary>
        /// <remarks>
        /// <para>
        /// At runtime, the parent form of the container control is searched for a field holding the view model.
        /// </para>
        /// </remarks>
        public ContainerControl ContainerControl
        {
            get
            {
                return this.containerControl;
            }
            set
            {
                if (this.containerControl == value)
                {
                    return;
                }
                // The handler moves from the old control to the new one, so only the current
                // control can trigger binding.
                if (this.containerControl != null)
                {
                    this.containerControl.HandleCreated -= this.ContainerControl_HandleCreated;
                }
                this.containerControl = value;
                this.FirePropertyChanged();
                if (this.containerControl != null)
                {
                    // Binding is attempted once the control's handle exists. By then the form's
                    // fields are expected to hold the view model.
                    this.containerControl.HandleCreated += this.ContainerControl_HandleCreated;
                }
            }
        }

        private void ContainerControl_HandleCreated(object sender, EventArgs e)
        {
            this.BindToViewModel();
        }

        /// <summary>
        /// Gets or sets the site of the component. When sited in a designer, the designer's root container control
        /// is used as <see cref="ContainerControl"/>.
        /// </summary>
        public override ISite Site
        {
            get
            {
                return base.Site;
            }
            set
            {
                base.Site = value;
                // In the designer the root component is the form being designed. Using it as
                // ContainerControl makes the proxy bind to that form without manual setup.
                if (value != null)
                {
                    IDesignerHost designerHost = value.GetService(typeof(IDesignerHost)) as IDesignerHost;
                    if (designerHost != null)
                    {
                        ContainerControl containerControl = designerHost.RootComponent as ContainerControl;
                        if (containerControl != null)
                        {
                            this.ContainerControl = containerControl;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the real view model.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ViewModelBase ViewModel
        {
            get
            {
                // Reading the property resolves the view model lazily: the real one if already
                // bound, otherwise a runtime lookup or a design-time sample.
                return this.BindToViewModel();
            }
            set
            {
                if (this.viewModel == value)
                {
                    return;
                }
                if (this.viewModel != null)
                {
                    this.viewModel.PropertyChanged -= this.OnViewModelPropertyChanged;
                }
                this.viewModel = value;
                if (this.viewModel != null)
                {
                    // The sample is disposed before ViewModelType is set. The ViewModelType setter
                    // then sees no sample and does not raise RealViewModelChanged. Only the call
                    // at the end of this setter raises it, so it fires once.
                    this.DisposeDesignTimeViewModel();
                    // ViewModelType follows the runtime type of the assigned instance, so field
                    // lookups and the design-time type match the real view model.
                    this.ViewModelType = this.viewModel.GetType();
                    this.viewModel.PropertyChanged += this.OnViewModelPropertyChanged;
                }
                this.FireRealViewModelChanged();
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        ViewModelBindingSource IViewModel.RootBindingSource
        {
            get
            {
                return this.ViewModel.mainBindingSource;
            }
        }

        /// <summary>
        /// Gets or sets the type of the referenced <see cref="ViewModel"/>.
        /// </summary>
        /// <value>
        /// The type of the view model.
        /// </value>
        /// <exception cref="System.ArgumentOutOfRangeException">Value is null or not assignable to <see cref="IViewModel"/> or equal to <see cref="ViewModelProxy"/>.</exception>
        [Description("Typ des ViewModels")]
        [DefaultValue(null)]
        [TypeConverter(typeof(ViewModelTypeConverter))]
        public Type ViewModelType
        {
            get { return this.viewModelType; }
            set
            {
                if (this.viewModelType == value)
                {
                    return;
                }
                // A null value also lands here, because IsAssignableFrom returns false for null.
                // Because of the equality check above, assigning null again while the type is
                // already null is a no-op rather than an error.
                if (!typeof(IViewModel).IsAssignableFrom(value) || value == this.GetType())
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                this.viewModelType = value;
                // An existing sample belongs to the old type. It is dropped so that the next
                // BindToViewModel creates one of the new type, and listeners are told the
                // effective view model changed. The real view model is left untouched.
                bool designTimeViewModelExisted = this.designTimeViewModel != null;
                if (designTimeViewModelExisted)
                {
                    this.DisposeDesignTimeViewModel();
                }
                this.FirePropertyChanged();
                if (designTimeViewModelExisted)
                {
                    this.FireRealViewModelChanged();
                }
            }
        }

        private IViewModel ViewModelChecked
        {
            get
            {
                IViewModel viewModel = this.BindToViewModel();
                if (viewModel == null)
                {
                    // By-name lookups need a resolved instance. Without a
                    // ContainerControl/ViewModelType at run time, or a ViewModelType at design
                    // time, they throw instead of returning null.
                    throw new InvalidOperationException(FormErrors.MissingPropertyValue.FormatWith("ViewModel\" / \" ViewModelType"));
                }
                return viewModel;
            }
        }

        private Type ViewModelTypeChecked
        {
            get
            {
                if (this.ViewModelType == null)
                {
                    throw new InvalidOperationException(FormErrors.MissingPropertyValue.FormatWith("ViewModelType"));
                }
                return this.ViewModelType;
            }
        }

        private ViewModelBase BindToViewModel()
        {
            ViewModelBase viewModel = this.viewModel ?? this.designTimeViewModel;
            if (viewModel != null)
            {
                return viewModel;
            }
            if (EnvironmentHelper.IsRuntimeMode)
            {
                if (this.containerControl == null || this.viewModelType == null)
                {
                    return null;
                }
                Form form = this.containerControl.ParentForm;
                if (form == null)
                {
                    return null;
                }
                // Only fields of the form whose type matches ViewModelType are read, and the first
                // non-null ViewModelBase wins. Assigning through the ViewModel setter subscribes
                // to its changes and raises RealViewModelChanged. If nothing is found, the result
                // stays null and the next call searches again.
                this.ViewModel = form.GetType().GetFieldInfos(this.viewModelType, false).Select(delegate(FieldInfo fieldInfo)
                {
                    return fieldInfo.GetValue(form) as ViewModelBase;
                }).FirstOrDefault(delegate(ViewModelBase viewModelBase)
                {
                    return viewModelBase != null;
                });
            }
            else if (this.viewModelType != null)
            {
                // At design time a sample is created from the configured type. This needs a public
                // parameterless constructor, and the type must derive from ViewModelBase or the
                // cast throws. It is created once and then reused until ViewModelType changes or a
                // real view model is assigned.
                this.designTimeViewModel = (ViewModelBase)Activator.CreateInstance(this.viewModelType);
                this.FireRealViewModelChanged();
            }
            return this.viewModel ?? this.designTimeViewModel;
        }

        private void DisposeDesignTimeViewModel()
        {
            // The field is taken and cleared in one step, so a repeated call finds null and never
            // disposes the same sample twice.
            ViewModelBase designTimeViewModel = Interlocked.Exchange(ref this.designTimeViewModel, null);
            if (designTimeViewModel != null)
            {
                designTimeViewModel.PropertyChanged -= this.OnViewModelPropertyChanged;
                designTimeViewModel.Dispose();
            }
        }

        private void FireRealViewModelChanged()
        {
            // RealViewModelChanged is raised before PropertyChanged("ViewModel"), so IViewModel
            // consumers rebind before generic property listeners run.
            EventHandler realViewModelChanged = this.realViewModelChanged;
            if (realViewModelChanged != null)
            {
                realViewModelChanged(this, EventArgs.Empty);
            }
            this.FirePropertyChanged("ViewModel");
        }

        private event EventHandler realViewModelChanged;

        event EventHandler IViewModel.RealViewModelChanged
        {
            add { this.realViewModelChanged += value; }
            remove { this.realViewModelChanged -= value; }
        }

        ViewModelBase IViewModel.RealViewModel
        {
            get { return this.ViewModel; }
        }

        /// <summary>
        /// Gets a binding source by name.
        /// </summary>
        /// <param name="bindingSourceName">The binding source name.</param>
        /// <returns>The BindingSource.</returns>
        BindingSource IViewModel.GetBindingSourceByName(string bindingSourceName)
        {
            return this.ViewModelChecked.GetBindingSourceByName(bindingSourceName);
        }

        /// <summary>
        /// Gets a command provider by name.
        /// </summary>
        /// <param name="commandProviderName">The command provider name.</param>
        CommandProvider IViewModel.GetCommandProviderByName(string commandProviderName)
        {
            return this.ViewModelChecked.GetCommandProviderByName(commandProviderName);
        }

        IEnumerable<FieldInfo> IViewModel.GetFieldInfos(Type fieldType)
        {
            // With a bound real view model it answers for itself. Otherwise the fields are read
            // from the configured type by reflection, which works without an instance.
            if (this.viewModel != null)
            {
                return ((IViewModel)this.viewModel).GetFieldInfos(fieldType);
            }
            return this.ViewModelTypeChecked.GetFieldInfos(fieldType, true);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="T:System.ComponentModel.Component"/> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                this.DisposeDesignTimeViewModel();
                // The real view model outlives this proxy, so it is only unsubscribed and not
                // disposed. The sample above is owned here and is disposed.
                ViewModelBase viewModel = Interlocked.Exchange(ref this.viewModel, null);
                if (viewModel != null)
                {
                    viewModel.PropertyChanged -= this.OnViewModelPropertyChanged;
                }
                if (this.containerControl != null)
                {
                    this.containerControl.HandleCreated -= this.ContainerControl_HandleCreated;
                }
            }
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="propertyName">Name of the changed property.</param>
        private void FirePropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// An event that is fired whenever a property in the underlying <see cref="ViewModel"/> has been changed.
        /// </summary>
        /// <remarks>
        /// This event is required in order to detect changes when using the <see cref="ViewModelBase.RootBindingSource"/> as
        /// the event <see cref="BindingSource.CurrentItemChanged"/> is not raised when the Item is replaced.<br/>
        /// Further a change in item's property can't be detected for POCOs without this event.
        /// </remarks>
        public event PropertyChangedEventHandler ViewModelPropertyChanged;

        /// <summary>
        /// Handler for the view model's property changed event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">Arguments</param>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            PropertyChangedEventHandler handler = this.ViewModelPropertyChanged;
            if (handler != null)
            {
                // The original sender is passed on, so handlers see the view model object rather
                // than the proxy.
                handler(sender, args);
            }
        }
    }
}
