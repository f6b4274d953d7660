/*
 * Implements IBindingSource as a plain property bag with no logic, so a test can set values and
 * read back whatever the code under test assigned. All members except IsKeyBold can be set.
 */
using Jaltalia.Gui;
using System;

namespace Jaltalia.Mocks
{
    /// <summary>
    /// A trivial mock for the BindingSource.
    /// </summary>
    public sealed class BindingSourceMock : IBindingSource
    {
        #region IBindingSource Members

        public object? ContainerControl { get; set; }
        public object? Current { get; set; }
        public object? DataSource { get; set; }
        public string? DataMember { get; set; }
        public bool IsKeyEditable { get; set; }
        public string? MemberName { get; set; }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public System.Collections.IList? List { get; set; }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public System.Collections.IList? RealList { get; set; }

        public Type? ListItemType { get; set; }
        /// <summary>
        /// IsKeyBold has no setter and no initializer, so it is false on every instance.
        /// </summary>
        public bool IsKeyBold { get; }
        #endregion
    }
}
