using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Jaltalia.Diagnostics;
using Jaltalia.PersistenceFramework;
using Jaltalia.Reflection;
using Jaltalia.Windows.Forms.EntitySupport;
using Jaltalia.Windows.Forms.Interfaces;
using Jaltalia.Windows.Forms.Runtime.InteropServices.Internal;
using NativeMethods = Jaltalia.Windows.Forms.Runtime.InteropServices.Internal.NativeMethods;

namespace Jaltalia.Windows.Forms.Internal;

/// <summary>
/// Adds reference search to a binding: when a key field is left empty or its key cannot be
/// resolved, the search form for the referenced entity opens.
/// </summary>
internal sealed class FieldBindingInterceptor(Binding binding) : IBindingInterceptor, IDisposable
{
    private readonly BindingSourceProxy? proxy = binding.DataSource as BindingSourceProxy;

    private IFieldInfo? boundField;
    private IReferenceInfo? boundReference;
    private ConvertEventArgs? lastParseArgs;
    private ViewModelBase? model;

    private bool isBound;
    private bool wasFormattingEnabled;
    private bool enterPressed;
    private bool tabOrMousePressed;

    /// <summary>
    /// Flags are set by the Parse, Format and BindingComplete handlers and read by WriteValue to
    /// decide whether a search has already happened.
    /// </summary>
    private bool parsingDone, writingDone, searchDone, inSearch;

    public Binding Binding { get; } = binding;

    #region IBindingProperties Members

    public void WriteValue(KeyEventArgs e)
    {
        // Reset before writing, because the handlers raised during Binding.WriteValue set these
        // flags again.
        writingDone = searchDone = false;
        Binding.WriteValue();
        if (isBound && !searchDone)
        {
            //If the Editing finished the search should be started
            //If the key is Return, we know the editing is complete. In this case, we do not need to check writingDone.
            //Otherwise we do check writingDone since we don't know for sure that the entire editing process is complete.
            if (e.KeyCode == Keys.Return || !writingDone) SearchIfEmpty();
        }
    }

    public void RevaluateBindings(Type itemType)
    {
        Unbind();

        if (itemType is null)
            return;

        // Only business entities get interception; any other item type stays unbound.
        if (typeof(IBusinessEntity).IsAssignableFrom(itemType))
        {
            BindToEntity(itemType);
        }
    }

    #endregion

    private void BindToEntity(Type entityType)
    {
        IQueryHelper helper = null;
        try
        {
            helper = QueryHelper.GetHelper(entityType);
        }
        catch (TargetInvocationException)
        {
            // type hat eine Exception --> irgend einer ist bei der Ermittelung von QueryHelper widergestiegen.
            return;
        }
        catch (InvalidCastException)
        {
            // type ist String .. das kann QueryHelper nicht.
            return;
        }

        // Both returns below leave the binding unbound while boundField still holds the match.
        boundField = helper.DatabaseFields.FirstOrDefault(field => field.MemberName == Binding.BindingMemberInfo.BindingField);
        if (boundField is null || proxy is null) return;

        var them = helper.EntityType;
        // For abstract or interface types, the helper of the current instance's concrete type is
        // used so that its references are found.
        if (them.IsInterface || them.IsAbstract)
        {
            // im Zweifel: exakt den Typ der aktuellen Instanz verwenden.
            if (proxy.Current is IBusinessEntity currentEntity && currentEntity.GetType() != them)
            {
                helper = QueryHelper.GetHelper(currentEntity.GetType());
            }
        }

        boundReference = helper.References.Where(
            reference
            => reference.IsSingle
                // aber auch sicher stellen, dass die Reference sich auch auf das passende Feld bezieht
                && reference.MyKeyDefinition.Last() == boundField
        ).OrderBy(
            // Falls mehr als ein Treffer entsteht, dann so sortieren, dass ...
            reference
            => reference.MemberType.IsAbstract // ... Basisklassen möglichst weit unten angezeigt werden
                ? 2
                : reference.MemberType.IsInterface
                    ? 1
                    : 0
        ).FirstOrDefault();

        // Hooks in when there is a single reference keyed on this field, or when the field is a
        // non-nullable value type whose empty text needs the null handling in Parse and Format.
        if (boundReference is not null || (!boundField.IsNullable && boundField.MemberType.IsValueType))
        {
            Bind();
        }
        else
        {
            boundField = null;
        }
    }

