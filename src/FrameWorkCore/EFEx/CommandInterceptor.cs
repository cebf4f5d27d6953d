/*
 * Every non-query, scalar and reader command that EF Core runs passes through this interceptor
 * before execution. For reader and scalar commands it first decides whether the command may be
 * redirected to a replica connection. It then writes the SQL, with parameter values inlined, to
 * the debug log. Each override finally defers to the base method, so the result EF receives is
 * unchanged. Non-query commands skip the redirect step and keep the connection they arrived with.
 */
using Microsoft.EntityFrameworkCore.Diagnostics;
using Allevik.FrameWorkCore.EFEx.MasterSlave;
using Allevik.FrameWorkCore.Log;
using System;
using System.Data;
using System.Data.Common;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Allevik.FrameWorkCore.EFEx
{
    public class CommandInterceptor : DbCommandInterceptor
    {
        /// <summary>
        /// Non-query commands such as inserts, updates and deletes are logged only; they are never
        /// passed to the switch, so writes stay on their original connection.
        /// </summary>
        public override InterceptionResult<int> NonQueryExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<int> result)
        {
            WrileLogger(command);
            return base.NonQueryExecuting(command, eventData, result);
        }

        public override InterceptionResult<object> ScalarExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<object> result)
        {
            SwitchReadToSlave(command, eventData);
            WrileLogger(command);
            return base.ScalarExecuting(command, eventData, result);
        }

        public override InterceptionResult<DbDataReader> ReaderExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> interceptionContext)
        {
            SwitchReadToSlave(command, eventData);
            WrileLogger(command);
            return base.ReaderExecuting(command, eventData, interceptionContext);
        }

        public override ValueTask<InterceptionResult<int>> NonQueryExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<int> result, CancellationToken cancellationToken = default)
        {
            WrileLogger(command);
            return base.NonQueryExecutingAsync(command, eventData, result, cancellationToken);
        }

        public override ValueTask<InterceptionResult<object>> ScalarExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<object> result, CancellationToken cancellationToken = default)
        {
            SwitchReadToSlave(command, eventData);
            WrileLogger(command);
            return base.ScalarExecutingAsync(command, eventData, result, cancellationToken);
        }

        public override ValueTask<InterceptionResult<DbDataReader>> ReaderExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> result, CancellationToken cancellationToken = default)
        {
            SwitchReadToSlave(command, eventData);
            WrileLogger(command);
            return base.ReaderExecutingAsync(command, eventData, result, cancellationToken);
        }

        /// <summary>
        /// Inside a SlaveDbScope a read moves to a replica; the commands of a save (run as readers
        /// too) and other inserts, updates and deletes stay on the master.
        /// </summary>
        private static void SwitchReadToSlave(DbCommand command, CommandEventData eventData)
        {
            // A null eventData makes the first test true, leaving the DML check to decide.
            // Example: a LINQ SELECT passes both tests and goes to the switch, while a raw UPDATE
            // fails IsDMLSql and stays put.
            if (eventData?.CommandSource != CommandSource.SaveChanges && !SqlStringHelp.IsDMLSql(command.CommandText))
            {
                MasterSlaveDBManager.SwitchToSlaveConn(command);
            }
        }

        private void WrileLogger(DbCommand command)
        {
            // Only CRLF pairs become spaces; a lone LF is left in the logged text.
            string sql = command.CommandText.Replace("\r\n", " ");
            foreach (DbParameter para in command.Parameters)
            {
                // replace param with real value
                string sParam = para.ParameterName;
                // Names are normalised to an @ prefix so the pattern lines up with the placeholder
                // in the text; for example, p0 becomes @p0.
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
                        // The \b boundary keeps @p1 from matching inside @p10, because "1" and "0"
                        // are both word characters. Text, date and guid values are wrapped in
                        // single quotes, and a null value becomes ''.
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
            // The database name comes from the command's connection at logging time, so it
            // prefixes the statement for context.
            sb.AppendFormat("USE {0};\r\n", command.Connection.Database);
            sb.Append(sql); sb.Append("\r\n");
            LogEx.LogDebug(sb.ToString());
        }
    }
}
