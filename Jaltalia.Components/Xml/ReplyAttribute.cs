/*
 * Marks a class with the name of a generic type parameter of its base class, and resolves the type
 * argument the base class was given for that parameter, returned as the reply type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jaltalia.Reflection;

namespace Jaltalia.Xml {
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class ReplyAttribute : Attribute {
        public string ReplyTypeParameterName { get; }

        public ReplyAttribute(string replyTypeParameterName) {
            if (replyTypeParameterName.IsNullOrEmpty()) {
                throw new ArgumentNullException(nameof(replyTypeParameterName));
            }
            this.ReplyTypeParameterName = replyTypeParameterName;
        }

        /// <summary>
        /// For class GetOrder : Request&lt;Order&gt; marked [Reply("TReply")], where the base
        /// definition is Request&lt;TReply&gt;, TReply is found at index 0 and Order is returned. A
        /// missing base, a missing attribute, a non-generic base or an unknown name gives null.
        /// </summary>
        internal static Type TryGetReplyType(Type requestType) {
            var baseType = requestType.BaseType;
            if (baseType == null) {
                return null;
            }
            var attribute = requestType.GetCustomAttributes<ReplyAttribute>(true).FirstOrDefault();
            if (attribute == null) {
                return null;
            }

            IList<Type> typeParameters = baseType.GetGenericArguments();
            if (typeParameters.Count == 0) {
                return null;
            }
            var parameterNames = baseType.GetGenericTypeDefinition().GetGenericArguments().Select(type => type.Name).ToList();
            var index = parameterNames.IndexOf(attribute.ReplyTypeParameterName);
            if (index >= 0) {
                return typeParameters[index];
            }
            return null;
        }
    }
}
