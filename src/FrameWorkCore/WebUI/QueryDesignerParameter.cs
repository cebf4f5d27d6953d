/*
 * Plain data holders for the web UI: button descriptions, the settings of a rule set and its rule
 * items, and field validation rules. BaseButtonParameter carries what every button has, and
 * ButtonRole adds the menu and service identifiers used for permission checks. The types contain
 * no logic. Only members tagged DataMember belong to the data contract.
 */
using Allevik;
using Allevik.FrameWorkCore;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.UserSession;
using Allevik.FrameWorkCore.WebUI;
using Allevik.FrameWorkCore.WebUI.AttributeTool;
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.WebUI
{
    /// <summary>
    /// Base type shared by ButtonRole and UdfButton. IsNotCheck, CheckRoleFunction and
    /// IsDefaultHidden carry no DataMember tag, so they are not part of the data contract, while
    /// the four string properties are.
    /// </summary>
    [Serializable, DataContract()]
    public class BaseButtonParameter
    {
        /// <summary>
        /// button名称
        /// </summary>
        [DataMember()]
        public string Name { get; set; }
        /// <summary>
        /// button显示文本
        /// </summary>
        [DataMember()]
        public string Text { get; set; }
        /// <summary>
        /// 点击button触发的function
        /// </summary>
        [DataMember()]
        public string OnClick { get; set; }
        /// <summary>
        /// 快捷键
        /// </summary>
        [DataMember()]
        public string AccessKey { get; set; }
        /// <summary>
        /// 是否不需要校验数据（主要针对flexigrid转变为datagrid，此属性用于检查选中数据列表是否存在，后期删除，并移除此属性。）
        /// </summary>
        public bool IsNotCheck { get; set; }
        /// <summary>
        /// 检验user存在的方法
        /// </summary>
        public CheckRole CheckRoleFunction { get; set; }
        /// <summary>
        /// 是否未配置时隐藏（包含数据库配置、cshtml的htmlhelper）
        /// </summary>
        public bool IsDefaultHidden { get; set; }
    }


    /// <summary>
    /// All identifiers here are strings, including IsUdfButton. Callers must therefore agree on its
    /// text values rather than rely on a bool.
    /// </summary>
    [Serializable, DataContract()]
    public class ButtonRole : BaseButtonParameter
    {
        /// <summary>
        /// cs中储存菜单权限的属性
        /// </summary>
        [DataMember()]
        public string ViewName { get; set; }
        /// <summary>
        /// cs中储存菜单权限的属性
        /// </summary>
        [DataMember()]
        public string ControllerName { get; set; }
        /// <summary>
        /// cs中储存菜单权限的属性
        /// </summary>
        [DataMember()]
        public string SysID { get; set; }
        /// <summary>
        /// cs中储存菜单权限的属性
        /// </summary>
        [DataMember()]
        public string MenuID { get; set; }
        /// <summary>
        /// 是否是udf按钮，如果是自定义按钮可能没有前置权限（只有cshtml页面）
        /// </summary>
        [DataMember()]
        public string IsUdfButton { get; set; }
        /// <summary>
        /// wcf中储存对应按钮权限的属性
        /// </summary>
        [DataMember()]
        public string ServiceName { get; set; }
        /// <summary>
        /// wcf中储存对应按钮权限的属性
        /// </summary>
        [DataMember()]
        public string ApiName { get; set; }
        /// <summary>
        /// wcf中储存对应按钮权限的属性
        /// </summary>
        [DataMember()]
        public string ActionName { get; set; }

    }


    /// <summary>
    /// 各参数获取方式
    /// </summary>
    public class RuleSetParams
    {
        public Type T { get; set; }

        public Type[] MultiTypes { get; set; }

        public DataTable T_Table { get; set; }

        public string ID { get; set; }

        /// <summary>
        /// A list of single rule items. Each one is described by RuleSetValue below.
        /// </summary>
        public List<RuleSetValue> DefaultValues { get; set; }

        /// <summary>
        /// Defaults to true, so a new instance keeps this on until a caller sets it to false.
        /// </summary>
        public bool UseConverValue { get; set; } = true;
    }

    /// <summary>
    /// 规则中的单个字段获取方式
    /// </summary>
    public class RuleSetValue
    {
        public int SortId { get; set; }

        /// <summary>
        /// Logic, Group, FiledValue, Op and Val are free strings. Nothing in this type checks their
        /// contents.
        /// </summary>
        public string Logic { get; set; }

        public string Group { get; set; }

        public string FiledValue { get; set; }

        public string Op { get; set; }

        public string Val { get; set; }
    }
    /// <summary>
    /// 校验规则
    /// </summary>
    public class ValidateRule
    {
        /// <summary>
        /// Required and MaxLength are public fields, not properties. MaxLength is zero until set.
        /// </summary>
        public bool Required;
        public int MaxLength;
        /// <summary>
        /// Marked obsolete with a message, so any use raises a compiler warning that points to
        /// CharacterType. The same holds for IsEmail, IsPeriod and DisableSpecialCharacter.
        /// </summary>
        [Obsolete("this is Obsolete,Please Use CharacterType")]
        public bool IsMobile;
        [Obsolete("this is Obsolete,Please Use CharacterType")]
        public bool IsEmail;
        [Obsolete("this is Obsolete,Please Use CharacterType")]
        public bool IsPeriod { get; set; }

        /// <summary>
        /// js文件中已经预先定义好的正则，会根据此字条自动替换为对应的js正则表达式
        /// </summary>
        public string Pattern { get; set; }
        /// <summary>
        /// 原本的正则错误之后会返回此信息，
        /// </summary>
        public string ValidationMessage { get; set; }
        [Obsolete("this is Obsolete,Please Use CharacterType")]
        public bool DisableSpecialCharacter;
        /// <summary>
        /// 规定输入的选项只能是某个枚举项中的某一种
        /// </summary>
        public CharacterType CharacterType { get; set; }
    }
}
