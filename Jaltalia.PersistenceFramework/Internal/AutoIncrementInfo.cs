/*
 * Holds the auto-increment setup for one field of TData. It registers itself with
 * PersistenceInfo<TData> when constructed, later resolves the field's member info to an
 * incrementor, and passes key calculation and key assignment to that incrementor, along with the
 * padding character.
 */
using System.Collections.Generic;

namespace Jaltalia.PersistenceFramework.Internal {

    internal sealed class AutoIncrementInfo<TData> where TData : class, new() {
        private readonly char leftPaddingChar;
        private readonly string dbFieldName;

        private IKeyIncrementor<TData> incrementor;

        internal AutoIncrementInfo(string dbFieldName, char leftPaddingChar) {
            this.dbFieldName = dbFieldName;
            this.leftPaddingChar = leftPaddingChar;
            PersistenceInfo<TData>.Add(this);
        }

        /// <summary>
        /// Resolved once on first use and then cached; throws when the field's member does not
        /// implement IKeyIncrementor&lt;TData&gt;.
        /// </summary>
        internal IKeyIncrementor<TData> Incrementor {
            get {
                if (incrementor == null) {
                    var field = PersistenceInfo<TData>.GetMemberInfoForField(dbFieldName);
                    incrementor = field as IKeyIncrementor<TData>;
                    if (incrementor == null) {
                        throw ExceptionBuilder.WrongAutoIncField(field.DisplayName);
                    }
                }
                return incrementor;
            }
        }

        internal long GetMaxUsedAutoIncKey(IEnumerable<RowManager<TData>> rows) {
            return Incrementor.GetMaxUsedAutoIncKey(rows);
        }

        /// <summary>
        /// The padding character is passed through so the incrementor can apply it when it writes
        /// the value.
        /// </summary>
        internal void SetAutoIncKey(long value, TData newData) {
            Incrementor.SetAutoIncKey(value, leftPaddingChar, newData);
        }
    }
}
