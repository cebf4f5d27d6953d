using System.Data.Common;

namespace Allevik.FrameWorkCore.EFEx
{
    /// <summary>
    /// 数据库连接管理
    /// </summary>
    public interface IDbConnectionManager
    {
        /// <summary>
        /// 标识
        /// </summary>
        string Id { get; }

        /// <summary>
        /// 数据库连接
        /// </summary>
        DbConnection DbConnection { get; }
    }
}
