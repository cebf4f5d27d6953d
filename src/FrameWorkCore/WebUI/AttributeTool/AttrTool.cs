/*
 * Works out a string property's maximum length from its data-annotation attributes. When the
 * property has none, it falls back to the property of the same name on the table model named by
 * the DTO class's OraModel or ViewOraModel attribute. A result of 0 means no length could be
 * found.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Allevik.FrameWorkCore.Reflection;

namespace Allevik.FrameWorkCore.WebUI.AttributeTool
{
    public static class AttrTool
    {
        /// <summary>
        /// 字符串最大长度：属性自身的 StringLength/MaxLength，否则取 model 上 attr（null 时为
        /// OraModel 或 ViewOraModel）所指表模型中同名属性的；都没有时为 0
        /// </summary>
        public static int GetStringLengthFromAttribute(Type attr, PropertyInfo propertyInfo, Type model)
        {
            // The property's own attributes take precedence, and a null model or property ends the
            // search at this result.
            int length = GetLength(propertyInfo);
            if (length > 0 || model == null || propertyInfo == null)
            {
                return length;
            }
            Type oraModel = null;
            // attr chooses which class attribute to consult: null tries OraModel first and then
            // ViewOraModel, and any other type finds no model, so the result is 0.
            if (attr == null || attr == typeof(OraModelAttribute))
            {
                oraModel = ReflectionTool.GetCustomAttributeEx<OraModelAttribute>(model)?.OraModel;
            }
            if (oraModel == null && (attr == null || attr == typeof(ViewOraModelAttribute)))
            {
                oraModel = ReflectionTool.GetCustomAttributeEx<ViewOraModelAttribute>(model)?.OraModel;
            }
            // If the table model has no property of that name, GetLength receives null and returns
            // 0.
            return oraModel == null ? 0 : GetLength(ReflectionTool.GetPropertyInfoFromCache(oraModel, propertyInfo.Name));
        }

        private static int GetLength(PropertyInfo propertyInfo)
        {
            if (propertyInfo == null)
            {
                return 0;
            }
            int length = ReflectionTool.GetCustomAttributeEx<StringLengthAttribute>(propertyInfo)?.MaximumLength ?? 0;
            // MaxLength is read only when StringLength is absent or its MaximumLength is not
            // positive.
            return length > 0 ? length : ReflectionTool.GetCustomAttributeEx<MaxLengthAttribute>(propertyInfo)?.Length ?? 0;
        }
    }
}