    private void Bind()
    {
        if (isBound)
        {
            //Rebinding could happen when navigating between entries on the same browse form, once a CurrentEntityChanged occurs.
            return;
        }

        binding.Parse += binding_Parse;
        binding.BindingComplete += binding_BindingComplete;
        binding.Format += binding_Format;

        wasFormattingEnabled = binding.FormattingEnabled;
        // Parse and Format are raised only with formatting enabled; the previous setting is
        // restored in Unbind.
        if (!wasFormattingEnabled) binding.FormattingEnabled = true;

        isBound = true;
    }

    private void Unbind()
    {
        if (!isBound) return;

        binding.Parse -= binding_Parse;
        binding.BindingComplete -= binding_BindingComplete;
        binding.Format -= binding_Format;

        boundField = null;
        boundReference = null;

        binding.FormattingEnabled = wasFormattingEnabled;

        isBound = false;
    }

    private bool TryGetBindingSourceForSearch([NotNullWhen(true)] out ViewModelBindingSource? searchBindingSource)
    {
        //proxy?.ConnectedBindingSource - The binding source that holds the entry you want to search
        var myBindingSource = proxy?.ConnectedBindingSource;
        // The matching binding source is found by naming convention: the reference member name
        // followed by "Binding".
        string bindingSourceMember = boundReference?.MemberName + "Binding";
        searchBindingSource = proxy?.ViewModel?.RealViewModel.BindingSources
            .FirstOrDefault(bindingSource => bindingSource.DataSource == myBindingSource && bindingSource.DataMember == bindingSourceMember);
        return searchBindingSource is not null;
    }

    /// <summary>
    /// Search for an entity if the user has left this control without entering a value.
    /// </summary>
    private void SearchIfEmpty()
    {
        if (boundReference is null || proxy is null || FormManager.SuppressAutoSearch) return;

        // Searches only while the reference is still unset, so an entity the user already picked
        // is kept.
        if (proxy.Current is IBusinessEntity currentEntity && boundReference.GetValue(currentEntity) is null)
            DoSearch(null!);
    }

    private IBusinessEntity DoSearch(string partialKey)
    {
        // inSearch blocks re-entry, because the search form and Binding.ReadValue can raise
        // binding events again.
        if (inSearch || FormManager.SuppressAutoSearch) return null;

        if(boundReference is null)
        {
            //can't search, but continue with original code path to trigger validation error
            return null;
        }

        if (proxy is null || proxy.ViewModel is null) return null;

        model = proxy.ViewModel.RealViewModel;
        if (model is null) return null;

        if (proxy.Current is not IBusinessEntity currentEntity) return null;

        var referencedEntityType = boundReference.MemberType;
        if (!FormManager.HasSearchForm(referencedEntityType))
        {
            return null;
        }

        inSearch = true;
        try
        {
            IBusinessEntity referencedEntity;
            if (TryGetBindingSourceForSearch(out var proxyBindingSource))
            {
                referencedEntity = proxyBindingSource.Search(partialKey);
            }
            else
            {
                Dictionary<string, object> extraParameters = new();
                if (partialKey is not null)
                {
                    extraParameters.Add("PartialKey", partialKey);
                }

                referencedEntity = FormManager.Search(referencedEntityType, string.Empty, extraParameters) as IBusinessEntity;
            }

            // Nothing is assigned unless the view model accepts loading the entity that was found.
            if (referencedEntity is null || !ViewModelEvents.TryLoadEntity(Binding.DataSource, referencedEntity))
            {
                return null;
            }

            boundReference.SetValue(currentEntity, referencedEntity);
            Binding.ReadValue();
            return referencedEntity;
        }
        finally
        {
            inSearch = false;
            // searchDone is set even after a cancelled or failed search, so WriteValue does not
            // start a second search.
            searchDone = true;
        }
    }

    private void HandlePullException(BindingCompleteEventArgs args)
    {
        IBusinessEntity referencedEntity = null;
        if (!FormManager.SuppressAutoSearch && args.Exception is RowNotInTableException)
        {
            // e.g. ParseNullStringWarnings leave Value = null.
            string partialKey = lastParseArgs?.Value?.ToString()?.Trim() ?? string.Empty;

            try
            {
                referencedEntity = DoSearch(partialKey);
            }
            catch (Exception ex)
            {
                if (!ExceptionMonitor.TryHandleException(ex))
                    throw;
            }
            if (referencedEntity is null)
            {
                // wenn die Suche nicht ausgefüllt wurde, dann Meldung für den konkreten Fehler ausgeben
                ExceptionMonitor.TryHandleException(args.Exception);
            }
            else
            {
                // wenn die Suche ausgefüllt wurde, dann keine Fehlermeldung, aber auch nicht Commit().
                args.Cancel = false;
            }
        }

        // When no entity was assigned, focus returns to this control so the user can correct the
        // input.
        if (referencedEntity is null && model is not null)
            model.FocusControlAsync(Binding.Control, true);
    }

