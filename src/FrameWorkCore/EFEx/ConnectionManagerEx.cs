/*
 * Builds a DbConnection for the logged-in user from session and user data, throwing when nobody is
 * logged in. The WMS path first uses a warehouse stored in session. Failing that, it uses a
 * warehouse list, taken from session or else from the login user, which it then caches in session.
 * From that list it picks the default-flagged entry or the first one. When a picked entry lacks
 * server, database, login or password, or when nothing is found, it falls back to the connection
 * configured for dbContextName. The pool path instead matches the current system id against the
 * user's app list.
 */
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.UserSession;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using Allevik.FrameWorkCore.WebUI;
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.Framework.Core.StandardLib.InternalIOC;

namespace Allevik.FrameWorkCore.EFEx
{
    public  class ConnectionManagerEx
    {
        public static DbConnection GetWmsDbConnection(string dbContextName)
        {
            // The login check runs before any session or user lookup, so an anonymous caller gets
            // an exception rather than a fallback connection.
            if (UserContext.IsLogin() == false)
            {
                throw new Exception(C.R("用户未登录，无法获取到数据库信息"));
            }
            var loginUser = UserContext.GetLoginUser();
            var qtSession = SessionEx.NewInstanceEachCall;
            var currentWareHouse = SessionEx.NewInstanceEachCall.GetSession<DTO_WMS_WAREHOUSE_INFO>("WmsWareHouses"); 
            // A warehouse already selected in session wins outright. Its fields are used without
            // the empty-field check that list entries get below.
            if (currentWareHouse != null)
            {
                return (DbConnection)ConnectionManager.CreateConection(
               currentWareHouse.WH_SERVER,
               currentWareHouse.WH_DATABASE,
               currentWareHouse.WH_DB_LOGIN_ID,
               currentWareHouse.WH_DB_LOGIN_PWD,
               currentWareHouse.WH_DATABASE_TYPE, currentWareHouse.WH_DB_PORT
               ,currentWareHouse.WH_DB_CHARACTERSET,
               currentWareHouse.WH_SCHEMA); 
            }
            var wareHouses =  SessionEx.NewInstanceEachCall.GetSession<List<DTO_WMS_WAREHOUSE_INFO>>("ListWmsWareHouses");
            if (wareHouses == null)
            {
                // The user's list is cached in session under ListWmsWareHouses, so later calls
                // take the else branch instead.
                if (loginUser.GetListWmsWareHouses() != null && loginUser.GetListWmsWareHouses().Count > 0)
                {
                    qtSession.SetSession("ListWmsWareHouses", loginUser.GetListWmsWareHouses());
                    // The match is an exact, case-sensitive "Y". Example: [A:N, B:Y] picks B, and
                    // [A:N, B:N] falls back to A.
                    var wmsDb = loginUser.GetListWmsWareHouses().Find(w => w.IS_DEFAULT == "Y");
                    if (wmsDb == null && loginUser.GetListWmsWareHouses().Count > 0)
                    {
                        wmsDb = loginUser.GetListWmsWareHouses()[0];
                    }
                    if (wmsDb != null)
                    {
                        // Missing connection details mean the warehouse cannot be reached
                        // directly, so the configured connection for dbContextName is used
                        // instead.
                        if (string.IsNullOrEmpty(wmsDb.WH_SERVER) ||
                            string.IsNullOrEmpty(wmsDb.WH_DATABASE) ||
                            string.IsNullOrEmpty(wmsDb.WH_DB_LOGIN_ID) ||
                            string.IsNullOrEmpty(wmsDb.WH_DB_LOGIN_PWD))
                        {
                            return (DbConnection)ConnectionManager.CreateConection(dbContextName);
                        }
                        return (DbConnection)ConnectionManager.CreateConection(wmsDb.WH_SERVER,
                                    wmsDb.WH_DATABASE, wmsDb.WH_DB_LOGIN_ID,
                                  wmsDb.WH_DB_LOGIN_PWD, wmsDb.WH_DATABASE_TYPE, wmsDb.WH_DB_PORT,wmsDb.WH_DB_CHARACTERSET,wmsDb.WH_SCHEMA);
                    }
                   
                }
            }
            else
            {
                // An empty cached list skips selection and drops to the final fallback.
                if (wareHouses.Count > 0)
                {
                    var wmsDb = wareHouses.Find(w => w.IS_DEFAULT == "Y");
                    if (wmsDb == null  && wareHouses.Count > 0)
                    {
                        wmsDb = wareHouses[0];
                    }
                    if (wmsDb != null)
                    {
                        if (string.IsNullOrEmpty(wmsDb.WH_SERVER)  ||
                            string.IsNullOrEmpty(wmsDb.WH_DATABASE)    ||
                            string.IsNullOrEmpty(wmsDb.WH_DB_LOGIN_ID) ||
                            string.IsNullOrEmpty(wmsDb.WH_DB_LOGIN_PWD))
                        {
                            return (DbConnection)ConnectionManager.CreateConection(dbContextName);
                        }
                        return (DbConnection)ConnectionManager.CreateConection(wmsDb.WH_SERVER,
                             wmsDb.WH_DATABASE,wmsDb.WH_DB_LOGIN_ID,
                           wmsDb.WH_DB_LOGIN_PWD,wmsDb.WH_DATABASE_TYPE, wmsDb.WH_DB_PORT ,wmsDb.WH_DB_CHARACTERSET,wmsDb.WH_SCHEMA);
                    } 
                }
            } 
            // Reached when there is no session warehouse and no non-empty list in session or on
            // the user.
            return (DbConnection)ConnectionManager.CreateConection(dbContextName);
        }


        public static DbConnection GetPoolDbConnection(string dbContextName)
        {
            if (UserContext.IsLogin() == false)
            {
                throw new Exception(C.R("用户未登录，无法获取到数据库信息"));
            }
            var loginUser = UserContext.GetLoginUser();
            var currentSysId = StandardToolFactory.ToolInstanst.GetCurrentSysId();
            // SysID is compared ignoring case. A null user or app list yields null, which leads to
            // the exception below.
            var sysUser = loginUser?.ListApps?.FirstOrDefault(a=>a.SysID.Equals(currentSysId,StringComparison.OrdinalIgnoreCase));
            if (sysUser == null)
            {
                throw new BusinessException("GetPoolDbConnection: SysId[" + currentSysId + "]"+ C.R("没有匹配到子系统,无法确认正确的数据库连接"));
            }

            // An empty or missing character set defaults to "utf8".
            string charSet = string.IsNullOrEmpty(sysUser.CharacterSet) ?"utf8": sysUser.CharacterSet;

            // Unlike the WMS path, empty connection fields here do not trigger a fallback
            // connection.
            var conn = ConnectionManager.CreateConection(sysUser.DBIP,
                         sysUser.DBName, sysUser.DBUser,
                       sysUser.DBPwd, sysUser.DBType, 
                       sysUser.Port, charSet, sysUser.DbSchema);
            return (DbConnection)conn; 
        } 
    }
}
