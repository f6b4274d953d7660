/*
 * Edit-form locator that, for non-modal requests, prefers reusing an already open edit form. Modal
 * requests, and requests with no open form that matches and is registered, fall back to
 * AttributeBasedFormProvider. Otherwise it chooses an open form by layout and registered type. It
 * then sets LocatedEditForm, RequiredFormType and MustCloseLocatedForm on the parameter, so
 * FormManager either activates the found form or creates a new form of RequiredFormType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Jaltalia.Annotations;
using JetBrains.Annotations;

namespace Jaltalia.Windows.Forms.EntitySupport
{
    /// <summary>
    /// KKIS-artige Implementierung der FormLocate/Provider-Logic
    /// </summary>
    public class KkisLikeFormProvider : AttributeBasedFormProvider
    {
        ///<inheritdoc/>
        public sealed override bool LocateEditForm(FormLocateParameter parameter, bool showModal)
        {
            if (parameter == null) throw new ArgumentNullException(nameof(parameter));

            if (showModal)
            {
                // Modal requests skip the reuse rules entirely.
                return base.LocateEditForm(parameter, showModal);
            }

            // Find all open matching forms:
            IList<IJaltaliaEditForm> openForms = Application
                .OpenForms
                .OfType<IJaltaliaEditForm>()
                .Where(parameter.Matches)
                .Where(form => EditFormTypes.IsRegistered(parameter.EntityType, form.GetType()))
                .ToList();

            // Apply basic editform locating rules:
            if (!openForms.Any())
            {
                return base.LocateEditForm(parameter, showModal);
            }

            // Types registered for the entity type and layout; with none, nothing is located and
            // RequiredFormType stays unset.
            IList<Type> matchingTypes = AttributeBasedFormProvider.GetEditFormTypes(parameter.EntityType, parameter.Layout);
            if (matchingTypes.Count == 0)
            {
                return false;
            }

            // Apply KKIS-specific form locating rules:
            IJaltaliaEditForm editForm = openForms.FirstOrDefault(form => IsMatchingForm(parameter, form, matchingTypes));
            if (editForm != null)
            {
                parameter.LocatedEditForm = editForm;
                parameter.RequiredFormType = editForm.GetType();
                return true;
            }

            // Fallback order: an open form of a matching type with no layout, then a matching type
            // whose layout is not fixed, then any form whose layout is not fixed, even one of a
            // type outside matchingTypes.
            editForm =
                openForms.FirstOrDefault(form => form.FormLayout.IsNullOrEmpty() && matchingTypes.Contains(form.GetType()))
                ??
                openForms.FirstOrDefault(form => !form.HasFixedLayout && matchingTypes.Contains(form.GetType()))
                ??
                openForms.FirstOrDefault(form => !form.HasFixedLayout);

            if (editForm == null)
            {
                parameter.RequiredFormType = GetBestMatch(parameter.EntityType, parameter.Layout, matchingTypes);
                return false;
            }

            parameter.LocatedEditForm = editForm;
            // The located form must be replaced when its type is not among matchingTypes or its
            // layout is blank. For example, a matching-type form with no layout picked by the
            // first fallback ends up here with MustCloseLocatedForm true and GetBestMatch's type
            // required.
            parameter.MustCloseLocatedForm = !matchingTypes.Contains(editForm.GetType()) || editForm.FormLayout.IsNullOrWhiteSpace();
            if (parameter.MustCloseLocatedForm)
            {
                parameter.RequiredFormType = GetBestMatch(parameter.EntityType, parameter.Layout, matchingTypes);
            }
            else
            {
                parameter.RequiredFormType = editForm.GetType();
            }
            return true;
        }

        [Pure]
        private static bool IsMatchingForm(FormLocateParameter parameter, IJaltaliaEditForm form, IList<Type> matchingTypes)
        {
            // A form matches only if its type is in matchingTypes and its effective layout equals
            // the requested one.
            return GetEffectiveLayout(form.FormLayout) == GetEffectiveLayout(parameter.Layout) && matchingTypes.Contains(form.GetType());
        }

        [Pure]
        private static string GetEffectiveLayout(string layout)
        {
            // Maps empty layouts to null, so null and empty layouts compare equal.
            return !layout.IsNullOrEmpty() ? layout : null;
        }
    }
}
