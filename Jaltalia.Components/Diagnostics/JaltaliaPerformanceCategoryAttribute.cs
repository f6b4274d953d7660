namespace Jaltalia.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Marks an enum whose members are the counters of a performance counter category.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum, AllowMultiple = false)]
    public sealed class JaltaliaPerformanceCategoryAttribute : Attribute
    {
        public JaltaliaPerformanceCategoryAttribute(string categoryName, PerformanceCounterCategoryType categoryType = PerformanceCounterCategoryType.SingleInstance)
        {
            CategoryName = categoryName;
            CategoryType = categoryType;
        }

        public string CategoryName { get; }

        public PerformanceCounterCategoryType CategoryType { get; }

        public string CategoryHelp { get; set; }

        /// <summary>
        /// Creates the category of every marked enum in the assembly anew, with its current counters.
        /// </summary>
        public static IList<JaltaliaPerformanceCategoryAttribute> RegisterCategories(Assembly assembly)
        {
            var categories = new List<JaltaliaPerformanceCategoryAttribute>();
            foreach (var enumType in assembly.GetTypes().Where(type => type.IsEnum))
            {
                var category = enumType.GetCustomAttribute<JaltaliaPerformanceCategoryAttribute>(false);
                if (category == null)
                    continue;

                if (PerformanceCounterCategory.Exists(category.CategoryName))
                    PerformanceCounterCategory.Delete(category.CategoryName);

                category.Create(enumType);
                categories.Add(category);
            }

            return categories;
        }

        internal void Create(Type enumType)
        {
            var counters = new CounterCreationDataCollection();
            foreach (var counter in GetCounters(enumType))
                counters.Add(new CounterCreationData(counter.CounterName, counter.CounterHelp ?? counter.CounterName, counter.CounterType));

            PerformanceCounterCategory.Create(CategoryName, CategoryHelp ?? CategoryName, CategoryType, counters);
        }

        /// <summary>
        /// The counter of each enum member in declaration order; a member without attribute is a
        /// <see cref="PerformanceCounterType.NumberOfItems32"/> counter named like the member.
        /// </summary>
        internal static IEnumerable<JaltaliaPerformanceCounterAttribute> GetCounters(Type enumType)
            => enumType.GetFields(BindingFlags.Public | BindingFlags.Static)
                       .Select(field => field.GetCustomAttribute<JaltaliaPerformanceCounterAttribute>(false) ?? new JaltaliaPerformanceCounterAttribute(field.Name));
    }
}
