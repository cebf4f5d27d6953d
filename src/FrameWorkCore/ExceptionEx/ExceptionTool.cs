/*
 * Builds error reports from an exception plus server, user and log context, and either mails them
 * or logs them. Each report line ends in "<br />". SaveTTTTTTTTopBug takes the body from
 * GetExceptionContext and hands it to the mail sender for the configured TopErrorTo recipients.
 * CreateWarning wraps that call with a one-day cache flag per distinct message. Every report
 * builder flattens the exception chain through GetSimpleErrorMsgException. The remaining helpers
 * turn request parameters into log text and produce a ServerEntry snapshot.
 */
using Allevik.Framework.Core.StandardLib.InternalIOC;
using Allevik.Framework.Emails;
using Allevik.FrameWorkCore.EmailEx;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.UserSession;
using Allevik.FrameWorkCore.WebUI;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.Cache.Interface;
using Allevik.Framework;

namespace Allevik.FrameWorkCore.ExceptionEx
{
    public class ExceptionTool
    {
        /// <summary>
        /// 发送系统邮件
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="title"></param>
        public static void SaveTTTTTTTTopBug(Exception ex, string title)
        {
            // Any failure while building the body or starting the send is logged and swallowed.
            // The finally block then logs the original exception whether or not the mail went out.
            try
            {
                var body = GetExceptionContext(ex, title);
                string subject = "[Allevik]传送门已经打开,英雄们~快去消灭终极大Bug";

                var config = AllevikFrameWorkCoreConfig.GetMailConfig();
                // GetRequiredService throws if no IEmailSender is registered on the root provider;
                // the catch below logs that failure.
                AllevikContexts.Context.RootServiceProvider.GetRequiredService<IEmailSender>().SendSystemMailAsync( subject, body.ToString(),  config.TopErrorTo);
            }
            catch (Exception exception)
            {
                LogEx.LogError(exception);
            }
            finally
            {
                LogEx.LogError(ex);
            }
        }

        /// <summary>
        /// Unlike the other builders, this one has no try/catch, so a failure in any lookup (DNS,
        /// user context, config) propagates to the caller. SaveTTTTTTTTopBug catches it.
        /// </summary>
        public static StringBuilder GetExceptionContext(Exception ex, string title)
        {

            var errMsg = GetSimpleErrorMsgByEFException(ex);

            var sb = new StringBuilder();
            sb.AppendLine("0 级 Bug,请立即处理：<br />");
            sb.AppendLine("服务器:" + Environment.MachineName + "<br />");
            sb.AppendLine("访问地址:" + AllevikFrameWorkCoreConfig.GetApiUrl("Login") + "<br />");
            sb.AppendLine("标题:" + title + "<br />");
            sb.AppendLine("IP:" + GetServerIP() + "<br />");
            sb.AppendLine("日志ID:" + LogEx.GetTransactionId() + "<br />");
            sb.AppendLine("时间:" + DateTime.Now.ToString() + "<br />");
            // GetLoginUser is called only after IsLogin reports true. Otherwise the line shows
            // 未登录. The tenant line below follows the same rule.
            sb.AppendLine("操作人:" + (UserContext.IsLogin() ? UserContext.GetLoginUser().UserID : "未登录") + "<br />");
            sb.AppendLine("租户ID:" + (UserContext.IsLogin() ? UserContext.GetLoginUser().TTID + "," + UserContext.GetLoginUser().TTName : "未登录") + "<br />");
            sb.AppendLine("当前目录:" + Environment.CurrentDirectory + "<br />");
            sb.AppendLine("应用程序:" + LogEx.GetAppNamespace() + "<br />");
            sb.AppendLine("异常信息:" + errMsg + "<br />");
            return sb;

        }

        public static string GetServerIP()
        {
            // Joins every address from the local host's DNS entry, each followed by ';'. For
            // example, addresses A and B give "A;B;", and an empty list gives "".
            return Dns.GetHostEntry(Dns.GetHostName()).AddressList.Aggregate("", (current, t) => current + t + ";");
        }

