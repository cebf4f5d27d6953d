/*
 * Property attribute that carries edit and import options: an alias, a control type, a character
 * type, validation switches, a composite-key segment count and auto-complete settings. It stores
 * values only and has no behaviour of its own.
 */
using System;

namespace Allevik.FrameWorkCore.WebUI.AttributeTool
{
    /// <summary>
    /// 编辑/导入时的字段设置
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DTOEditAttribute : Attribute
    {
        public enum ControlType
        {
            None,
            AutoComplate
        }

        public string Alias { get; set; }

        public ControlType CType { get; set; }

        public CharacterType CharacterType { get; set; }

        /// <summary>
        /// Each validation switch is a separate bool, so it is false, and the check is off, unless
        /// the attribute sets it.
        /// </summary>
        public bool ValidateIsEmail { get; set; }

        public bool ValidateIsMobile { get; set; }

        public bool ValidateIsPeriod { get; set; }

        public bool ValidateSpecialCharacter { get; set; }

        /// <summary>
        /// 组合键的段数（0 不检查）
        /// </summary>
        public int CompositiveKey { get; set; }

        public Type AutoComplateAdvancedSearchType { get; set; }

        public string AutoComplateAdvancedSearchAction { get; set; }

        public string AutoComplateSourceUrl { get; set; }

        public string AutoComplateSndID { get; set; }
    }
}
