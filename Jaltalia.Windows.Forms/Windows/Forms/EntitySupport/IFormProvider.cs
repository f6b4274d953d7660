using Jaltalia.Collections.Generic;
using Jaltalia.Internal;
using Jaltalia.PersistenceFramework;
using System;
using System.Windows.Forms;

namespace Jaltalia.Windows.Forms.EntitySupport
{
    /// <summary>
    /// Provider interface for form controls.
    /// This provider may be overridden to support platform dependent forms.
    /// The provider implementation can be passed as parameter
    /// to the <see cref="Application.Initialize(ApplicationInitializationOptions, IFormProvider)"/>
    /// method.
    /// </summary>
    public interface IFormProvider
    {
        /// <summary>
        /// Gets a search form for the requested entity type.
        /// </summary>
        /// <param name="entityType">The .NET type of the entities.</param>
        /// <param name="layout">The layout.</param>
        /// <returns>A form for the requested entities.</returns>
        IJaltaliaForm GetSearchForm(Type entityType, string layout);

        /// <summary>
        /// Checks whether a search form for the the requested entity type exists.
        /// </summary>
        /// <param name="entityType">The .NET type of the entities.</param>
        /// <returns>
        /// <c>true</c> if a search form exists, otherwise <c>false</c>
        /// </returns>
        bool HasSearchForm(Type entityType);

        /// <summary>
        /// Checks whether an edit form for the the requested entity type exists.
        /// </summary>
        /// <param name="entityType">The .NET type of the entities.</param>
        /// <returns>
        /// <c>true</c> if an edit form exists, otherwise <c>false</c>
        /// </returns>
        bool HasEditForm(Type entityType);

        /// <summary>
        /// Checks whether an edit form for the the requested entity type exists.
        /// </summary>
        /// <param name="entityTypeName">Name of the entity type.</param>
        /// <returns>
        /// <c>true</c> if an edit form exists, otherwise <c>false</c>
        /// </returns>
        bool HasEditForm(string entityTypeName);

        /// <summary>
        /// Gets an edit form for the requested entity type.
        /// </summary>
        /// <param name="entityTypeName">Name of the entity type.</param>
        /// <param name="layout">The layout.</param>
        /// <returns>A form for the requested entities.</returns>
        IJaltaliaEditForm GetEditForm(string entityTypeName, string layout);

        /// <summary>
        /// Locates an edit form for a specific entity type by finding it in
        /// Form-Tag-Registry and initializes it
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="showModal">if set to <c>true</c> [show modal].</param>
        /// <returns>
        /// returns <c>true</c> if the form is preset, <c>otherwise false</c>
        /// </returns>
        bool LocateEditForm(FormLocateParameter parameter, bool showModal);
    }
}
