using log4net.Core;
using System.IO;

namespace Allevik.Framework.Core.StandardLib.Log.PatternConvert
{
    public class ReplaceNewLine2BlankConverter : log4net.Layout.Pattern.PatternLayoutConverter
    {
        protected override void Convert(TextWriter writer, LoggingEvent loggingEvent)
        {
            var str = loggingEvent.RenderedMessage;
            if (!string.IsNullOrEmpty(str))
            {
                // Only CRLF pairs become spaces; a lone LF or CR is kept.
                str = str.Replace("\r\n", " ");
            }

            writer.Write(str);
        }
    }
}