        /// <summary>
        /// 获取服务器信息描述
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public static string GetSimpleErrorMsgByServer(string message)
        {
            var sb = new StringBuilder();

            // If a lookup fails part way, the error is logged and the lines appended so far are
            // still returned.
            try
            {
                sb.AppendLine(message + "<br />");
                sb.AppendLine("服务器:" + Environment.MachineName + "<br />");
                string serverIp = Dns.GetHostEntry(Dns.GetHostName()).AddressList.Aggregate("", (current, t) => current + t + ";");
                sb.AppendLine("IP:" + serverIp + "<br />");
                sb.AppendLine("日志ID:" + LogEx.GetTransactionId() + "<br />");
                sb.AppendLine("时间:" + DateTime.Now.ToString()+ "<br />");
                sb.AppendLine("操作人:" + (UserContext.IsLogin() ? UserContext.GetLoginUser().UserID : "未登录") + "<br />");
                sb.AppendLine("当前目录:" + Environment.CurrentDirectory + "<br />");
                sb.AppendLine("应用程序:" + LogEx.GetAppNamespace() + "<br />");
            }
            catch (Exception exception)
            {
                LogEx.LogError(exception);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 防止频繁记录日志
        /// </summary>
        /// <param name="warningMsg"></param>
        internal static void CreateWarning(string warningMsg)
        {
            try
            {
                // The cache key embeds the warning text itself, so each distinct message gets its
                // own one-day flag.
                ICache cache = CacheManager.GetCache();
                string cacheKey = "Allevik_FrameWorkCore_ExceptionEx_ExceptionTool_CreateWarning_" + warningMsg;
                // While the flag is present, a repeated warning is skipped entirely, including the
                // log line and the mail.
                if (string.IsNullOrEmpty(cache.Get<string>(cacheKey)))
                {
                    // new StackTrace() captures the caller's stack here, because the exception
                    // built below is never thrown and so has no stack trace of its own.
                    LogEx.LogError("Allevik_FrameWorkCore_ExceptionEx_ExceptionTool_CreateWarning:" + warningMsg + (new StackTrace()).ToString());
                    SaveTTTTTTTTopBug(new Exception(warningMsg + ",堆栈信息请查询日志ID"), "Power SCM Cloud 系统警告邮件");
                    // The flag is written only after logging and mailing. If anything before it
                    // throws, the catch logs the error and the next call tries again.
                    cache.Set<string>(cacheKey, "Y", DateTime.Now.AddDays(1));
                }
            }
            catch (Exception ex)
            {
                LogEx.LogError(ex);
            }
        }


        /// <summary>
        /// 获取带服务器信息的错误描述
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="title"></param>
        /// <returns></returns>
        public static string GetSimpleErrorMsgByServerException(Exception ex, string title)
        {
            // Produces the same report as GetExceptionContext, without the access URL and tenant
            // lines. Build errors are logged and swallowed, so the caller gets partial text
            // instead of an exception.
            var sb = new StringBuilder();

            try
            {
                //获取所有的 错误
                var errMsg = GetSimpleErrorMsgByEFException(ex);
                sb.AppendLine("0 级 Bug,请立即处理：<br />");
                sb.AppendLine("标题:" + title + "<br />");
                sb.AppendLine("服务器:" + Environment.MachineName + "<br />");
                string serverIp = Dns.GetHostEntry(Dns.GetHostName()).AddressList.Aggregate("", (current, t) => current + t + ";");
                sb.AppendLine("IP:" + serverIp + "<br />");
                sb.AppendLine("日志ID:" + LogEx.GetTransactionId() + "<br />");
                sb.AppendLine("时间:" + DateTime.Now.ToString()+ "<br />");
                sb.AppendLine("操作人:" + (UserContext.IsLogin() ? UserContext.GetLoginUser().UserID : "未登录") + "<br />");
                sb.AppendLine("当前目录:" + Environment.CurrentDirectory + "<br />");
                sb.AppendLine("应用程序:" + LogEx.GetAppNamespace() + "<br />");
                sb.AppendLine("异常信息:" + errMsg + "<br />");
            }
            catch (Exception exception)
            {
                LogEx.LogError(exception);
            }
            finally
            {
                // Runs on every call, so each call also logs ex itself, not just the formatting
                // error.
                LogEx.LogError(ex);
            }
            return sb.ToString();
        }


        /// <summary>
        /// 获取错误Exception出错描述
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static string GetSimpleErrorMsgByEFException(Exception ex)
        {
            // Only forwards to GetSimpleErrorMsgException; no other handling is added.
            return GetSimpleErrorMsgException(ex);
        }


        /// <summary>
        /// 获取错误Exception出错描述
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static string GetSimpleErrorMsgException(Exception ex)
        {
            // Writes one line per exception, starting from ex and walking down the InnerException
            // chain. Each line is Message followed directly by StackTrace with no separator. An
            // exception that was never thrown contributes only its message. A null ex throws a
            // NullReferenceException.
            var exsb = new StringBuilder();
            exsb.AppendLine(ex.Message + ex.StackTrace);
            for (Exception innex = ex.InnerException; innex != null; innex = innex.InnerException)
            {
                exsb.AppendLine(innex.Message + innex.StackTrace);
            }
            return exsb.ToString();
        }

        /// <summary>
        /// APi服务
        /// </summary>
        /// <param name="actionArguments"></param>
        /// <returns></returns>
        public static string GetParametersFromHttpActionContext(IDictionary<string, object> actionArguments)
        {
            // Null arguments give an empty string. If JSON serialization throws, the fixed error
            // text passed through R() is returned instead.
            try
            {
                if (actionArguments != null)
                {
                    return JsonConvert.SerializeObject(actionArguments);
                }
                return "";
            }
            catch
            {
                return "获取参数错误".R();
            }
        }
        public static string GetParametersFromRequest(IAllevikHttpContext request)
        {
            // Output looks like " id:1, name:x,InputStream:…": query keys come first, then form
            // keys, each as " key:value,", and then the raw body for JSON or XML requests. Any
            // failure, including a null content type, ends in the catch's fixed error text.
            try
            {
                var sb = new StringBuilder();
                //先处理Get请求的
                foreach (string key in request.GetAllQueryKeys())
                {
                    sb.Append(" " + key + ":" + request.GetQueryString(key) + ",");
                }
                //处理表单形式的参数  3. x-www-form-urlencoded 
                foreach(string key in request.GetAllFormKeys())
                {
                    sb.Append(" " + key + ":" + request.GetFormString(key) + ",");
                }
                // Matches when "json" or "xml" occurs after the first character of the lower-cased
                // content type. For example, "application/json" matches at index 12.
                if (request.GetContentType().ToLower().IndexOf("json", StringComparison.Ordinal) > 0
                    || request.GetContentType().ToLower().IndexOf("xml", StringComparison.Ordinal) > 0)
                {
                    Stream stream = request.GetBodyStream();
                    // The body is rewound before reading and again after, so later readers still
                    // start at the beginning. This requires a seekable stream; otherwise the catch
                    // below returns the error text.
                    stream.Position = 0;
                    byte[] buffer = new byte[stream.Length];
                    stream.Read(buffer, 0, buffer.Length);
                    stream.Position = 0;
                    string content = Encoding.UTF8.GetString(buffer);
                    if (!string.IsNullOrEmpty(content))
                    {
                        sb.AppendFormat("InputStream:{0}", content);
                    }
                }

                return sb.ToString();
            }
            catch
            {
                return "获取参数错误".R();
            }
        }

        public static ServerEntry GettServerErrorEntry(string appNamespace, Exception ex)
        {
            string serverIp = Dns.GetHostEntry(Dns.GetHostName()).AddressList.Aggregate("", (current, t) => current + t + ";");
            // Takes the first run of two or three digits followed by three dot-separated groups of
            // one to three digits. On a match, HostName holds that single address; otherwise it
            // keeps the whole ';'-joined list.
            Regex regex = new Regex(@"\d{2,3}([.]\d{1,3}){3}", RegexOptions.Compiled);
            Match m = regex.Match(serverIp);
            if (m.Success)
            {
                serverIp = m.Value;
            }
            var power = new ServerEntry();
            power.CurrentDirectory = Environment.CurrentDirectory;
            power.HostName = serverIp;
            power.MachineName = Environment.MachineName;
            power.AppNamespace = appNamespace;
            power.CreateDate = DateTime.Now;
            // With an exception, State is 1 and Error holds the flattened chain. Without one,
            // State is 0 and Error stays null.
            if (ex != null)
            {
                power.State = 1;
                power.Error = ExceptionTool.GetSimpleErrorMsgByEFException(ex);
            }
            else
            {
                power.State = 0;
            }

            return power;
        }
    }

    /// <summary>
    /// A plain snapshot filled by GettServerErrorEntry, where State 1 pairs with a non-null Error.
    /// </summary>
    public class ServerEntry
    {
        public string MachineName { get; set; }

        public string HostName { get; set; }

        public string AppNamespace { get; set; }

        public string Error { get; set; }

        public string CurrentDirectory { get; set; }

        public int State { get; set; }

        public DateTime CreateDate { get; set; }
    }
}
