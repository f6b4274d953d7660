/*
 * Merges the parameter sets a query prepares so that fewer sets reach the database. PrepareQuery
 * collects the sets and passes them to Consolidate when there are at least two. Consolidate walks
 * the sets sorted by table and keeps one anchor set. It drops a later set that repeats all of the
 * anchor's pairs and adds more. It folds a set that differs from the anchor in exactly one value
 * into a list on the anchor, then drops it. Those lists become arrays at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jaltalia.Data.Interfaces;

namespace Jaltalia.PersistenceFramework.Internal {
	internal static class QueryExecutionHelper {
		/// <summary>
		/// Caps how many values one field may collect. Once the anchor's list reaches this size,
		/// the next matching set becomes the new anchor instead.
		/// </summary>
		private const int MaxParameterListLength = 500;

		internal static ICollection<QueryObjectsParameter> PrepareQuery(IObjectQuery query) {
			var parameters = new HashSet<QueryObjectsParameter>();
			query.Prepare(parameters);
			if (parameters.Count > 1) {
				Consolidate(parameters);
				(query as IObjectQueryDebug)?.NotifyAfterConsolidation(parameters);
			}
			return parameters;
		}

		internal static void Consolidate(ISet<QueryObjectsParameter> parameters) {
			QueryObjectsParameter first = null;
			bool hasOptimizedParameters = false;
			// Sorting puts sets for the same table next to each other, with fewer parameters
			// first. ToArray takes a snapshot, so sets can be removed from the collection inside
			// the loop.
			foreach (QueryObjectsParameter second in parameters
				.OrderBy(item => item.DatabaseName)
				.ThenBy(item => item.SchemaName)
				.ThenBy(item => item.TableName)
				.ThenBy(item => item.Parameters.Count).ToArray()) {
				if (first == null) {
					first = second;
					continue;
				}

				if (CanIgnoreSecond(first, second)) {
					parameters.Remove(second);
					hasOptimizedParameters = true;
					continue;
				}

				string fieldName = GetConsolidationFieldName(first, second);
				if (fieldName != null) {
					if (CombineParameter(fieldName, first, second)) {
						parameters.Remove(second);
						hasOptimizedParameters = true;
					}
					else {
						// The shared field could not take another value, so merging restarts from
						// this set. That happens when the list is already at 500 entries or either
						// value is null or an array.
						first = second;
					}
				}
				else {
					first = second;
				}
			}
			if (hasOptimizedParameters) {
				// convert lists to arrays
				foreach (QueryObjectsParameter parameter in parameters) {
					// ToList copies the pairs so the dictionary can be updated during the loop.
					foreach (KeyValuePair<string, object> pair in parameter.Parameters.ToList()) {
						if (pair.Value is List<object> value) {
							parameter.Parameters[pair.Key] = value.ToArray();
						}
					}
				}
			}
		}

		private static bool CanIgnoreSecond(QueryObjectsParameter first, QueryObjectsParameter second) {
			if (first.DatabaseName != second.DatabaseName
				|| first.SchemaName != second.SchemaName
				|| first.TableName != second.TableName) {
				return false;
			}
			if (first.Parameters.Count == 0) {
				return false;
			}
			if (second.Parameters.Count <= 1) {
				return false;
			}
			if (second.Parameters.Count <= first.Parameters.Count) {
				return false;
			}
			foreach (KeyValuePair<string, object> pair in first.Parameters) {
				if (!second.Parameters.TryGetValue(pair.Key, out object secondValue)
					|| !Equals(pair.Value, secondValue)) {
					return false;
				}
			}
			return true;
		}

		private static bool CombineParameter(string fieldName, QueryObjectsParameter destination, QueryObjectsParameter source) {
			object destinationValue = destination.Parameters[fieldName];
			if (destinationValue is null || destinationValue.GetType().IsArray) {
				return false;
			}
			object sourceValue = source.Parameters[fieldName];
			if (sourceValue is null || sourceValue.GetType().IsArray) {
				return false;
			}
			if (destinationValue is List<object> list) {
				if (list.Count >= MaxParameterListLength) {
					return false;
				}
				list.Add(sourceValue);
			}
			else {
				// Example: anchor {Id=1} merged with {Id=2} becomes {Id=[1,2]}. A third set {Id=3}
				// appends to that same list.
				destination.Parameters[fieldName] = new List<object> { destinationValue, sourceValue };
			}
			return true;
		}

		private static string GetConsolidationFieldName(QueryObjectsParameter first, QueryObjectsParameter second) {
			int count = first.Parameters.Count;
			if (count < 1
				|| count != second.Parameters.Count
				|| first.DatabaseName != second.DatabaseName
				|| first.SchemaName != second.SchemaName
				|| first.TableName != second.TableName) {
				return null;
			}
			string result = null;
			using (var firstEnumerator = first.Parameters.GetEnumerator())
			using (var secondEnumerator = second.Parameters.GetEnumerator()) {
				// Keys must come out in the same order from both dictionaries. With {A=1,B=2} and
				// {A=1,B=3} the result is B, and two differing values give null.
				while (firstEnumerator.MoveNext() && secondEnumerator.MoveNext()) {
					if (firstEnumerator.Current.Key != secondEnumerator.Current.Key) {
						return null;
					}
					if (!Equals(firstEnumerator.Current.Value, secondEnumerator.Current.Value)) {
						if (result != null) {
							return null;
						}
						result = firstEnumerator.Current.Key;
					}
				}
			}
			return result;
		}
	}
}
