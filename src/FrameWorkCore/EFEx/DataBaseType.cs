namespace Allevik.FrameWorkCore.EFEx
{
    /// <summary>
    /// 数据库类型
    /// </summary>
    public enum DataBaseType
    {
        /// <summary>
        /// 无
        /// </summary>
        None = 0,
        /// <summary>
        /// MySQL
        /// </summary>
        MySQL = 1,
        /// <summary>
        /// SqlServer
        /// </summary>
        SqlServer = 2,        
        /// <summary>
        /// Oracle
        /// </summary>
        Oracle = 3,
        /// <summary>
        /// PostgreSQL
        /// </summary>
        PostgreSQL = 4,
        /// <summary>
        /// 金仓数据库
        /// </summary>
        KingBase = 5
    }
}
