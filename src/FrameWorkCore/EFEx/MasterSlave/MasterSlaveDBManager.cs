/*
 * Routes database connections between a master server and its configured slave servers, and falls
 * back to the master when slaves are down or lagging. The slave layout is read lazily from XML
 * configuration into a shared list of DbSlaveConfig entries. A one-minute timer rechecks each
 * slave against that list and updates its IsUP flag, and SetBadConn marks a slave down at once
 * after a failed open. The switch methods rewrite a connection's DataSource to a chosen slave or
 * back to its master by string replacement inside the connection string. The timer, HotReload and
 * SetBadConn take _lock before touching the shared state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Timers;
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.Utility;
using Microsoft.EntityFrameworkCore;

namespace Allevik.FrameWorkCore.EFEx.MasterSlave
{
    /// <summary>
    /// 数据库连接管理器 - 主要用来做mysql的无服务降级
    /// </summary>
    public class MasterSlaveDBManager
    {
        /// <summary>
        /// Lazy, so the configuration is only parsed and the timer only started on the first access
        /// to Value; HotReload swaps in a fresh Lazy to force a new parse.
        /// </summary>
        static Lazy<List<DbSlaveConfig>> _slaveConn = new Lazy<List<DbSlaveConfig>>(InitDbSlaveConfig);
        /// <summary>
        /// Shared transaction id, so every log line from this manager can be found under one id.
        /// </summary>
        static string ConstTransactionId = "读写分离";
        static object _lock = new object();

        /// <summary>
        /// Builds the slave list from configuration; on an exception it logs and returns whatever
        /// entries were added before the failure.
        /// </summary>
        static List<DbSlaveConfig> InitDbSlaveConfig()
        {
            var dbslaveconfig = new List<DbSlaveConfig>();
            try
            {
                var _slaveConn = AllevikFrameWorkCoreConfig.GetDbSlaveConfigInXml();

                LogEx.LogInfoByTransactionId($"获取到从库信息：{_slaveConn.ToJson()}", ConstTransactionId);

                foreach (var item in _slaveConn)
                {
                    // Each configuration key must hold at least three comma-separated parts, in
                    // the order database name, database type, master host; fewer parts throw and
                    // end the load.
                    var key = item.Key.Split(',');
                    var obj = new DbSlaveConfig()
                    {
                        DbName = key[0],
                        DbType = key[1],
                        MasterIP = key[2],
                    };
                    foreach (var item1 in item.Value)
                    {
                        // Every slave starts as up, so it is routable before the first timer
                        // check.
                        obj.Slaves.Add(new DbSlave()
                        {
                            IsUP = true,
                            SlaveIP = item1
                        });
                    }
                    dbslaveconfig.Add(obj);
                }

                LogEx.LogInfoByTransactionId($"初始化完成：{dbslaveconfig.ToJson()}", ConstTransactionId);

                // 60000 ms is one minute; Elapsed runs on a pool thread, so the handler takes
                // _lock.
                // A reload replaces the timer instead of adding one.
                sysTimer?.Dispose();
                sysTimer = new System.Timers.Timer(60000);
                sysTimer.Enabled = true;
                sysTimer.Elapsed += sysTimer_Elapsed;
                sysTimer.Start();
            }
            catch (Exception ex)
            {
                LogEx.LogError(ex);
                LogEx.LogInfoByTransactionId($"初始化报错：{ex.Message}详细信息见TransactionId:{LogEx.GetTransactionId()}", ConstTransactionId);
            }
            finally
            {
                LogEx.LogInfoByTransactionId($"初始化读写分离配置完毕", ConstTransactionId);
            }

            return dbslaveconfig;
        }

        /// <summary>
        /// 刷新主从配置 Just For .CFG Using
        /// </summary>
        internal static void HotReload()
        {
            lock (_lock)
            {
                // The old list stays live until something next reads Value, which reruns
                // InitDbSlaveConfig and replaces the timer.
                _slaveConn = new Lazy<List<DbSlaveConfig>>(InitDbSlaveConfig);
            }
        }

        /// <summary>
        /// Rechecks every slave of every configured master and sets IsUP from the result, so slaves
        /// marked down by SetBadConn can come back.
        /// </summary>
        private static void sysTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (_lock)
            {
                if (_slaveConn.Value != null)
                {
                    foreach (var dbslave in _slaveConn.Value)
                    {
                        foreach (var item in dbslave.Slaves)
                        {
                            // ConnectionString is only filled in by GetSlaveIP, so a master's
                            // slaves are not rechecked until at least one connection to that
                            // master has asked for a slave.
                            if (!dbslave.ConnectionString.IsNullOrEmpty())
                            {
                                var isConnctionOk = false;
                                var isDbUpToDate = false;
                                // The probe connection is the master's connection string with the
                                // master host text replaced by the slave host.
                                var conn = ConnectionManager.CreateConection(dbslave.ConnectionString.Replace(dbslave.MasterIP, item.SlaveIP), dbslave.DbType);
                                try
                                {
                                    conn.Open();
                                    isConnctionOk = true;
                                    var command = conn.CreateCommand();
                                    if (dbslave.DbType.ToLower() == "mysql")
                                    {
                                        // For MySQL the slave must report replication status; if
                                        // the query returns no row, or Seconds_Behind_Master is
                                        // null, the slave stays marked down.
                                        command.CommandText = "show slave status";
                                        var reader = command.ExecuteReader();
                                        if (reader.Read())
                                        {
                                            var Seconds_Behind_Master = reader["Seconds_Behind_Master"];
                                            if (Seconds_Behind_Master != null && Seconds_Behind_Master != DBNull.Value)
                                                if (Convert.ToInt32(Seconds_Behind_Master) < 3)
                                                {
                                                    isDbUpToDate = true;
                                                }
                                        }
                                        reader.Close();
                                    }
                                    else
                                    {
                                        // Other database types are judged only on whether the
                                        // connection opened.
                                        isDbUpToDate = true;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogEx.LogError("从库实例恢复检查异常", ex);
                                }
                                finally
                                {
                                    if (conn != null) conn.Close();
                                }

                                // Both checks must pass; any exception leaves both flags, or the
                                // second one, false, which marks the slave down.
                                item.IsUP = isDbUpToDate && isConnctionOk;
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Returns an up slave for the connection's master, or the connection's own DataSource when
        /// the master is not configured or has no slave up.
        /// </summary>
        public static string GetSlaveIP(DbConnection conn)
        {
            var con = _slaveConn.Value.Find(b => b.MasterIP == conn.DataSource);//获取从库实例
            if (con != null)
            {
                // Records the master connection string, which the timer later needs to build probe
                // connections.
                con.ConnectionString = conn.ConnectionString;

                var slaves = con.Slaves.Where(a => a.IsUP);
                if (slaves.Count() > 0)
                {
                    var stemp = slaves.ToArray();
                    // With three up slaves and a current millisecond of 415, 415 % 3 = 1 selects
                    // the second slave.
                    var index = DateTime.Now.Millisecond % stemp.Length;//随机一个从库返回
                    return stemp[index].SlaveIP;
                }
            }

            return conn.DataSource;//获取不到从库直接返回主库
        }

        /// <summary>
        /// Must be run immediately before save, after the connection has been rerouted to the master server.
        /// Checks if connection is configured to go to master, 
        /// otherwise connection has been rerouted to a slave server and needs to be reset to master
        /// </summary>
        /// <param name="dataContext">Entity Framework database context</param>
        internal static void ForceSetMaster<T>(T dataContext) where T : DbContext
        {
            // IsMaster is false only when DataSource is a configured slave, which also guarantees
            // GetMasterIP below can find its master.
            if (!IsMaster(dataContext.Database.GetDbConnection().DataSource))
            {
                if (dataContext.Database.CurrentTransaction != null)
                {
                    // The switch closes and reopens the connection, so an open transaction no
                    // longer covers the later statements; this is reported but not thrown.
                    ExceptionTool.SaveTTTTTTTTopBug(new BusinessException("强制从从库切换回主库时发现事物已开启,后续操作将不在事物中,暂不报错,请检查是否在写入数据前切到了从库上"), "系统运行风险");
                }
                SwitchToMasterConn(dataContext.Database.GetDbConnection());
                LogEx.LogDebug("已强制从从库切换到了主库");
            }
        }

        /// <summary>
        /// Finds the configuration whose slave list contains the connection's DataSource and
        /// returns its master; throws when the DataSource is not a known slave.
        /// </summary>
        public static string GetMasterIP(DbConnection conn)
        {
            var con = _slaveConn.Value.Find(b => b.Slaves.Any(a => a.SlaveIP == conn.DataSource));//获取从库实例
            if (con != null)
            {
                if (!string.IsNullOrEmpty(con.MasterIP))
                    return con.MasterIP;
            }

            throw new BusinessException("can not find master database config");
        }

        public static void SetBadConn(string slave)
        {
            lock (_lock)
            {
                // One slave host may be listed under several masters, so every matching entry is
                // marked down.
                foreach (var item in _slaveConn.Value.Where(b => b.Slaves.Any(a => a.SlaveIP == slave)))
                { //获取从库实例
                    var db = item.Slaves.Find(a => a.SlaveIP == slave);
                    if (db != null)
                    {
                        db.IsUP = false;
                    }
                }
            }
        }

        /// <summary>
        /// 配置文件中的从服务器
        /// </summary>
        public static List<DbSlaveConfig> GetDbSlaveConfig()
        {
            return _slaveConn.Value;
        }

        /// <summary>
        /// 当前DBScope将允许链接从服务器
        /// </summary>
        public static void SetAllowToSlave()
        {
            SlaveDbScope.SetAllowToSlave();
        }

        /// <summary>
        /// 当前DBScope是否允许链接从服务器
        /// </summary>
        public static bool IsAllowToSlave(string master)
        {
            try
            {
                var _slaveConn = MasterSlaveDBManager._slaveConn.Value;
                // Requires the current scope to allow slaves, a configuration entry for this
                // master and at least one slave up; any exception means no slave routing.
                return SlaveDbScope.IsAllowToSlave() && _slaveConn != null && _slaveConn.Count > 0 && _slaveConn.Any(a => a.MasterIP == master) && _slaveConn.Find(a => a.MasterIP == master).Slaves.Any(a => a.IsUP);
            }
            catch (Exception ex)
            {
                LogEx.LogError(ex);
                LogEx.LogError($"IsAllowToSlave Check Error {_slaveConn.ToJson()}");
                return false;
            }
        }

        /// <summary>
        /// 该IP是否配置为主库
        /// </summary>
        public static bool IsMaster(string ip)
        {
            try
            {
                var _slaveConn = MasterSlaveDBManager._slaveConn.Value;
                //完全没配置主从或者主服务器相同
                return !_slaveConn.Any() || _slaveConn.Any(a => a.MasterIP == ip) || _slaveConn.All(a => a.Slaves.All(c => c.SlaveIP != ip));
            }
            catch (Exception ex)
            {
                LogEx.LogError(ex);
                LogEx.LogError($"IsMaster Check Error {_slaveConn.ToJson()}");
                // On failure the host is treated as master, so callers keep writing to it.
                return true;
            }
        }

        public static void SwitchToSlaveConn(DbCommand command, bool isOuterInvoke = false)
        {
            // An explicit caller's insert, update or delete stays on its current connection;
            // internal calls switch regardless of statement type.
            if (isOuterInvoke && SqlStringHelp.IsDMLSql(command.CommandText.ToLower()))
                return;//如果是来自开发显式的连接则不管,唯一限制不让直接用数据库连接来Exec ins upd del
                       //如果是内部则直接换主机

            SwitchToSlaveConn(command.Connection);
            LogEx.LogDebug("切换连接, 执行SQL:" + command.CommandText);
        }

        public static void SwitchToSlaveConn(DbConnection conn)
        {
            if (!IsAllowToSlave(conn.DataSource))
                return;


            var conn_old = conn.ConnectionString;

            var slaveIP = GetSlaveIP(conn);

            LogEx.LogDebug("切换连接, 关闭主库连接" + conn.DataSource + ",切换到从库" + slaveIP);

            conn.Close();
            // Relies on the DataSource text appearing in the connection string, which is then
            // replaced with the slave host.
            conn.ConnectionString = conn.ConnectionString.Replace(conn.DataSource, slaveIP);
            try
            {
                conn.Open();
            }
            catch (Exception ex)
            {
                // A slave that fails to open is marked down until the timer finds it healthy
                // again, and the connection is reopened on the master with its original string.
                SetBadConn(slaveIP);
                conn.ConnectionString = conn_old;
                conn.Open();
                LogEx.LogError(ex);
            }
        }

        internal static void SwitchToMasterConn(DbCommand command)
        {
            SwitchToMasterConn(command.Connection);
        }
        /// <summary>
        /// 切换至主库 无较验
        /// </summary>
        /// <param name="conn"></param>
        internal static void SwitchToMasterConn(DbConnection conn)
        {
            // Closing first is needed because the connection string cannot be changed while open.
            if (conn.State == ConnectionState.Open)
            {
                conn.Close();
            }
            // Throws before anything is reopened if DataSource is not a known slave, leaving the
            // connection closed.
            string masterIP = GetMasterIP(conn);
            conn.ConnectionString = conn.ConnectionString.Replace(conn.DataSource, masterIP);
            conn.Open();
        }

        /// <summary>
        /// Shared health-check timer; InitDbSlaveConfig disposes the previous one before creating a
        /// new one, so each load leaves a single timer running.
        /// </summary>
        static System.Timers.Timer sysTimer = null;
    }
}
