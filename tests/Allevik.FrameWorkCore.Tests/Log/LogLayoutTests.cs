using System;
using Allevik.Framework.Core.StandardLib.Log.Layout;
using Allevik.FrameWorkCore.Log;
using log4net.Core;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Log
{
    public class LogLayoutTests
    {
        [Fact]
        public void MyLayout_RendersMessageProperties()
        {
            var layout = new MyLayout { ConversionPattern = "%property{TransactionId}|%property{Content}|%property{NoSuchProperty}" };
            layout.ActivateOptions();
            var entry = new LogEntity { TransactionId = "tx1", Content = "hello" };

            Assert.Equal("tx1|hello|", layout.Format(new LoggingEvent(typeof(LogLayoutTests), null, "log_info", Level.Info, entry, null)));
        }

        [Fact]
        public void LogEntityLayoutPattern_ReplacesLineBreaks()
        {
            var layout = new LogEntityLayoutPattern { ConversionPattern = "[%ReplaceNewLine2BlankConverter]" };
            layout.ActivateOptions();

            Assert.Equal("[a b]", layout.Format(new LoggingEvent(typeof(LogLayoutTests), null, "log_info", Level.Info, "a\r\nb", null)));
        }
    }
}
