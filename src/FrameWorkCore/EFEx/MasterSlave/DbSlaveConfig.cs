using System.Collections.Generic;

namespace Allevik.FrameWorkCore.EFEx.MasterSlave
{
    /// <summary>
    /// One DBSlave entry of the config: a primary and its replicas. ConnectionString is the
    /// primary's, saved when a connection to it is first routed.
    /// </summary>
    public class DbSlaveConfig
    {
        public string DbName { get; set; }
        public string DbType { get; set; }
        public string MasterIP { get; set; }
        public string ConnectionString { get; set; }
        public List<DbSlave> Slaves { get; set; } = new List<DbSlave>();
    }

    public class DbSlave
    {
        public string SlaveIP { get; set; }
        public bool IsUP { get; set; }
    }
}
