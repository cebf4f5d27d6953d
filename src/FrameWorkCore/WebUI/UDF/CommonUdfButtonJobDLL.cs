using System.Collections.Generic;
using System.IO;

namespace Allevik.FrameWorkCore.WebUI.UDF
{
    /// <summary>
    /// 基于模板文件的定制按钮事件，项目中定制模板优先于标准模板
    /// </summary>
    public abstract class CommonUdfButtonJobDLL : IUdfButtonJob
    {
        public string Excute(List<string> listObject, string buttonId)
        {
            // A project template, when present, always wins; the standard one is fetched only on
            // null.
            var stream = GetCustomTemplate(buttonId); //扩展 项目中定制模板
            if (stream == null)
            {
                stream = GetStatandTemplate(buttonId); //标准 模板
            }
            // The stream may still be null if neither source has a template, so implementations
            // must handle that.
            return ExcuteDetail(stream, listObject, buttonId);
        }

        /// <summary>
        /// 具体的操作类
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="listObject"></param>
        /// <param name="buttonId"></param>
        /// <returns></returns>
        public abstract string ExcuteDetail(Stream stream, List<string> listObject, string buttonId);

        /// <summary>
        /// 获取项目中模板二进制流
        /// </summary>
        /// <param name="buttonId"></param>
        /// <returns></returns>
        public abstract Stream GetCustomTemplate(string buttonId);

        /// <summary>
        /// 获取标准模板二进制流
        /// </summary>
        /// <param name="buttonId"></param>
        /// <returns></returns>
        public abstract Stream GetStatandTemplate(string buttonId);

    }

}
