/*
 * Pattern layout that makes ReplaceNewLine2BlankConverter usable in its conversion pattern as
 * %ReplaceNewLine2BlankConverter.
 */
using Allevik.Framework.Core.StandardLib.Log.PatternConvert;

namespace Allevik.Framework.Core.StandardLib.Log.Layout
{
    public class LogEntityLayoutPattern : log4net.Layout.PatternLayout
    {
        public LogEntityLayoutPattern()
        {
            AddConverter("ReplaceNewLine2BlankConverter", typeof(ReplaceNewLine2BlankConverter));
        }
    }
}
