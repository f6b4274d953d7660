using Jaltalia.Collections.Generic;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Jaltalia.Reflection
{
    /// <summary>
    /// Compares two object graphs and detects all non-equal properties.
    /// </summary>
    public sealed class CompareHelper
    {
        private IList<CompareDifference> differences = Array.Empty<CompareDifference>();
        private ISet<object> comparedObjects = Array.Empty<object>().ToSet();

        /// <summary>
        /// Gets a set of properties to compare between the left and right hand side of <see cref="Compare(object, object)"/>.
        /// </summary>
        /// <remarks>If there are properties in the set, then the compare operation will only compare those properties (that are equal to one of the strings in the set).</remarks>
        public ISet<string> PropertiesToCompare { get; } = new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// Gets a set of properties to ignore during the compare.
        /// </summary>
        /// <remarks>If there is a property on <see cref="PropertiesToIgnore"/> then that property will not be evaluated.</remarks>
        public ISet<string> PropertiesToIgnore { get; } = new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// Gets or sets the default recursion depth during a object graph compare operation.
        /// </summary>
        public int Depth { get; set; } = 100;

        /// <summary>
        /// Compares two object graphs and returns all the differences in an object addressing mode and with the values that
        /// were different.
        /// </summary>
        /// <param name="left">Any object or null to compare.</param>
        /// <param name="right">Any object or null to compare.</param>
        /// <returns>Differences between the left and the right hand side objects.</returns>
        public IEnumerable<CompareDifference> Compare(object left, object right)
        {
            // Fresh collections per call, so an instance reused for several comparisons does not
            // carry over results, but one instance must not run two compares at once.
            this.differences = new List<CompareDifference>();
            this.comparedObjects = new HashSet<object>(ReferenceComparer<object>.Default);
            this.CompareObjects(string.Empty, left, right, this.Depth);
            return this.differences;
        }

        /// <summary>
        /// Compare two objects with <see cref="Compare(object, object)"/> and throws an <see cref="InvalidOperationException"/> if the
        /// objects were not equal.
        /// </summary>
        /// <param name="left">Any object or null to compare.</param>
        /// <param name="right">Any object or null to compare.</param>
        public void AssertAreEqual(object left, object right)
        {
            this.Compare(left, right);
            // Relies on the differences field set by the Compare call above rather than its return
            // value.
            if (this.differences.Any())
            {
                var sb = JaltaliaErrors.ObjectPropertiesNotEqual.FormatWith(
                    FormatValue(left),
                    FormatValue(right),
                    string.Join(Environment.NewLine, this.differences.Select(item => JaltaliaErrors.ObjectPropertiesNotEqualDetail.FormatWith(item.Path, FormatValue(item.Left), FormatValue(item.Right)))));

                throw new InvalidOperationException(sb);
            }
        }

        private static string FormatValue(object value)
        {
            if (value is null)
                return "null";

            // Example: an int 5 formats as "(Int32)5".
            return string.Format("({0}){1}", value.GetType().Name, value);
        }

        private static string AddPropertyName(string path, string propertyName)
        {
            if (!path.IsNullOrEmpty())
                return path + "." + propertyName;

            return propertyName;
        }

        private static string AddIndex(string path, int index)
        {
            return $"{path}[{index}]";
        }

        private void AddDifference(string path, object left, object right)
        {
            this.differences.Add(new CompareDifference(path, left, right));
        }

        private void CompareObjects(string path, object left, object right, int depth)
        {
            // Reference equality only; boxed equal value types do not match here and fall through
            // to Equals below.
            if (left == right) // short circuit
                return;

            if (left is null || right is null)
            {
                this.AddDifference(path, left, right);
                return;
            }

            // Post-decrement: the check uses the incoming depth, and nested calls get one less, so
            // Depth 0 compares only with Equals at the root.
            if (depth-- <= 0) // we reached our limit of recursion, stop the compare at this level.
            {
                // do a final compare to see if the object representation of both hand sides are equal...
                if (!left.Equals(right))
                    this.AddDifference(path, left, right);
                return;
            }

            var leftType = left.GetType();
            var rightType = right.GetType();

            // If either side is a value type or string, the pair is compared with Equals, even
            // when the other side is a complex object.
            if (leftType.IsValueType || leftType == typeof(string) || rightType.IsValueType || rightType == typeof(string))
            {
                this.CompareValueTypes(path, left, right);
                return;
            }

            if (IsEnumerableType(leftType) || IsEnumerableType(rightType))
            {
                // A side that is not IEnumerable becomes null and is reported as a difference at
                // this path.
                this.CompareEnumerations(path, left as IEnumerable, right as IEnumerable, depth);
                return;
            }

            this.CompareProperties(path, left, right, depth);
        }

        private void CompareValueTypes(string path, object left, object right)
        {
            if (!left.Equals(right))
            {
                this.AddDifference(path, left, right);
            }
        }

        private void CompareEnumerations(string path, IEnumerable left, IEnumerable right, int depth)
        {
            if (left is null && right is null)
                return; // both are null

            if (left is null || right is null)
            {
                // left or right is null...                
                this.AddDifference(path, left, right);
                return;
            }

            var leftCursor = left.GetEnumerator();
            var rightCursor = right.GetEnumerator();
            try
            {
                var index = 0;
                bool leftMoved;
                while ((leftMoved = leftCursor.MoveNext()) && rightCursor.MoveNext())
                {
                    // Elements are matched by position, so reordered sequences report differences
                    // per index.
                    this.CompareObjects(AddIndex(path, index++), leftCursor.Current, rightCursor.Current, depth);
                }

                // When the loop stops because the right side ended, the left element already
                // fetched is counted here. Example: left 3 items, right 2: index is 2, leftCount
                // becomes 3.
                var leftCount = leftMoved ? index + 1 : index;
                while (leftCursor.MoveNext())
                    leftCount++;

                // If left ended first, right's MoveNext was not called in the last loop test, so
                // the remaining right items are all counted from index.
                var rightCount = index;
                while (rightCursor.MoveNext())
                    rightCount++;

                if (leftCount != rightCount)
                {
                    // Counts are reported as a pseudo property "Count" under the sequence path.
                    this.AddDifference(AddPropertyName(path, "Count"), leftCount, rightCount);
                }
            }
            finally
            {
                (leftCursor as IDisposable)?.Dispose();
                (rightCursor as IDisposable)?.Dispose();
            }
        }

        private void CompareProperties(string path, object left, object right, int depth)
        {
            // Tracked by reference on the left object only; a left object already visited is
            // skipped for any later pairing.
            if (!this.comparedObjects.Add(left)) // circuit breaker, prevents recursion.
                return;

            var leftType = left.GetType();
            var rightType = right.GetType();

            if (leftType == rightType)
            {
                // same type, no need to look up the right hand properties by name.
                foreach (var property in this.GetProperties(leftType))
                {
                    this.CompareObjects(AddPropertyName(path, property.Name), property.GetValue(left), property.GetValue(right), depth);
                }

                return;
            }

            foreach (var property in this.GetProperties(leftType))
            {
                var propertyName = property.Name;
                // Properties missing on the right type are ignored and not reported; right-only
                // properties are never checked.
                var rightProperty = rightType.GetProperty(propertyName);

                if (rightProperty != null)
                    this.CompareObjects(AddPropertyName(path, property.Name), property.GetValue(left), rightProperty.GetValue(right), depth);
            }
        }

        private IEnumerable<PropertyInfo> GetProperties(Type type)
        {
            return type.GetProperties()
                .Where(property =>
                {
                    // An empty whitelist means all properties; names match ordinally and
                    // case-sensitively.
                    if (this.PropertiesToCompare.Any() && !this.PropertiesToCompare.Contains(property.Name, StringComparer.Ordinal))
                        return false;

                    if (this.PropertiesToIgnore.Any() && this.PropertiesToIgnore.Contains(property.Name, StringComparer.Ordinal))
                        return false;

                    // Read-only properties count only when they are collections; indexers are
                    // filtered out since GetValue needs index arguments for them.
                    if (property.GetGetMethod() is null || (property.GetSetMethod() is null && !IsEnumerableType(property.PropertyType)))
                        return false;

                    if (property.GetIndexParameters().Length > 0)
                        return false;

                    return IsPropertyBrowsable(property);
                })
                .OrderBy(property => property.Name, StringComparer.Ordinal).ToList();
        }

        private static bool IsPropertyBrowsable(PropertyInfo property)
        {
            var browsable = property.GetCustomAttribute<BrowsableAttribute>();

            // A property without BrowsableAttribute is treated as browsable.
            return browsable?.Browsable ?? true;
        }

        private static bool IsEnumerableType(Type type)
        {
            return typeof(IEnumerable).IsAssignableFrom(type) && type != typeof(string);
        }
    }
}
