/*
 * Strips Nullable<T> from a type so callers can work with its underlying type.
 */
using System.ComponentModel;

namespace Allevik.FrameWorkCore.EFEx.DynamicSearch
{
    public  class TypeUtil
    {
        public static System.Type GetUnNullableType(System.Type conversionType)
        {
            // E.g. int? gives int, while int or string come back unchanged; a null type throws on
            // the IsGenericType access.
            if (conversionType.IsGenericType && conversionType.GetGenericTypeDefinition() == typeof(System.Nullable<>))
            {
                NullableConverter nullableConverter = new NullableConverter(conversionType);
                conversionType = nullableConverter.UnderlyingType;
            }
            return conversionType;
        }
    }
}
