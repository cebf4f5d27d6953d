/*
 * Database sink for log4net. The base class collects events and hands full buffers to SendBuffer,
 * which counts them in queuedEvents, enqueues them as one batch and starts background workers that
 * drain the shared queue. Each worker masks fields, converts every event to a storage model and
 * writes it with a parameterized INSERT built from the model's properties. Flush and OnClose wait
 * until queuedEvents drops to zero; readTextLog reads one transaction's content back.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net.Appender;
using log4net.Core;
using Allevik.Framework.Log.ElasticSearch.Models;
using Allevik.FrameWorkCore.Log.LogBatchs;

namespace Allevik.FrameWorkCore.Log
{
    /// <summary>
    /// 数据库日志 appender：按 BufferSize 成批，最多 MaxThread 个后台线程写入表 TableName；
    /// 排队的条数超过 MaxBufferSize 时丢弃新批次（记入本地文件）。写入前按 FilterPattern 遮盖敏感字段。
    /// 子类重写 InsertDatabase 改写到其他存储。
    /// </summary>
    public class AllevikLog4NetAppender : BufferingAppenderSkeleton
    {
        private readonly ConcurrentQueue<LoggingEvent[]> batches = new ConcurrentQueue<LoggingEvent[]>();
        /// <summary>
        /// Events reserved in the queue or being written; a batch's count is released after its
        /// write attempt, whether it succeeded or not.
        /// </summary>
        private int queuedEvents;
        /// <summary>
        /// Running worker tasks, kept at or below Math.Max(1, MaxThread).
        /// </summary>
        private int workers;

        public AllevikLog4NetAppender()
        {
            // Partial fixing makes log4net capture the event's volatile data when it is buffered,
            // so the data is still correct when a worker thread writes it later.
            Fix = FixFlags.Partial;
        }

        public string ConnectionString { get; set; }

        /// <summary>
        /// mysql（含 MariaDB，默认）、sqlserver、oracle
        /// </summary>
        public string DbType { get; set; }

        public string TableName { get; set; }

        public int MaxBufferSize { get; set; } = 5000;

        public int MaxThread { get; set; } = 10;

        public string Match { get; set; }

        public string FilterPattern { get; set; }

        protected override void SendBuffer(LoggingEvent[] events)
        {
            if (events == null || events.Length == 0)
            {
                return;
            }
            // Reserve first, then check, so concurrent callers cannot both pass the limit.
            // Example: with a limit of 5000 and 4900 queued, a batch of 200 gives 5100, so the
            // reservation is undone and the batch dropped.
            if (Interlocked.Add(ref queuedEvents, events.Length) > MaxBufferSize)
            {
                Interlocked.Add(ref queuedEvents, -events.Length);
                LogEx.LogErrorLocalFile(GetType().Name + ": MaxBufferSize " + MaxBufferSize + " reached, " + events.Length + " entries dropped", null);
                return;
            }
            batches.Enqueue(events);
            StartWorker();
        }

        private void StartWorker()
        {
            int running;
            // A MaxThread of zero or less still allows one worker. If the count is already at the
            // limit, no task starts and the running workers pick the batch up.
            while ((running = Volatile.Read(ref workers)) < Math.Max(1, MaxThread))
            {
                if (Interlocked.CompareExchange(ref workers, running + 1, running) == running)
                {
                    Task.Run(Work);
                    return;
                }
            }
        }

        private void Work()
        {
            try
            {
                // The filter is built once per worker and used only when a pattern is configured.
                var filter = string.IsNullOrEmpty(FilterPattern) ? null : new LogMessageContentFilterService(null);
                while (batches.TryDequeue(out var batch))
                {
                    try
                    {
                        if (filter != null)
                        {
                            Array.ForEach(batch, e => filter.FilterContent(e, FilterPattern));
                        }
                        // A failing batch is logged to the local file and abandoned, and the loop
                        // goes on with the next batch.
                        InsertDatabase(batch);
                    }
                    catch (Exception ex)
                    {
                        LogEx.LogErrorLocalFile(GetType().Name + ".InsertDatabase", ex);
                    }
                    finally
                    {
                        // Released even on failure, so Flush does not wait on events that will
                        // never be written.
                        Interlocked.Add(ref queuedEvents, -batch.Length);
                    }
                }
            }
            finally
            {
                Interlocked.Decrement(ref workers);
            }
            // A batch enqueued while this worker was still counted may have found no free slot;
            // checking again after leaving keeps that batch from sitting unprocessed.
            if (!batches.IsEmpty)
            {
                StartWorker();
            }
        }

        /// <summary>
        /// 送出缓冲区并等待排队的批次写完
        /// </summary>
        public override bool Flush(int millisecondsTimeout)
        {
            // The base flush pushes still-buffered events through SendBuffer into the queue before
            // the wait. The wait polls every 10 ms; on timeout it returns false while the workers
            // keep writing.
            base.Flush(millisecondsTimeout);
            var watch = Stopwatch.StartNew();
            while (Volatile.Read(ref queuedEvents) > 0)
            {
                if (watch.ElapsedMilliseconds > millisecondsTimeout)
                {
                    return false;
                }
                Thread.Sleep(10);
            }
            return true;
        }

        protected override void OnClose()
        {
            base.OnClose();
            Flush(10000);
        }

        protected virtual DbConnection CreateConnection()
        {
            // Matched case-insensitively; null or any other value opens a MySQL connection.
            switch ((DbType ?? "").ToLower())
            {
                case "sqlserver":
                    return new System.Data.SqlClient.SqlConnection(ConnectionString);
                case "oracle":
                    return new Oracle.ManagedDataAccess.Client.OracleConnection(ConnectionString);
                default:
                    return new MySql.Data.MySqlClient.MySqlConnection(ConnectionString);
            }
        }

        private static string ParameterPrefix(DbConnection conn) => conn is Oracle.ManagedDataAccess.Client.OracleConnection ? ":" : "@";

        /// <summary>
        /// 一批日志用一个连接写入
        /// </summary>
        protected virtual void InsertDatabase(LoggingEvent[] events)
        {
            // One connection serves the whole batch; if a Save throws, the rest of the batch is
            // not written.
            using (DbConnection conn = CreateConnection())
            {
                conn.Open();
                foreach (var loggingEvent in events)
                {
                    Save(loggingEvent, conn);
                }
            }
        }

        /// <summary>
        /// 写入一条：日志对象转为存储模型，属性名即列名；纯文本消息按 log_info 写
        /// </summary>
        protected virtual bool Save(LoggingEvent logs, DbConnection conn)
        {
            object row = LogBatchHelper.ConvertToDynamic(logs.MessageObject);
            // Unknown message types come back unchanged, so a string message is stored as a
            // log_info row holding the rendered text, level, logger name and time.
            if (row == null || row == logs.MessageObject)
            {
                row = new log_info
                {
                    LEVEL = logs.Level?.Name,
                    LOGGER = logs.LoggerName,
                    CONTENT = logs.RenderedMessage + (logs.ExceptionObject == null ? "" : Environment.NewLine + logs.ExceptionObject),
                    CREATED_DATE = logs.TimeStamp
                };
            }
            var properties = row.GetType().GetProperties();
            string prefix = ParameterPrefix(conn);
            using (DbCommand cmd = conn.CreateCommand())
            {
                // Column and parameter names come from the model's public properties, so the table
                // must have a column for each. Example: properties A and B give INSERT INTO t
                // (A,B) VALUES (@A,@B), with null values sent as DBNull.
                cmd.CommandText = "INSERT INTO " + TableName + " (" + string.Join(",", properties.Select(p => p.Name)) + ") VALUES (" + string.Join(",", properties.Select(p => prefix + p.Name)) + ")";
                foreach (var property in properties)
                {
                    DbParameter parameter = cmd.CreateParameter();
                    parameter.ParameterName = prefix + property.Name;
                    parameter.Value = property.GetValue(row) ?? DBNull.Value;
                    cmd.Parameters.Add(parameter);
                }
                return cmd.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// 按事务号读回该流程的日志正文（按时间顺序，一条一行）
        /// </summary>
        public virtual string readTextLog(string transactionId)
        {
            using (DbConnection conn = CreateConnection())
            {
                conn.Open();
                string prefix = ParameterPrefix(conn);
                using (DbCommand cmd = conn.CreateCommand())
                {
                    // Rows come back ordered by CREATED_DATE. Null content becomes an empty line,
                    // and no rows give an empty string.
                    cmd.CommandText = "SELECT CONTENT FROM " + TableName + " WHERE TRANSACTION_ID = " + prefix + "id ORDER BY CREATED_DATE";
                    DbParameter parameter = cmd.CreateParameter();
                    parameter.ParameterName = prefix + "id";
                    parameter.Value = transactionId;
                    cmd.Parameters.Add(parameter);
                    var lines = new List<string>();
                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            lines.Add(reader.IsDBNull(0) ? "" : reader.GetString(0));
                        }
                    }
                    return string.Join(Environment.NewLine, lines);
                }
            }
        }
    }
}
