/*
 * Extends log4net's PatternLayout with a "property" conversion keyword that reads public
 * properties from the logged message object. With an option, such as %property{Content}, the
 * converter writes that property's value, found by reflection. Without an option, it writes all of
 * the event's properties as a dictionary.
 */
using System;
using System.Reflection;
using log4net.Layout;
using log4net.Layout.Pattern;
using log4net.Core;
using System.IO;
using log4net.Util;

namespace Allevik.FrameWorkCore.Log
{
    /// <summary>
    /// 自定义日志布局appender
    /// </summary>
    public class MyLayout : PatternLayout
    {
        public MyLayout()
        {
            // Registering the converter in the constructor makes the keyword known before the
            // layout's pattern is parsed.
            this.AddConverter("property", typeof(MyMessagePatternConverter));
        }
    }

    /// <summary>
    /// 自定义消息属性转换器
    /// </summary>
    public class MyMessagePatternConverter : PatternLayoutConverter
    {
        protected override void Convert(TextWriter writer, LoggingEvent loggingEvent)
        {
            if (Option != null)
            {
                WriteObject(writer, loggingEvent.Repository, LookupProperty(Option, loggingEvent));
            }
            else
            {
                WriteDictionary(writer, loggingEvent.Repository, loggingEvent.GetProperties());
            }

        }

        private object LookupProperty(string property, LoggingEvent loggingEvent)
        {
            object propertyValue = string.Empty;
            // GetProperty matches the name case-sensitively. If the message type has no such
            // public property, an empty string is written.
            PropertyInfo propertyInfo = loggingEvent.MessageObject.GetType().GetProperty(property);
            if (propertyInfo != null)
            {
                propertyValue = propertyInfo.GetValue(loggingEvent.MessageObject, null);
            }
            return propertyValue;
        }
    }

}
