/*
 * Maps stored keys to display names using a converter object resolved from the type given to the
 * attribute, for the conversion kind named by param. The converter is resolved and its dictionary
 * fetched again on every GetKeyNameDictionary or GetName call.
 */
using System;
using System.Collections.Generic;
using Allevik.Framework.Core.StandardLib.WebUI.AttributeTool;

namespace Allevik.FrameWorkCore.WebUI.AttributeTool
{
    /// <summary>
    /// 值转换：t 为 IConvertValue / IConvertWMSValue 的派生接口或实现类，param 为转换类型
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ConvertValueAttribute : Attribute
    {
        private readonly Type _t;

        private readonly string _param;

        public ConvertValueAttribute(Type t, string param)
        {
            _t = t;
            _param = param;
        }

        /// <summary>
        /// 键 -> 显示名；没有转换服务时为空字典
        /// </summary>
        public Dictionary<string, string> GetKeyNameDictionary()
        {
            object o = _t == null ? null : ConvertValueRegister.ResolveConvertValue(_t);
            // IConvertValue is tried first; if the object is not one, or it returns null,
            // IConvertWMSValue is asked with the same param.
            Dictionary<string, string> dic = (o as IConvertValue)?.GetConvertDictionary(_param) ?? (o as IConvertWMSValue)?.GetConvertDictionary(_param);
            return dic ?? new Dictionary<string, string>();
        }

        /// <summary>
        /// 键的显示名；没有时返回键本身
        /// </summary>
        public string GetName(string key)
        {
            // A null key skips the lookup and returns null, and an unknown key comes back
            // unchanged, so "X" with no entry gives "X".
            if (key != null && GetKeyNameDictionary().TryGetValue(key, out string name))
            {
                return name;
            }
            return key;
        }
    }
}
