using Microsoft.EntityFrameworkCore.Diagnostics;
using Allevik.FrameWorkCore.Log;
using System;
using System.Data;
using System.Data.Common;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Text.RegularExpressions;

namespace Allevik.FrameWorkCore.EFEx
{
    public class CommandInterceptor : DbCommandInterceptor
    {
        public override InterceptionResult<int> NonQueryExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<int> result)
        {
            WrileLogger(command);
            return base.NonQueryExecuting(command, eventData, result);
        }

        public override InterceptionResult<object> ScalarExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<object> result)
        {
            WrileLogger(command);
            return base.ScalarExecuting(command, eventData, result);
        }

        public override InterceptionResult<DbDataReader> ReaderExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> interceptionContext)
        {
            WrileLogger(command);
            return base.ReaderExecuting(command, eventData, interceptionContext);
        }

        private void WrileLogger(DbCommand command)
        {
            string sql = command.CommandText.Replace("\r\n", " ");
            foreach (DbParameter para in command.Parameters)
            {
                // replace param with real value
                string sParam = para.ParameterName;
                if (!para.ParameterName.StartsWith("@"))
                {
                    sParam = "@" + para.ParameterName;
                }

                switch (para.DbType)
                {
                    case System.Data.DbType.Date:
                    case System.Data.DbType.DateTime:
                    case System.Data.DbType.Guid:
                    case System.Data.DbType.String:
                    case System.Data.DbType.DateTime2:
                        sql = Regex.Replace(sql, string.Format(@"{0}\b", sParam), "'" + para.Value?.ToString() + "'", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                        break;
                    default:
                        // Bool: OK
                        sql = Regex.Replace(sql, string.Format(@"{0}\b", sParam), para.Value?.ToString() ?? "", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                        break;
                }
            }


            StringBuilder sb = new StringBuilder();
            sb.Append("TRACKSQL:\r\n");
            sb.AppendFormat("USE {0};\r\n", command.Connection.Database);
            sb.Append(sql); sb.Append("\r\n");
            LogEx.LogDebug(sb.ToString());
        }
    }
}
