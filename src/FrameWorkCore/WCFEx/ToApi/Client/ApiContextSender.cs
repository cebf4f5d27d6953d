/*
 * Builds the outgoing headers for an ApiRequest from the caller's current identity.
 * BeforeSendRequest uses the current work context when both its identity and its app user are
 * authenticated, and falls back to the user session when only that is logged in. Otherwise it
 * sends a null login user with an empty session id. The transaction id is always sent; the
 * language is sent only when one is set.
 */
using Allevik.Framework;
using Allevik.FrameWorkCore.WebUI;
using System.Collections.Generic;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.WCFEx.ToApi.Common.Models;
using Allevik.FrameWorkCore.Log;
using Allevik.Framework.Core.StandardLib;
using Allevik.FrameWorkCore.UserSession;
using Allevik.Framework.Core.StandardLib.InternalIOC;
using Allevik.FrameWorkCore.WCFEx.ToApi.Client.RemotingApi.Api;
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.WCFEx.ToApi.Client.RemotingApi;
using Allevik.FrameWorkCore.WCFEx.ToApi.Client.RemotingApi.Wcf;
using System.ServiceModel;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using Allevik.Framework.WorkContexts.WorkContextProperties;

namespace Allevik.FrameWorkCore.WCFEx.ToApi.Client
{
    class ApiContextSender
    {
        public ApiRequest BeforeSendRequest(ApiRequest request)
        {
            string tranID = LogEx.GetTransactionId();
            string ssid = string.Empty;
            DTO_LOGIN_USER_INFO lu = null;

            IWorkContextCore workContext = AllevikContexts.Context.CurrentWorkContext;
            if (workContext != null && workContext.Identity.IsAuthenticated && workContext.IsAppUserAuthenticated())
            {
                lu = workContext.GetLoginUser();
                // A work context whose identity lacks a session id takes it from the user session
                // and keeps it, so later calls on the same context skip this lookup.
                if (string.IsNullOrWhiteSpace(workContext.Identity.Ssid))
                {
                    var _Ssid = UserContext.GetUserSessionID();
                    (workContext.Identity as WorkContextIdentityInfo).Ssid = _Ssid;
                }
                ssid = workContext.Identity.Ssid;

            }
            else if (UserContext.IsLogin())
            {
                lu = UserContext.GetLoginUser();
                ssid = UserContext.GetUserSessionID();
            }
            // Dictionary.Add throws when a key already exists. A request that already carries LU,
            // ssid, TransactionId or Language, or that passes through here twice, therefore fails
            // with an ArgumentException.
            request.Headers = request.Headers ?? new Dictionary<string, object>();
            request.Headers.Add("LU", WCFEx.FindService.GetSendUserInfo(lu));
            request.Headers.Add("ssid", ssid);
            request.Headers.Add("TransactionId", tranID);
            string languageHead = UserContext.GetUserLanguages();
            if (!string.IsNullOrWhiteSpace(languageHead))
            {
                request.Headers.Add("Language", (object)languageHead);
            }
            return request;
        }
    }
}
