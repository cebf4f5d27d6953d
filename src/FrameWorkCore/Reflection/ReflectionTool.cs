/*
 * Caches reflection lookups in process-wide concurrent dictionaries, attributes per member and
 * attribute type and public properties per type, and builds display text for property values and
 * numbers. GetPropertyFormatValue hands a property description built for the current login user to
 * a shared ReflectionTool2; the number helpers use the invariant culture and round midpoints away
 * from zero.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Allevik.Framework.Core.StandardLib.InternalIOC;
using Allevik.Framework.Core.StandardLib.Reflection;
using Allevik.Framework.Core.StandardLib.WebUI;
using Allevik.FrameWorkCore.UserSession;
using Allevik.FrameWorkCore.EFEx.DynamicSearch;
using Allevik.FrameWorkCore.WebUI.UDF;

namespace Allevik.FrameWorkCore.Reflection
{
    /// <summary>
    /// 反射的缓存读取与列表值的格式化
    /// </summary>
    public static class ReflectionTool
    {
        /// <summary>
        /// 属性值格式化所需的信息：去掉 Nullable 的类型与系统列格式
        /// </summary>
        public class PropertyFormatContext
        {
            public Type newType { get; set; }

            public Sys_FormatModel udfSysFormatSet { get; set; }
        }

        /// <summary>
        /// 数量类字符串属性名：按列格式的小数位数格式化（由宿主填写）
        /// </summary>
        public static readonly ConcurrentDictionary<string, string> QuantityPropertyNameList = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// 重量体积类字符串属性名：同上
        /// </summary>
        public static readonly ConcurrentDictionary<string, string> WeightVolumePropertyNameList = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Keyed by member and attribute type; a null result is stored too, so a member without the
        /// attribute is not scanned again.
        /// </summary>
        private static readonly ConcurrentDictionary<(MemberInfo, Type), Attribute> attributeCache = new ConcurrentDictionary<(MemberInfo, Type), Attribute>();

        /// <summary>
        /// The cached arrays are handed out as they are, so callers must not modify them.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, PropertyInfo[]> propertyCache = new ConcurrentDictionary<Type, PropertyInfo[]>();

        private static readonly ReflectionTool2 formatter = new ReflectionTool2();

        /// <summary>
        /// 成员上的 T 特性（含继承的），结果按成员缓存；attributeName 只作说明
        /// </summary>
        public static T GetCustomAttributeEx<T>(this MemberInfo member, string attributeName = null) where T : Attribute
        {
            if (member == null)
            {
                return null;
            }
            // Inherited attributes are included, and the first match is kept when several are
            // present.
            return (T)attributeCache.GetOrAdd((member, typeof(T)), key => key.Item1.GetCustomAttributes(typeof(T), true).FirstOrDefault() as Attribute);
        }

        public static bool AttributeIsDefined<T>(this MemberInfo member) where T : Attribute
        {
            return GetCustomAttributeEx<T>(member) != null;
        }

        public static PropertyInfo[] GetPropertyInfosFromCache(this Type type)
        {
            // A null type gets a new empty array that is not cached.
            return type == null ? new PropertyInfo[0] : propertyCache.GetOrAdd(type, t => t.GetProperties());
        }

        /// <summary>
        /// 按名称取属性（同名时取第一个），没有时为 null
        /// </summary>
        public static PropertyInfo GetPropertyInfoFromCache(this Type type, string propertyName)
        {
            return GetPropertyInfosFromCache(type).FirstOrDefault(p => p.Name == propertyName);
        }

        public static object GetPropertyValue(string propertyName, object obj)
        {
            // Uses the runtime type, so properties declared only on a derived class are found; a
            // null object or unknown name gives null.
            return obj == null ? null : GetPropertyInfoFromCache(obj.GetType(), propertyName)?.GetValue(obj, null);
        }

        /// <summary>
        /// 属性的类型与当前租户、SysID（appSetting）下该列的系统格式；没有配置时日期为
        /// yyyy-MM-dd HH:mm:ss，其它为空
        /// </summary>
        public static PropertyFormatContext GetFormatContextInfo(this PropertyInfo propertyInfo)
        {
            Type newType = TypeUtil.GetUnNullableType(propertyInfo.PropertyType);
            // Without a tool instance or setting, the SysID is empty.
            string sysId = StandardToolFactory.ToolInstanst?.GetAppSetting("SysID") ?? string.Empty;
            Sys_FormatModel format = UdfSysFormatSet.GetUdfSysFormatCache(sysId, propertyInfo.Name)
                ?? new Sys_FormatModel { COL_FORMAT = newType == typeof(DateTime) ? "yyyy-MM-dd HH:mm:ss" : "" };
            return new PropertyFormatContext { newType = newType, udfSysFormatSet = format };
        }

        /// <summary>
        /// 当前用户下属性值的显示文本（转换、下拉、时区、数值格式）
        /// </summary>
        public static string GetPropertyFormatValue(PropertyInfo propertyInfo, object obj, bool maskForGrid = false)
        {
            // The runtime type of obj is preferred over ReflectedType; a null obj falls back to
            // ReflectedType.
            var plus = QtGridCellValueGetter.CreatePropertyPlus(propertyInfo, obj?.GetType() ?? propertyInfo.ReflectedType, UserContext.GetLoginUser());
            return formatter.GetPropertyFormatValue(plus, obj, maskForGrid).str;
        }

        /// <summary>
        /// format 为整数时是小数位数；其它非空时为 .NET 数值格式；空时原样（千分位按 commaStyle）
        /// </summary>
        public static string FormatNumber(string format, bool commaStyle, decimal value)
        {
            // Example: format "2" and 3.14159 give "3.14"; a digits value outside 0 to 28, such as
            // "-1", makes Math.Round throw.
            if (int.TryParse(format, out int digits))
            {
                return FormatNumberString(value.ToString(CultureInfo.InvariantCulture), digits, commaStyle);
            }
            if (!string.IsNullOrWhiteSpace(format))
            {
                // Any .NET numeric format such as N2; commaStyle is ignored here.
                return value.ToString(format, CultureInfo.InvariantCulture);
            }
            // With commaStyle the 28 optional decimals keep every significant digit: 1234567.5
            // gives "1,234,567.5". Without it the decimal's own scale is kept, so 1.50 stays
            // "1.50".
            return commaStyle ? value.ToString("#,0.############################", CultureInfo.InvariantCulture) : value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 数值字符串四舍五入到 digits 位小数；不是数值时原样返回
        /// </summary>
        public static string FormatNumberString(string value, int digits, bool commaStyle = false)
        {
            // NumberStyles.Number accepts a sign and thousands separators but no exponent, so
            // "1,234.5" parses and "1e3" is returned unchanged.
            if (!decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal d))
            {
                return value;
            }
            d = Math.Round(d, digits, MidpointRounding.AwayFromZero);
            // Example: 1234.5 with digits 2 and commaStyle prints "1,234.50"; 2.345 with digits 2
            // gives "2.35"; digits 0 leaves out the decimal point.
            return d.ToString((commaStyle ? "#,0" : "0") + (digits > 0 ? "." + new string('0', digits) : ""), CultureInfo.InvariantCulture);
        }
    }
}
