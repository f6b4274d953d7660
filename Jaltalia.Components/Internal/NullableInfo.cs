/*
 * Describes the nullable form of the value type TElement through ITypeInfo, and reports the
 * underlying type, type code and enum flag.
 */
using System;

namespace Jaltalia.Internal
{
    internal sealed class NullableInfo<TElement> : ITypeInfo where TElement : struct
    {
        /// <summary>
        /// Null stays null. Any other value is unboxed as TElement, which throws
        /// InvalidCastException for a different boxed type.
        /// </summary>
        object ITypeInfo.Unbox(object value)
        {
            if ( value != null )
            {
                return (TElement)value;
            }

            return null;
        }

        TypeCode ITypeInfo.TypeCode => Type.GetTypeCode( typeof(TElement ));
        Type ITypeInfo.Type => typeof( TElement );
        bool ITypeInfo.IsNullable => true;
        bool ITypeInfo.IsEnum => typeof(TElement).IsEnum;
    }
}
