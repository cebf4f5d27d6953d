namespace Allevik.FrameWorkCore.SqlClientEx.AccountManager
{
    /// <summary>
    /// 数据库账户管理器 
    /// </summary>
    public abstract class DbAccountManager
    {
        /// <summary>
        /// 数据库ip
        /// </summary>
        protected string _ip;
        /// <summary>
        /// 数据库账户
        /// </summary>
        protected string _sysUser;
        /// <summary>
        /// 数据库账户密码
        /// </summary>
        protected string _sysUserPwd;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="sysUser"></param>
        /// <param name="sysUserPwd"></param>
        /// <param name="ip"></param>
        public DbAccountManager(string sysUser, string sysUserPwd, string ip)
        {
            // Credentials of the administrative account used to run account statements; they are
            // not checked here.
            this._sysUser = sysUser;
            this._sysUserPwd = sysUserPwd;
            this._ip = ip;
        }
    }
}
