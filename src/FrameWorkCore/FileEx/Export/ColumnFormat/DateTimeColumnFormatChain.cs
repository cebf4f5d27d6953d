/*
 * Base class for a chain of date-format providers used by export columns. Each link tries its own
 * InnerGetFormat and, when that yields null or empty, asks the link set through SetNext. The first
 * non-empty format wins. A link with no next link returns null.
 */
using Allevik.Framework.Core.StandardLib.InternalIOC;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.UserSession;
using Allevik.FrameWorkCore.WebUI.UDF;

namespace Allevik.FrameWorkCore.FileEx.Export.ColumnFormat
{
    /// <summary>
    /// 不在调用顺序,满足条件直接返回 
    /// </summary>
    public abstract class DateTimeColumnFormatChain:IDateTimeColumnFormat
    {
        private IDateTimeColumnFormat next;
        protected abstract string InnerGetFormat(ExportColumnInfo c);

        /// <summary>
        /// 传入第一个之后会依次调用  本质是一个链接表
        /// </summary>
        /// <param name="next"></param>
        public void SetNext(IDateTimeColumnFormat next)
        {
            this.next = next;
        }

        public string GetFormat(ExportColumnInfo c)
        {
            string formatFormat = InnerGetFormat(c);
            if (!string.IsNullOrEmpty(formatFormat))
            {
                return formatFormat;
            }
            // The null-conditional call ends the chain. With no next link, a miss returns null
            // rather than throwing.
            return next?.GetFormat(c);
        }
    }
}
