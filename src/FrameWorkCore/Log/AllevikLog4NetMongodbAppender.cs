/*
 * Log4net appender subclass whose Save override simply passes each event and connection to the
 * base implementation.
 */
using Newtonsoft.Json;
using System.Data.Common;

namespace Allevik.FrameWorkCore.Log
{
    public class AllevikLog4NetMongodbAppender : AllevikLog4NetAppender
    {
        protected override bool Save(log4net.Core.LoggingEvent logs, DbConnection conn)
        {
            return base.Save(logs, conn);
        }
    }
}
