/*
 * A single instance registers itself at construction with the interface-implementation inspector
 * for IValidatorBase. Each batch of implementing types it receives is sorted, by their declared
 * attributes, into entity-validator and property-validator lists. The lists keep everything seen
 * so far, and each batch is also forwarded to the listeners registered for that kind. A listener
 * that registers late first receives the whole accumulated list, so it sees earlier types as well
 * as later batches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jaltalia.Internal;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.PersistenceFramework.Validation.Internal;
namespace Jaltalia.PersistenceFramework.Validation;
public sealed class ValidationInspector : IInterfaceImplementationInspectionListener
{
    private static readonly Type PropertyValidatorAttributeType = typeof(PropertyValidatorAttribute);
    private static readonly Type EntityValidatorAttributeType = typeof(EntityValidatorAttribute);
    /// <summary>
    /// These two lists grow over every batch. A type carrying both attributes lands in both lists.
    /// </summary>
    private readonly List<Type> entityValidators = new();
    private readonly List<Type> propertyValidators = new();
    private readonly List<IValidationInspectionListener> entityListeners = new();
    private readonly List<IValidationInspectionListener> propertyListeners = new();
    private ValidationInspector()
    {
        InterfaceImplementationInspector<IValidatorBase>.Instance.RegisterListener(this);
    }
    internal static ValidationInspector Instance { get; } = new ValidationInspector();
    internal void RegisterEntityListener(IValidationInspectionListener listener)
    {
        // The listener is added and given the accumulated types inside one lock on
        // AssemblyInspector.SyncRoot.
        lock (AssemblyInspector.SyncRoot)
        {
            entityListeners.Add(listener);
            listener.InspectTypes(entityValidators);
        }
    }
    internal void RegisterPropertyListener(IValidationInspectionListener listener)
    {
        lock (AssemblyInspector.SyncRoot)
        {
            propertyListeners.Add(listener);
            listener.InspectTypes(propertyValidators);
        }
    }
    void IInterfaceImplementationInspectionListener.InspectTypes(IEnumerable<Type> types)
    {
        if (types == null)
        {
            return;
        }
        // These per-call lists hold only the current batch, so existing listeners get just the new
        // types and not the earlier ones again.
        var entityValidatorsHelper = new List<Type>();
        var propertyValidatorsHelper = new List<Type>();
        foreach (var type in types)
        {
            // Only attributes declared directly on the type count, because inherit is false.
            if (type.GetCustomAttributes(EntityValidatorAttributeType, false).Any())
            {
                entityValidatorsHelper.Add(type);
                entityValidators.Add(type);
            }
            if (type.GetCustomAttributes(PropertyValidatorAttributeType, false).Any())
            {
                propertyValidatorsHelper.Add(type);
                propertyValidators.Add(type);
            }
        }
        foreach (var listener in entityListeners)
        {
            listener.InspectTypes(entityValidatorsHelper);
        }
        foreach (var listener in propertyListeners)
        {
            listener.InspectTypes(propertyValidatorsHelper);
        }
    }
    public static void InspectAllValidators()
    {
        new ValidatorValidator().Execute();
    }
}
