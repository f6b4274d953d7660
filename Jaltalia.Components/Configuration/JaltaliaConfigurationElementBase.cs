using System;
using System.ComponentModel;
using System.Configuration;
using System.Runtime.CompilerServices;

namespace Jaltalia.Configuration
{
    /// <summary>
    /// Base for named entries. Name is required and is the key within a collection.
    /// </summary>
    public abstract class JaltaliaConfigurationElementBase : ConfigurationElement, INotifyPropertyChanged
    {
        private const string sName = "name";

        [Bindable(true)]
        [ConfigurationProperty(sName, IsRequired = true, IsKey = true)]
        public string Name
        {
            get => (string)this[sName];
            set => this[sName] = value;
        }

        /// <summary>
        /// Returns the name of this configuration element.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String" /> that contains the name of the configuration element.
        /// </returns>
        public override string ToString() => Name ?? base.ToString();

        /// <summary>
        /// Gets a value indicating whether the <see cref="T:System.Configuration.ConfigurationElement" /> object is read-only.
        /// </summary>
        /// <returns>
        /// true if the <see cref="T:System.Configuration.ConfigurationElement" /> is read-only; otherwise, false.
        /// </returns>
        public override bool IsReadOnly() => false;

        protected new object this[string propertyName]
        {
            get => base[propertyName];
            set
            {
                // Only values set through this indexer are trimmed, not values read from the file.
                base[propertyName] = value is string s ? s.TrimEnd() : value;

                // The event carries the attribute name ("name"), not the CLR property name
                // ("Name").
                FirePropertyChanged(propertyName);
            }
        }

        private void FirePropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
