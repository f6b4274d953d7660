/*
 * TriggerInspector collects one instance of every concrete trigger class reported by the ITrigger
 * implementation inspector, then serves them filtered by entity type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jaltalia.Internal;

namespace Jaltalia.PersistenceFramework.Internal {
	internal sealed class TriggerInspector : IInterfaceImplementationInspectionListener {
		private TriggerInspector() {
			// The triggers field initializer runs before this body, so the list already exists if
			// the listener is called back during registration.
			InterfaceImplementationInspector<ITrigger>.Instance.RegisterListener(this);
		}

		internal static TriggerInspector Instance { get; } = new TriggerInspector();

		/// <summary>
		/// OfType matches only instances of Trigger&lt;TEntity&gt; for this exact TEntity.
		/// </summary>
		internal IEnumerable<Trigger<TEntity>> GetTriggers<TEntity>() where TEntity : class, IBusinessEntity, new() => triggers.OfType<Trigger<TEntity>>();

		private static bool IsTrigger(Type type) {
			if (type.IsAbstract || !type.IsClass) {
				return false;
			}
			// Only the base-class chain is walked, so a class qualifies if any ancestor is a
			// closed Trigger<>.
			for (var baseType = type.BaseType; baseType != null; baseType = baseType.BaseType) {
				if (baseType.IsGenericType && (baseType.GetGenericTypeDefinition() == typeof(Trigger<>))) {
					return true;
				}
			}
			return false;
		}

		void IInterfaceImplementationInspectionListener.InspectTypes(IEnumerable<Type> types) =>
			triggers.Add(types.Where(IsTrigger).Select(Activator.CreateInstance).Cast<ITrigger>());

		private readonly IList<ITrigger> triggers = new List<ITrigger>();
	}
}
