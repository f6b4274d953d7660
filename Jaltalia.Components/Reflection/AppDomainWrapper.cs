using System;
using System.Diagnostics.CodeAnalysis;
using Jaltalia.Annotations;

namespace Jaltalia.Reflection
{
    /// <summary>
    /// A disposable wrapper around a new <see cref="AppDomain"/>.
    /// </summary>
    public class AppDomainWrapper : IDisposable
    {
        private AppDomain appDomain;

        private AppDomain Initialize() {
            // Copying the base directory and config file lets the new domain find assemblies and
            // settings as the current one does.
            AppDomainSetup setup = new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile
            };
            // Overrides run before CreateDomain so their changes to setup take effect. Changes
            // made after creation are ignored.
            InitializeCore(setup);

            // Assigning the field here caches the domain so later calls reuse it. The Guid keeps
            // each domain name unique.
            return appDomain = AppDomain.CreateDomain(string.Format($"TempDomain {Guid.NewGuid()}"), null, setup);
        }

        /// <summary>
        /// The domain is created lazily on first use. Dispose reads the field, not this property,
        /// so disposing an unused wrapper never creates a domain.
        /// </summary>
        protected AppDomain AppDomain => appDomain ?? Initialize();

        /// <summary>
        /// Override this method for cases when you need to customize settings of the newly created <see cref="AppDomain"/>.
        /// </summary>
        /// <param name="setup">The new app domain settings.</param>
        [MayOmitBaseMethodCall]
        [SuppressMessage("CodeQuality", "IDE0060:Remove unused parameter", Justification = "The implementation in the current class doesn't use it, but derived classes may.")]
        protected virtual void InitializeCore(AppDomainSetup setup) { }

        /// <summary>
        /// Invokes <paramref name="action"/> in the context of this <see cref="AppDomain"/>.
        /// </summary>
        public void Execute(Action action) => AppDomain.DoCallBack(new CrossAppDomainDelegate(action));

        /// <summary>
        /// Executes <paramref name="action"/> in a brand new <see cref="AppDomain"/>.
        /// The other <see cref="AppDomain"/> is automaticaly destroyed afterwards.
        /// </summary>
        /// <param name="action">The program to execute.</param>
        public static void ExecuteInNewDomain(Action action)
        {
            using (AppDomainWrapper wrapper = new AppDomainWrapper())
            {
                wrapper.Execute(action);
            }
        }

        public virtual void Dispose()
        {
            GC.SuppressFinalize(this);

            if (appDomain != null)
            {
                // The field is cleared only after Unload succeeds, so a repeat Dispose does
                // nothing.
                AppDomain.Unload(appDomain);
                appDomain = null;
            }
        }
    }
}
