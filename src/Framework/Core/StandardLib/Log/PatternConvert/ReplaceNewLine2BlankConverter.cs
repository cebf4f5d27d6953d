/*
 * log4net pattern converter that writes the event's rendered message on a single line; a null or
 * empty message is written unchanged.
 */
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
                // Each line break (CRLF, LF or CR) becomes one space.
                str = str.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
            }

            writer.Write(str);
        }
    }
}
