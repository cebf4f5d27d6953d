/*
 * Picks the account manager for a database type: MySQL, SqlServer and Oracle each get their own
 * IAccountOperation implementation, built from the same server, user and password. Any other type
 * throws a BusinessException.
 */
using Allevik.FrameWorkCore.EFEx;
using Allevik.FrameWorkCore.ExceptionEx;

namespace Allevik.FrameWorkCore.SqlClientEx.AccountManager
{
    /// <summary>
    /// IAccountOperation(IAccountOperation)工厂
    /// </summary>
    public class AccountManagerFactory
    {
        /// <summary>
        /// 根据数据库类型生成相应的IAccountOperation
        /// </summary>
        /// <param name="ip">数据库服务器地址</param>
        /// <param name="user">数据库服务用户</param>
        /// <param name="pwd">用户密码</param>
        /// <param name="dbType">数据库类型</param>
        /// <returns>返回一个结构相应的IAccountOperation(IAccountOperation)</returns>
        public IAccountOperation GetAccountManager(string ip, string user, string pwd, DataBaseType dbType)
        {
            switch (dbType)
            {
                case DataBaseType.MySQL:
                    // The constructors take user, then password, then address, so the arguments
                    // are passed in a different order from this method's ip-first signature.
                    return new MySQLAccountManager(user, pwd, ip);
                case DataBaseType.SqlServer:
                    return new MSSQLAccountManager(user, pwd, ip);
                case DataBaseType.Oracle:
                    return new OracleAccountManager(user, pwd, ip);
                default:
                    throw new BusinessException("无法创建 IAccountOperation");
            }
        }
    }
}
