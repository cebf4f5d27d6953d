/*
 * Resolves types from name strings, formats types as "FullName,AssemblyName", and maps CLR types
 * to AllevikOpenApiTypeCode values. Name lookup tries Type.GetType first. It then falls back to a
 * lazily built array of the types exported by dependency-context compile libraries whose names
 * start with a known prefix. IsAssignableFrom extends ordinary assignability to open generic
 * definitions, and GetAllevikOpenApiTypeCode builds its nullable, delegate and collection checks
 * on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Loader;

namespace Allevik.Framework.Core.StandardLib.Reflection
{
    /// <summary>
    /// 反射帮助类
    /// </summary>
    public static class TypeHelper
    {
        /// <summary>
        /// Compared case-insensitively against library names.
        /// </summary>
        static readonly string[] _DefaultAssemblyNamePrefix = { "SCM.", "Allevik." };

        /// <summary>
        /// Built once on first use; an assembly whose exported types cannot be read adds no types
        /// instead of failing the whole array.
        /// </summary>
        static readonly Lazy<Type[]> _QutanumApplicationExportedTypes = new Lazy<Type[]>(() =>
        {
            return GetAppContextAssemblys()
                .SelectMany(assembly =>
                {
                    try
                    {
                        return assembly.GetExportedTypes();
                    }
                    catch
                    {
                        return new Type[0];
                    }
                })
                .ToArray();
        });

        /// <summary>
        /// Yields lazily, loading each matching library by simple name as enumeration reaches it;
        /// the default prefixes are always included ahead of any extra ones.
        /// </summary>
        static IEnumerable<System.Reflection.Assembly> GetAppContextAssemblys(params string[] assemblyNamePrefixs)
        {
            assemblyNamePrefixs = _DefaultAssemblyNamePrefix.Concat(assemblyNamePrefixs).ToArray();
            foreach (var lib in Microsoft.Extensions.DependencyModel.DependencyContext.Default.CompileLibraries.Where(lib => assemblyNamePrefixs.Any(prefix => lib.Name.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase))))
            {
                yield return AssemblyLoadContext.Default.LoadFromAssemblyName(new System.Reflection.AssemblyName(lib.Name));
            }
        }

        /// <summary>
        /// 根据类型名获取System.Type
        /// </summary>
        /// <param name="typeString"></param>
        /// <returns></returns>
        public static Type GetType(string typeString)
        {
            // An empty string throws ArgumentNullException as well as null.
            if (string.IsNullOrEmpty(typeString))
            {
                throw new ArgumentNullException("typeString");
            }
            // Case-insensitive lookup that returns null rather than throwing when the type is not
            // found.
            var type = Type.GetType(typeString, false, true);
            if (type == null)
            {
                // The fallback compares only the text before the first comma, exactly and
                // case-sensitively, e.g. "SCM.A.B, SCM.A" searches for "SCM.A.B"; the first
                // exported type with that name wins.
                typeString = typeString.Split(',')[0].Trim();
                type = _QutanumApplicationExportedTypes.Value.FirstOrDefault(item => item.FullName == typeString);
            }
            return type;
        }

        /// <summary>
        /// 类型转换为 typeof(type);
        /// </summary>
        /// <param name="typeString"></param>
        /// <returns></returns>
        public static string GetTypeString(string typeString)
        {
            // Returns the normalised "FullName,AssemblyName" when the type resolves, and otherwise
            // the input unchanged.
            var type = GetType(typeString);
            if (type != null)
            {
                typeString = GetTypeString(type);
            }
            return typeString;
        }

        /// <summary>
        /// 类型转换为 typeof(type);
        /// </summary>
        public static string GetTypeString<T>()
        {
            return GetTypeString(typeof(T));
        }

        /// <summary>
        /// 类型转换为 typeof(type);
        /// </summary>
        public static string GetTypeString(Type type)
        {
            if (type != null)
            {
                // Uses the assembly's simple name only, with no version, culture or key and no
                // space after the comma.
                return type.FullName + "," + type.Assembly.GetName().Name;
            }
            return string.Empty;
        }

        /// <summary>
        /// A null filter returns the whole cached array; otherwise the filter is applied lazily on
        /// each enumeration.
        /// </summary>
        public static IEnumerable<Type> GetQutanumApplicationExportedTypes(Func<Type, bool> filert)
        {
            if (filert != null)
            {
                return _QutanumApplicationExportedTypes.Value.Where(filert);
            }
            return _QutanumApplicationExportedTypes.Value;
        }

        /// <summary>
        /// 检测type是否可以赋给baseType类型变量
        /// </summary>
        public static bool IsAssignableFrom(Type type, Type baseType)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (baseType == null)
            {
                throw new ArgumentNullException("baseType");
            }
            // Abstract classes and interfaces are always rejected here, even when baseType is one
            // of their own bases.
            if (type.IsAbstract)
            {
                return false;
            }
            /// baseType是type的接口或父类
            if (baseType.IsAssignableFrom(type))
            {
                return true;
            }
            // Matches an open generic interface, e.g. List<int> against IEnumerable<> succeeds
            // because List<int> implements IEnumerable<int>.
            if (type.GetInterfaces().Any(test => baseType == (test.IsGenericType ? test.GetGenericTypeDefinition() : test)))
            {
                return true;
            }
            // Walks the class chain comparing generic definitions, e.g. int? (Nullable<int>)
            // against Nullable<> matches on the first step.
            while (type != null && type != typeof(object))
            {
                if (baseType == (type.IsGenericType ? type.GetGenericTypeDefinition() : type))
                {
                    return true;
                }
                type = type.BaseType;
            }
            return false;
        }

        public static Allevik.FrameWorkCore.Reflection.AllevikOpenApiTypeCode GetAllevikOpenApiTypeCode(Type type)
        {
            // Unwraps nullables first, so int? maps to INTEGER, like int; a null type throws
            // ArgumentNullException here.
            if (IsAssignableFrom(type, typeof(Nullable<>)))
            {
                type = Nullable.GetUnderlyingType(type);
            }

            // Tested before the TypeCode switch because an enum's TypeCode is that of its
            // underlying integer type.
            if (type.IsEnum)
            {
                return Allevik.FrameWorkCore.Reflection.AllevikOpenApiTypeCode.ENUM;
            }

            var typeCode = Type.GetTypeCode(type);
            // Stays UNKNOW for TypeCode.Empty and DBNull, for object itself and for delegate
            // types.
            var dataTypeCode = Allevik.FrameWorkCore.Reflection.AllevikOpenApiTypeCode.UNKNOW;

            switch (typeCode)
            {
                case TypeCode.Boolean:
                    dataTypeCode = Allevik.FrameWorkCore.Reflection.AllevikOpenApiTypeCode.BOOLEAN;
                    break;
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.SByte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                    dataTypeCode = Allevik.FrameWorkCore.Reflection.AllevikOpenApiTypeCode.INTEGER;
                    break;
                case TypeCode.Decimal:
                case TypeCode.Double:
                case TypeCode.Single:
                    dataTypeCode = Allevik.FrameWorkCore.Reflection.AllevikOpenApiTypeCode.NUMBER;
                    break;
                case TypeCode.DateTime:
                    dataTypeCode = Allevik.FrameWorkCore.Reflection.AllevikOpenApiTypeCode.DATETIME;
                    break;
                case TypeCode.Char:
                case TypeCode.String:
                    dataTypeCode = Allevik.FrameWorkCore.Reflection.AllevikOpenApiTypeCode.STRING;
                    break;
                case TypeCode.Object:
                    if (type != typeof(object))
                    {
                        if (!IsAssignableFrom(type, typeof(Delegate)))
                        {
                            // Dictionaries are checked before IEnumerable<> because they also
                            // implement IEnumerable<KeyValuePair<,>>, e.g. Dictionary<string,int>
                            // gives KEYVALUE and int[] gives ARRAY.
                            if (IsOpenApiCollectionOf(type, typeof(System.Collections.Generic.IDictionary<,>)))
                            {
                                dataTypeCode = Allevik.FrameWorkCore.Reflection.AllevikOpenApiTypeCode.KEYVALUE;
                            }
                            else if (IsOpenApiCollectionOf(type, typeof(System.Collections.Generic.IEnumerable<>)))
                            {
                                dataTypeCode = Allevik.FrameWorkCore.Reflection.AllevikOpenApiTypeCode.ARRAY;
                            }
                            else
                            {
                                dataTypeCode = Allevik.FrameWorkCore.Reflection.AllevikOpenApiTypeCode.OBJECT;
                            }
                        }
                    }
                    break;
            }
            return dataTypeCode;
        }

        /// <summary>
        /// Like IsAssignableFrom, but also accepts abstract types such as interfaces whose own or
        /// inherited generic interface definition is genericDefinition.
        /// </summary>
        private static bool IsOpenApiCollectionOf(Type type, Type genericDefinition)
        {
            if (IsAssignableFrom(type, genericDefinition))
            {
                return true;
            }
            // The type itself is included because GetInterfaces on an interface does not list that
            // interface, e.g. IEnumerable<int> against IEnumerable<> matches only through itself.
            return type.IsAbstract && new[] { type }.Concat(type.GetInterfaces())
                .Any(test => test.IsGenericType && test.GetGenericTypeDefinition() == genericDefinition);
        }
    }
}
