using System.Collections.Generic;
using Allevik.FrameWorkCore.EFEx;
using System.Data.Common;

namespace Allevik.FrameWorkCore.SqlClientEx.AccountManager
{
    /// <summary>
    /// MSSQLServer数据库账户管理
    /// </summary>
    public class MSSQLAccountManager : DbAccountManager, IAccountOperation
    {
        /// <summary>
        /// All members below are placeholders: the existence checks always report true and the
        /// other operations do nothing.
        /// </summary>
        public MSSQLAccountManager(string sysUser, string sysUserPwd, string ip) : base(sysUser, sysUserPwd, ip)
        {

        }

        /// <summary>
        /// 此账户是否存在
        /// </summary>
        /// <param name="newAccountName">账户名</param>
        /// <returns></returns>
        public bool IsExsitDbAccount(string newAccountName)
        {

            // Always true, regardless of name or server.
            return true;
        }

        /// <summary>
        /// 此账户是否存在
        /// </summary>
        /// <param name="newAccountName">账户名</param>
        /// <param name="conn">数据库连接</param>
        /// <returns></returns>
        private bool IsExsitDbAccount(string newAccountName, DbConnection conn)
        {

            return true;
        }


        /// <summary>
        /// 创建数据库账户
        /// </summary>
        /// <param name="newAccountName">账户名</param>
        /// <param name="newAccountPwd">密码</param>
        public void CreateDbAccount(string newAccountName, string newAccountPwd)
        {

        }

        /// <summary>
        /// 删除数据库账户
        /// </summary>
        /// <param name="accountName">账户名</param>
        public void DeleteDbAccount(string accountName)
        {

        }

        /// <summary>
        /// 授权账号对数据库的操作
        /// </summary>
        /// <param name="accountName">账号名</param>
        /// <param name="databaseName">账户访问的数据库名</param>
        /// <param name="isWrite">是否有写权限</param>
        public void GivenRole(string accountName, List<string> databaseName, bool isWrite)
        {

        }
    }
}
