/*
 * Plain settings object that holds a named database's connection string and provider name; it has
 * no behaviour.
 */
namespace Allevik.Framework.Core.StandardLib.CommonModels
{
    /// <summary>
    /// 按名称配置的数据库：连接字符串与提供程序名（如 MySql.Data.MySqlClient、System.Data.SqlClient）
    /// </summary>
    public class DbInfo
    {
        public string Name { get; set; }

        public string ConnectionString { get; set; }

        public string ProviderName { get; set; }
    }
}
