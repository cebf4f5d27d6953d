/*
 * Carries the caller's session state into asynchronous work: the constructor takes a snapshot of
 * the login user (only if logged in), language, token, transaction id and session id from
 * UserContext and LogEx on the creating thread, and SetTaskContext replays them on the thread that
 * runs the task. So it must be built before the work is handed off, and SetTaskContext called at
 * the start of that work.
 */
using System;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.UserSession;

namespace Allevik.FrameWorkCore.CommonModels
{
    /// <summary>
    /// 定义异步上下文类
    /// </summary>
    public class TaskContext
    {
        // user
        private DTO_LOGIN_USER_INFO user;
        // transaction_id
        private String transactionId;
        // token
        private String token;
        // lang
        private String lang;
        // sesssion id
        private String ssid;

        /// <summary>
        /// 获取session信息
        /// </summary>
        public TaskContext()
        {
            if (UserContext.IsLogin())
            {
                user = UserContext.GetLoginUser();
            }
            lang = UserContext.GetUserLanguages();
            token = UserContext.GetToken();
            transactionId = LogEx.GetTransactionId();
            ssid = UserContext.GetUserSessionID();
        }

        /// <summary>
        /// 线程中设置session信息
        /// </summary>
        public void SetTaskContext()
        {
            if (null != user)
            {
                UserContext.SetLogicalLoginUser(user, "");
            }
            if (!string.IsNullOrEmpty(lang))
            {
                UserContext.SetUserLanguages(lang);
            }
            if (!string.IsNullOrEmpty(token))
            {
                UserContext.SetToken(token);
            }
            // The transaction id is restored even when empty, while the other values are skipped
            // when null or empty.
            LogEx.SetTransactionId(transactionId);
            if (!string.IsNullOrEmpty(ssid))
            {
                UserContext.SetTaskSessionID(ssid);
            }
        }
    }
}
