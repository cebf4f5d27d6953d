/*
 * Maps interfaces that derive from a fixed set of base interfaces to one concrete class each, and
 * creates instances on request. RegisterConvertValues must run first to fill the shared concurrent
 * map. ResolveConvertValue looks the requested type up there and otherwise uses the type itself.
 * It creates an instance through Activator only for a concrete class and returns null in every
 * other case.
 */
using Allevik.Framework.Core.StandardLib.Reflection;
using Allevik.FrameWorkCore.WebUI.AttributeTool;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Allevik.Framework.Core.StandardLib.WebUI.AttributeTool
{
    /// <summary>
    /// 實做 ConvertValue  的類別都加到此處做註冊
    /// </summary>
    public static class ConvertValueRegister
    {
        /// <summary>
        /// These base interfaces are never map keys. Only interfaces that extend one of them are
        /// registered.
        /// </summary>
        readonly static Type[] FilterTypes = 
        {
            typeof ( IConvertValue ),
            typeof ( IConvertContentLanguage ),
            typeof ( IConvertWMSValue ),
            typeof ( IConvertStrongStatus ),
            typeof ( IConvertStatus ),
            typeof ( ICascadeData ),
            typeof ( IValidateValue ),
            typeof ( IMaskValue ),
        };

        readonly static ConcurrentDictionary<Type, Type> _ConvertValueTypes = new ConcurrentDictionary<Type, Type>();

        public static void RegisterConvertValues()
        {
            var types = TypeHelper.GetQutanumApplicationExportedTypes(type =>
                type.IsClass
                && !type.IsAbstract
                && !FilterTypes.Contains(type)
                && FilterTypes.Any(x => x.IsAssignableFrom(type))
            );

            foreach (var type in types)
            {
                // Only the first matching interface from GetInterfaces is used, and that order is
                // not guaranteed. The first class registered for an interface wins, and later
                // implementations are ignored.
                var convertInterface = type.GetInterfaces().FirstOrDefault(type =>
                    !FilterTypes.Contains(type)
                    && FilterTypes.Any(x => x.IsAssignableFrom(type))
                );

                if (convertInterface != null
                    && !FilterTypes.Any(o => o == convertInterface)
                    && !_ConvertValueTypes.ContainsKey(convertInterface)
                )
                {
                    _ConvertValueTypes.TryAdd(convertInterface, type);
                }
            }
        }

        /// <summary>
        /// 取得 Convert Value
        /// </summary>
        /// <returns></returns>
        public static object ResolveConvertValue(Type resolveType)
        {
            object o = null;

            Type implementType;

            // An unregistered concrete class is created directly, while an unregistered interface
            // yields null.
            if (_ConvertValueTypes.TryGetValue(resolveType, out implementType)
            )
            {
                resolveType = implementType;
            }

            if (o == null
                && !resolveType.IsInterface
                && !resolveType.IsAbstract
                && resolveType.IsClass)
            {
                // Activator requires a public parameterless constructor and throws without one.
                o = Activator.CreateInstance(resolveType);
            }

            return o;
        }


        public static T ResolveConvertValue<T>() where T : class
        {
            // Returns null when nothing was created or the instance is not a T.
            return ResolveConvertValue(typeof(T)) as T;
        }

    }

    /// <summary>
    /// 在要指定的 Dto 屬性名稱上 標示 [DisableHtmlEncodeForQtGrid] 
    /// </summary>
    public class DisableHtmlEncodeForQtGrid : Attribute
    {
    }
}
