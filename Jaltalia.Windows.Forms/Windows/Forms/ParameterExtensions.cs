/*
 * Sets DevExpress report parameters by name, either adding a hidden parameter or overwriting the
 * value of an existing one and hiding it, and turns a collection into a name-to-value dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraReports.Parameters;

namespace Jaltalia.Windows.Forms
{
    public static class ParameterExtensions
    {
        /// <summary>
        /// Add behaves exactly like SetParameter, so adding a name that already exists updates it
        /// instead of duplicating it.
        /// </summary>
        public static void Add(this ParameterCollection parameters, string name, object value)
        {
            parameters.SetParameter(name, string.Empty, value);
        }

        public static void SetParameter(this ParameterCollection parameters, string name, object newValue)
        {
            parameters.SetParameter(name, string.Empty, newValue);
        }

        public static void SetParameter(this ParameterCollection parameters, string name, string description, object newValue)
        {
            // A null collection is ignored without an error.
            if (parameters == null)
                return;

            var value = newValue;

            var parameter = parameters[name];
            if (parameter == null)
            {
                // The two-argument overloads pass an empty description, so the description falls
                // back to the name only when a caller passes null.
                parameters.Add(new Parameter
                {
                    Name = name,
                    Description = description ?? name,
                    Value = value,
                    Visible = false
                });
            }
            else
            {
                parameter.Value = value;
                // A parameter that was visible before is hidden by being updated.
                parameter.Visible = false;
            }
        }

        public static IDictionary<string, object> ToDictionary(this ParameterCollection parameters)
        {
            if (parameters == null)
                return null;

            // Uses standard LINQ ToDictionary, which throws if two parameters share a name.
            return parameters.Cast<Parameter>().ToDictionary(parameter => parameter.Name, parameter => parameter.Value);
        }
    }
}
