/*
 * Reads cache settings from the XML returned by AllevikFrameWorkCoreConfig.GetConfigXElement, all
 * of them under a MemcacheConfig element. Server addresses and pool settings come from its
 * CacheServerList child, while SQL dependency entries and the poll interval come from its
 * DepencyList child. Each method fetches the XML again and walks it with XElement lookups. When
 * the elements or attributes it needs are absent, it falls back to an empty list, to the
 * CacheParameters defaults or to 10000. Malformed numbers or booleans are not defaulted; they
 * surface as exceptions from System.Convert.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Allevik.FrameWorkCore.Cache
{
    public class MemcacheConfig
    {

        /// <summary>
        /// Each CacheServer element adds one "ip:port" string built from its ip and port
        /// attributes; for example ip="cache01" and port="11211" give "cache01:11211". A missing
        /// attribute makes .Value throw NullReferenceException. Without the section, the list comes
        /// back empty.
        /// </summary>
        public static List<string> GetServerList()
        {
            List<string> result = new List<string>();
            XElement configXml = AllevikFrameWorkCoreConfig.GetConfigXElement();
            if (configXml != null && configXml.Element("MemcacheConfig") != null && configXml.Element("MemcacheConfig").Element("CacheServerList") != null
               && configXml.Element("MemcacheConfig").Element("CacheServerList").Elements("CacheServer") != null)
            {
                foreach (XElement server in from el in configXml.Element("MemcacheConfig").Element("CacheServerList").Elements("CacheServer") select el)
                {
                    result.Add(server.Attribute("ip").Value + ":" + server.Attribute("port").Value);
                }
            }
            return result;
        }

        /// <summary>
        /// Starts from the constructor defaults and overwrites only the attributes that are present
        /// on CacheServerList. If only MaxConnections="10" is set, the result in declaration order
        /// is 3, 3, 10, 1, 1, 30, true, false. Attributes on the individual CacheServer elements
        /// are not read.
        /// </summary>
        internal static CacheParameters GetCacheParameters()
        {
            CacheParameters result = new CacheParameters();
            XElement configXml = AllevikFrameWorkCoreConfig.GetConfigXElement();
            if (configXml != null && configXml.Element("MemcacheConfig") != null && configXml.Element("MemcacheConfig").Element("CacheServerList") != null
               && configXml.Element("MemcacheConfig").Element("CacheServerList").Elements("CacheServer") != null)
            {
                XElement serverList = configXml.Element("MemcacheConfig").Element("CacheServerList");
                if (serverList.Attribute("InitConnections") != null)
                {
                    // Convert.ToInt32 throws FormatException for non-numeric text and
                    // OverflowException for values outside the int range, and so do the other
                    // numeric attributes below.
                    result.InitConnections = System.Convert.ToInt32(serverList.Attribute("InitConnections").Value);
                }
                if (serverList.Attribute("MinConnections") != null)
                {
                    result.MinConnections = System.Convert.ToInt32(serverList.Attribute("MinConnections").Value);
                }
                if (serverList.Attribute("MaxConnections") != null)
                {
                    result.MaxConnections = System.Convert.ToInt32(serverList.Attribute("MaxConnections").Value);
                }
                if (serverList.Attribute("SocketConnectTimeout") != null)
                {
                    result.SocketConnectTimeout = System.Convert.ToInt32(serverList.Attribute("SocketConnectTimeout").Value);
                }
                if (serverList.Attribute("SocketTimeout") != null)
                {
                    result.SocketTimeout = System.Convert.ToInt32(serverList.Attribute("SocketTimeout").Value);
                }
                if (serverList.Attribute("MaintenanceSleep") != null)
                {
                    result.MaintenanceSleep = System.Convert.ToInt32(serverList.Attribute("MaintenanceSleep").Value);
                }
                if (serverList.Attribute("Failover") != null)
                {
                    // Convert.ToBoolean accepts "true" or "false" in any letter case; any other
                    // text throws FormatException.
                    result.Failover = System.Convert.ToBoolean(serverList.Attribute("Failover").Value);
                }
                if (serverList.Attribute("Nagle") != null)
                {
                    result.Nagle = System.Convert.ToBoolean(serverList.Attribute("Nagle").Value);
                }
            }
            return result;
        }

        /// <summary>
        /// Requires GetConfigXElement to return an element, because configXml is dereferenced here
        /// without a null check. A config without a DepencyList gives an empty list.
        /// </summary>
        internal static List<SqlDepencyConfig> GetSqlDepencyConfig()
        {
            List<SqlDepencyConfig> result = new List<SqlDepencyConfig>();
            XElement configXml = AllevikFrameWorkCoreConfig.GetConfigXElement();
            if (configXml.Element("MemcacheConfig") != null && configXml.Element("MemcacheConfig").Element("DepencyList") != null
               && configXml.Element("MemcacheConfig").Element("DepencyList").Elements("Depency") != null)
            {
                foreach (XElement depency in from el in configXml.Element("MemcacheConfig").Element("DepencyList").Elements("Depency") select el)
                {
                    // Each Depency must have ConnectionName and Tables children. If either is
                    // missing, Element returns null and the .Value or .Elements call throws.
                    // TableVersions is left null.
                    SqlDepencyConfig config = new SqlDepencyConfig();
                    config.ConnectionName = depency.Element("ConnectionName").Value;
                    config.Tables = new List<string>();
                    foreach (XElement table in from el in depency.Element("Tables").Elements("Table") select el)
                    {
                        config.Tables.Add(table.Value);
                    }
                    result.Add(config);
                }

            }
            return result;
        }


        public static int GetPollTime()
        {
            XElement configXml = AllevikFrameWorkCoreConfig.GetConfigXElement();
            if (configXml.Element("MemcacheConfig") != null && configXml.Element("MemcacheConfig").Element("DepencyList") != null
               && configXml.Element("MemcacheConfig").Element("DepencyList").Attribute("pollTime") != null)
            {
                return System.Convert.ToInt32(configXml.Element("MemcacheConfig").Element("DepencyList").Attribute("pollTime").Value);
            }
            // Used when DepencyList or its pollTime attribute is absent. A pollTime that is
            // present but not numeric throws instead of falling back here.
            return 10000;
        }
    }

    /// <summary>
    /// A plain settings bag filled by MemcacheConfig.GetCacheParameters. Nothing here checks
    /// ranges, so a MinConnections above MaxConnections is kept as given.
    /// </summary>
    public class CacheParameters
    {
        /// <summary>
        /// 初始化连接数
        /// </summary>
        public int InitConnections { get; set; }
        /// <summary>
        /// 最小连接数
        /// </summary>
        public int MinConnections { get; set; }
        /// <summary>
        /// 最大连接数
        /// </summary>
        public int MaxConnections { get; set; }
        /// <summary>
        /// SocketConnect超时（单位秒）
        /// </summary>
        public int SocketConnectTimeout { get; set; }
        /// <summary>
        /// Socket读取超时（单位秒）
        /// </summary>
        public int SocketTimeout { get; set; }
        /// <summary>
        /// 维护池线程的睡眠时间（单位秒）
        /// </summary>
        public int MaintenanceSleep { get; set; }
        /// <summary>
        /// 故障转移
        /// </summary>
        public bool Failover { get; set; }
        /// <summary>
        /// 延迟算法
        /// </summary>
        public bool Nagle { get; set; }
        /// <summary>
        /// These are the values GetCacheParameters returns when the config section is absent. They
        /// are also what each missing attribute falls back to.
        /// </summary>
        public CacheParameters()
        {
            InitConnections = 3;
            MinConnections = 3;
            MaxConnections = 5;
            SocketConnectTimeout = 1;
            SocketTimeout = 1;
            MaintenanceSleep = 30;
            Failover = true;
            Nagle = false;
        }

    }

    /// <summary>
    /// One DepencyList entry: a connection name plus the table names listed under it.
    /// GetSqlDepencyConfig fills only ConnectionName and Tables.
    /// </summary>
    public class SqlDepencyConfig
    {
        public string ConnectionName { get; set; }
        public List<string> Tables { get; set; }

        public List<TableVersion> TableVersions { get; set; }
    }

    public class TableVersion
    {
        public string tableName { get; set; }
        public int changeId { get; set; }
    }
}