    private void binding_BindingComplete(object sender, BindingCompleteEventArgs e)
    {
        // Cleared here so a Format raised later by ReadValue is not mistaken for one that follows
        // a Parse.
        parsingDone = false; // In case there was a ReadValue(), but no binding_Parse.
        if (!isBound) return; // Unbound in the meantime.

        if (e.BindingCompleteContext == BindingCompleteContext.ControlUpdate)
            // don't do anything if the control is updated from the data source
            return;

        if (e.BindingCompleteState == BindingCompleteState.Exception
            && e.Exception is ParseNullStringWarning)
        {
            //Don't want the error indicator on this control, but also don't want to modify the original DataBinding.
            e.Cancel = false;
            // The event args offer no setters, so the internal fields are set to turn the warning
            // into a success without an error icon.
            e.SetFieldValue("state", BindingCompleteState.Success);
            e.SetFieldValue("exception", null);
            e.SetFieldValue("errorText", string.Empty);
            if (proxy?.Current is IBusinessEntity businessEntity)
                businessEntity.FirePropertyChanged(boundField?.MemberName);
        }

        if (boundReference is null) return; // keine Suche als Start-Callback bei DataErrors und Exceptions

        switch (e.BindingCompleteState)
        {
            case BindingCompleteState.Success:
                if (enterPressed)
                {
                    // At this point, if we were pushing and the control still thought everything went fine,
                    // we can start the search. This can happen, for instance, if the editor masks invalid entries
                    // from the user (e. g. LookUpEdit).
                    SearchIfEmpty();
                    searchDone = true;
                }
                break;

            case BindingCompleteState.Exception:
                // Only keyed exits (Enter, Tab, mouse click) start a search after a failed key
                // lookup.
                if (enterPressed || tabOrMousePressed)
                {
                    HandlePullException(e);
                }
                break;

            case BindingCompleteState.DataError:
                break; //no special handling when data error occured.

            default:
                throw BasicExceptionBuilder.SwitchClauseDefaultError(e.BindingCompleteState);
        }
    }

    private void binding_Format(object sender, ConvertEventArgs e)
    {
        //Format can be called either during ReadValue (bind phase) or when the Control prepares to send its value (e. g. DateEdit).
        //If format is called by the control and the parse-event has already occured we don't need to change anything.
        if (parsingDone)
        {
            parsingDone = false;
            return;
        }

        if (proxy is null) return;
        // Runs only for non-nullable value-type fields, whose database null must appear as an
        // empty control instead of a default value such as 0.
        if (boundField.IsNullable || !boundField.MemberType.IsValueType) return; // e.g. string

        if (proxy.Current is not IBusinessEntity currentEntity) return;
        if (boundField.GetDbValue(currentEntity) is not null) return;

        e.Value = null;
    }

    private void binding_Parse(object sender, ConvertEventArgs e)
    {
        writingDone = true;

        if (!isBound) return; // Unbound in the meantime.
        lastParseArgs = e;

        parsingDone = true;
        // Records which key or button ended editing, read later in BindingComplete.
        tabOrMousePressed = NativeMethods.IsKeyPressed(Keys.Tab) || NativeMethods.IsKeyPressed(Keys.LButton);
        enterPressed = NativeMethods.IsKeyPressed(Keys.Return);

        if (e.DesiredType is null || !e.DesiredType.IsValueType) return; // NET's format provider handles this properly. We're only interested in String.Empty.
        if (proxy is null) return;

        var val = e.Value as string;
        // Non-string values other than DBNull come from typed editors and are passed on unchanged.
        if (val is null && e.Value is not null and not DBNull) return;

        if (proxy.Current is not IBusinessEntity businessEntity) return;
        if (val.IsNullOrEmpty())
        {
            if (boundField.GetDbValue(businessEntity) is not null)
            {
                //Empty field in a text box corresponds to a non-null value higher up in the chain!
                //Must notify that the originating entity has changed.
                boundField.SetValue(businessEntity, null);
            }
            // Always thrown for empty input so the data source does not receive a default value;
            // BindingComplete turns it into a success.
            throw new ParseNullStringWarning();
        }
    }

    #region IDisposable Members

    public void Dispose()
    {
        Unbind();
    }
    #endregion
}
