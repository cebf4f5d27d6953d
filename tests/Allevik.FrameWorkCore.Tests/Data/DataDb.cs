/*
 * Test helpers for the database registered as "allevik": they run raw SQL, each call on its own
 * short-lived connection, store a fresh login session through the host fixture, and capture
 * log_info output. LogCapture changes a logger that every caller shares, so it must be disposed to
 * give the logger back its level and remove the extra appender.
 */
using System;
using System.Linq;
using log4net.Appender;
using log4net.Core;
using Allevik.Framework.Core.StandardLib.InternalIOC;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.Log;
using MySql.Data.MySqlClient;

namespace Allevik.FrameWorkCore.Tests.Data
{
    /// <summary>
    /// The "allevik" database of appsettings.json, a login session, and captured log entries.
    /// </summary>
    internal static class DataDb
    {
        public static string ConnectionString => StandardToolFactory.ToolInstanst.GetDbInfoByName("allevik").ConnectionString;

        public static MySqlConnectionStringBuilder Settings => new MySqlConnectionStringBuilder(ConnectionString);

        public static void Exec(string sql)
        {
            // User variables are allowed only on this path, so scripts passed to Exec may use
            // @variables.
            using (var conn = new MySqlConnection(ConnectionString + ";Allow User Variables=true"))
            {
                conn.Open();
                using (var cmd = new MySqlCommand(sql, conn))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public static object Scalar(string sql)
        {
            using (var conn = new MySqlConnection(ConnectionString))
            {
                conn.Open();
                // ExecuteScalar returns the first column of the first row, or null when there is
                // no row, before the connection closes.
                return new MySqlCommand(sql, conn).ExecuteScalar();
            }
        }

        /// <summary>
        /// Stores the user as the login session of a new ssid and returns the ssid.
        /// </summary>
        public static string Login(DTO_LOGIN_USER_INFO user)
        {
            // The N format gives 32 hex digits with no hyphens, so each call yields a new ssid;
            // the session lasts ten minutes.
            return HostFixture.StoreLoginSession(Guid.NewGuid().ToString("N"), user, TimeSpan.FromMinutes(10));
        }
    }

    /// <summary>
    /// Collects what LogEx writes to log_info (down to DEBUG) while it lives.
    /// </summary>
    internal sealed class LogCapture : IDisposable
    {
        private readonly log4net.Repository.Hierarchy.Logger logger;
        private readonly Level level;
        private readonly MemoryAppender appender = new MemoryAppender();

        public LogCapture()
        {
            // The cast requires the log_info logger to be a log4net hierarchy Logger, which
            // exposes Level and AddAppender.
            logger = (log4net.Repository.Hierarchy.Logger)AllevikLogManager.GetManager().GetLogger(AllevikLogType.log_info).Logger;
            // Kept so Dispose can restore it.
            level = logger.Level;
            // DEBUG and every higher level now pass through while the capture lives.
            logger.Level = Level.Debug;
            logger.AddAppender(appender);
        }

        /// <summary>
        /// A message that is a LogEntity contributes its Content, and any other event its rendered
        /// text; entries are joined with newlines, which tests split on.
        /// </summary>
        public string Text => string.Join("\n", appender.GetEvents().Select(e => (e.MessageObject as LogEntity)?.Content ?? e.RenderedMessage));

        public void Dispose()
        {
            // The appender is removed before the level is restored.
            logger.RemoveAppender(appender);
            logger.Level = level;
        }
    }
}
