using System;
using System.Collections.Generic;
using System.ComponentModel;
using Jaltalia.Annotations;
using JetBrains.Annotations;
using Jaltalia.Internal;
using Jaltalia.PersistenceFramework;

namespace Jaltalia.ComponentModel
{
    /// <summary>
    ///     Kapselt Argumente, die eine Instanziiierung der konkreten Entitätsimplementierung bzw. notwendige
    ///     Argumente um die Instanz zu beziehen, übergeben.
    /// </summary>
    public sealed class GetEntityEventArgs : CancelEventArgs
    {
        /// <summary>
        ///     Initialisiert eine neue Instanz der <see cref="GetEntityEventArgs" />-Klasse.
        /// </summary>
        /// <param name="entityType">
        ///     Typ der anzuzeigenden Entität.
        /// </param>
        /// <param name="entityTypeName">
        ///     Typname der anzuzeigenden Entität.
        /// </param>
        /// <param name="key">
        ///     Primärschlüssel der anzuzeigenden Entität.
        /// </param>
        /// <param name="editParameters">
        ///     Die <see cref="FormParameter" />.
        /// </param>
        public GetEntityEventArgs(Type entityType, [NotNull] string entityTypeName, EntityKey key, IDictionary<string, object> editParameters)
        {
            // Cancel comes from CancelEventArgs and starts false; a handler sets it to stop the
            // entity from being fetched or edited.
            EntityType = entityType;
            EntityTypeName = entityTypeName;
            Key = key;
            // The dictionary is stored as passed, so later changes by the caller show through
            // here.
            EditParameters = editParameters;
        }

        /// <summary>
        ///     Gets den Typ der anzuzeigenden Entität.
        /// </summary>
        public Type EntityType { get; }

        /// <summary>
        ///     Gets den Typnamen der anzuzeigenden Entität.
        /// </summary>
        [NotNull]
        public string EntityTypeName { get; }

        /// <summary>
        ///     Gets den Schlüssel der anzuzeigenden Entität.
        /// </summary>
        public EntityKey Key { get; }

        /// <summary>
        ///     Gets die übergebenen Parameter.
        /// </summary>
        public IDictionary<string, object> EditParameters { get; }

        /// <summary>
        ///     Gets or sets die bezogene Entität.
        /// </summary>
        [NotNull]
        public IGuiEditable Entity { get; set; }
    }
}
