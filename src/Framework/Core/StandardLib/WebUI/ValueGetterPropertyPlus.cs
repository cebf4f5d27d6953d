/*
 * Internal holder that pairs a reflected property with the attributes, edit display, cell info,
 * login user, time zone and format context used when getting and showing its value. It also
 * carries flags for HTML encoding, user-defined lines, content protection and value masking.
 */
using Allevik.FrameWorkCore.WebUI;
using Allevik.FrameWorkCore.WebUI.AttributeTool;
using Allevik.FrameWorkCore.WebUI.UDF;
using System;
using System.Reflection;

namespace Allevik.Framework.Core.StandardLib.WebUI
{
    internal class ValueGetterPropertyPlus
    {
        public PropertyInfo PropertyInfo { get; set; }
        /// <summary>
        /// The attribute properties have no initializers and stay null until assigned; this class
        /// only stores them.
        /// </summary>
        public DTOQueryAttribute DTOQueryAttribute { get; set; }
        public ConvertValueAttribute ConvertValueAttribute { get; set; }
        public ConvertLanguageValueAttribute ConvertLanguageValueAttribute { get; set; }
        public UdfDisplayForEdit UdfDisplayForEdit { get; set; }
        public QtGridStandard.CellInfo CellInfo { get; set; }
        public bool IsEnableGridHtmlEncode { get; set; }
        public bool IsUdfLine { get; set; }
        /// <summary>
        /// 是否开启敏感字段查看保护
        /// </summary>
        public bool IsProtectContent { get; set; }
        public Allevik.FrameWorkCore.CommonModels.DTO_LOGIN_USER_INFO LoginUser { get; set; }
        /// <summary>
        /// 数值保密开启状态
        /// </summary>
        public bool IsMaskValue { get; set; }
        /// <summary>
        /// 数时区信息
        /// </summary>
        public TimeZoneInfo ShowTimeZone { get; set; }
        public Allevik.FrameWorkCore.Reflection.ReflectionTool.PropertyFormatContext PropertyFormatContext { get; set; }
    }
}
