/*
 * Validates that a property's value, taken as its ToString text, is no longer than a configured
 * maximum, and builds the error message for a value that fails. IsValid reads MaximumLength, which
 * throws until a value has been assigned. FormatErrorMessage picks one of three display-name
 * sources through ErrorMessageFormat. Each source requires its own pair of properties:
 * BusinessEntityType with BusinessEntityPropertyName, or DisplayNameResourceType with
 * DisplayNameResourceKey.
 */
namespace Jaltalia.PersistenceFramework.DataAnnotations
{
    using System;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Configuration;
    using System.Resources;
    using Internal;
    using System.Threading;    

    /// <summary>
    /// This attribute adds StringLength capability to your classes
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class JaltaliaStringLengthAttribute : ValidationAttribute
    {
        public Type BusinessEntityType { get; set; }
        public string BusinessEntityPropertyName { get; set; }
        /// <summary>
        /// Kept nullable so that a missing setting can be told apart from an explicit zero.
        /// </summary>
        private int? maximumLength;

        [EditorBrowsable(EditorBrowsableState.Never)]
        public int MaximumLength
        {
            get
            {
                // A length that was never assigned surfaces as a configuration error on the first
                // read, not as a silent limit of zero.
                if (!this.maximumLength.HasValue)
                {
                    throw new ConfigurationErrorsException(AnnotationErrors.MaximumLengthMissing);
                }

                return (int)this.maximumLength;
            }
            set
            {
                this.maximumLength = value;
            }
        }

        public ErrorMessageFormat ErrorMessageFormat { get; set; }
        public Type DisplayNameResourceType { get; set; }
        public string DisplayNameResourceKey { get; set; }

        public override bool IsValid(object value)
        {
            // Null and empty text always pass, so the length limit is only checked for non-empty
            // values.
            if (value == null)
            {
                return true;
            }

            var valueAsString = value.ToString();

            if (valueAsString.IsNullOrEmpty())
            {
                return true;
            }

            // The limit is inclusive: with MaximumLength 5, "abcde" (5) passes and "abcdef" (6)
            // fails.
            return valueAsString.Length <= this.MaximumLength;
        }

        public override string FormatErrorMessage(string name)
        {
            // Default leaves the name part empty. Both other choices wrap the looked-up name with
            // AnnotationErrors.For. The parameter name is not used.
            var displayName = this.ErrorMessageFormat switch 
            {
                ErrorMessageFormat.DisplayNameFromEntity => AnnotationErrors.For.FormatWith(this.GetDisplayNameFromEntity()),
                ErrorMessageFormat.DisplayNameFromResource => AnnotationErrors.For.FormatWith(this.GetDisplayNameFromResource()),
                ErrorMessageFormat.Default => string.Empty,
                _ => throw ExceptionBuilder.SwitchClauseDefaultError(this.ErrorMessageFormat),
            };

            return AnnotationErrors.MaximumPropertyLengthExceeded.FormatWith(displayName, this.MaximumLength);
        }

        private string GetDisplayNameFromResource()
        {
            if (this.DisplayNameResourceType == null || this.DisplayNameResourceKey.IsNullOrEmpty())
            {
                throw new ConfigurationErrorsException(AnnotationErrors.MissingResourcePropertyValues);
            }

            // A new ResourceManager is created on every call, and the string is resolved for the
            // calling thread's UI culture.
            var resourceManager = new ResourceManager(this.DisplayNameResourceType);
            return resourceManager.GetString(this.DisplayNameResourceKey, Thread.CurrentThread.CurrentUICulture);
        }

        private string GetDisplayNameFromEntity()
        {
            if (this.BusinessEntityType == null || this.BusinessEntityPropertyName.IsNullOrEmpty())
            {
                throw new ConfigurationErrorsException(AnnotationErrors.MissingBusinessEntityPropertyValues);
            }

            var helper = QueryHelper.GetHelper(this.BusinessEntityType);
            var propertyInformation = helper.GetMemberInformation(this.BusinessEntityPropertyName);

            // Yields null when the helper returns no member information for the property name.
            return propertyInformation?.DisplayName;
        }
    }
}
