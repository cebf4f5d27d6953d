using System.Collections.Generic;

namespace Allevik.FrameWorkCore.SqlClientEx.AccountManager
{
    /// <summary>
    /// 定义API账号的基础操作
    /// </summary>
    public interface IAccountOperation
    {
        /// <summary>
        /// 判断是否存在该账号
        /// </summary>
        /// <param name="newAccountName">待创建账号</param>
        /// <returns>true OR false</returns>
        bool IsExsitDbAccount(string newAccountName);

        /// <summary>
        /// 创建账号并设置账户密码
        /// </summary>
        /// <param name="newAccountName">待创建账号</param>
        /// <param name="newAccountPwd">待设置账号密码</param>
        void CreateDbAccount(string newAccountName, string newAccountPwd);

        /// <summary>
        /// 删除账号
        /// </summary>
        /// <param name="accountName">待删除账号</param>
        void DeleteDbAccount(string accountName);

        /// <summary>
        /// 设置权限
        /// </summary>
        /// <param name="accountName">待授权账号</param>
        /// <param name="databaseName">待授权数据库</param>
        /// <param name="isWrite">是否授予写操作权限</param>
        void GivenRole(string accountName, List<string> databaseName, bool isWrite);
    }
}
