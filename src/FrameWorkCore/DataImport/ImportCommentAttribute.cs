using System;

namespace Allevik.FrameWorkCore.DataImport
{
    /// <summary>
    /// 导入模板中该列类型批注后追加的说明
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ImportCommentAttribute : Attribute
    {
        public ImportCommentAttribute(string commont)
        {
            Commont = commont;
        }

        public string Commont { get; set; }
    }
}
