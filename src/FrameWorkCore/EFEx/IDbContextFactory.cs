using System;
using System.Data.Common;
using Microsoft.EntityFrameworkCore;

namespace Allevik.FrameWorkCore.EFEx
{
    /// <summary>
    /// DbContext工厂
    /// </summary>
    public interface IDbContextFactory : IDisposable
    {
        /// <summary>
        /// 数据库连接
        /// </summary>
        DbConnection DbConnection { get; }

        /// <summary>
        /// 获取DbContext
        /// </summary>
        /// <returns></returns>
        DbContext GetDBContext();
    }
}
