/*
 * Class and property attributes that link DTOs to their table models and control how properties
 * take part in import. They store constructor arguments in settable properties. AttrTool and Base
 * read OraModel, ViewOraModel and UdfModel, and each treats a missing attribute, or a null model
 * type, as absent.
 */
using System;

namespace Allevik.FrameWorkCore.WebUI.AttributeTool
{
    /// <summary>
    /// 不参与导入的属性
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NotImportAttribute : Attribute
    {
    }

    /// <summary>
    /// 导入模板中该列的批注
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ImportCommentAttribute : Attribute
    {
        /// <summary>
        /// The text is kept exactly as given, and the property can be reassigned after
        /// construction.
        /// </summary>
        public ImportCommentAttribute(string commont)
        {
            Commont = commont;
        }

        public string Commont { get; set; }
    }

    /// <summary>
    /// DTO 对应的数据表模型
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class OraModelAttribute : Attribute
    {
        public OraModelAttribute(Type oraModel)
        {
            // Null is accepted; AttrTool and Base both treat a null OraModel as if the attribute
            // were absent.
            OraModel = oraModel;
        }

        public Type OraModel { get; set; }
    }

    /// <summary>
    /// 视图 DTO 对应的单表模型（计数时直接查该表）
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ViewOraModelAttribute : Attribute
    {
        /// <summary>
        /// AttrTool consults this model only when attr is null or ViewOraModelAttribute, and only
        /// after OraModel gave no model.
        /// </summary>
        public ViewOraModelAttribute(Type oraModel)
        {
            OraModel = oraModel;
        }

        public Type OraModel { get; set; }
    }

    /// <summary>
    /// UDF 模型类型名（短程序集限定名），优先于 OraModelAttribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class UdfModelAttribute : Attribute
    {
        /// <summary>
        /// The string should take the form GetShortAssemblyQualifiedName produces, "Namespace.Type,
        /// Assembly", because GetOraModelAssemblyByShort returns it unchanged as the UDF cache type
        /// name.
        /// </summary>
        public UdfModelAttribute(string oraModelTypeString)
        {
            OraModelTypeString = oraModelTypeString;
        }

        public string OraModelTypeString { get; set; }
    }

    /// <summary>
    /// ICascadeData 的一项；src 中没有读取它的成员
    /// </summary>
    public class CascadeMultiSelectParams
    {
    }

    /// <summary>
    /// IValidateValue 的结果；src 中没有读取它的成员
    /// </summary>
    public class ValidateResult
    {
    }
}
