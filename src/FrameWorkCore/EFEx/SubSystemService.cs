/*
 * Reports whether the signed-in user has the audit subsystem among their apps, using the identity
 * and login user from the scoped work context. Unauthenticated users and users without an app list
 * get false.
 */
using System;
using System.Linq;
using Allevik.Framework;
using Allevik.FrameWorkCore.CommonModels;
using Microsoft.AspNetCore.Http;
using Allevik.Framework.DependencyManagements;

namespace Allevik.FrameWorkCore.EFEx
{
    public class SubSystemService : IScoped
    {
        private readonly IWorkContext _workContext;
        public SubSystemService(IWorkContext workContext)
        {
            _workContext = workContext;
        }

        public bool IsAuditSubSystemEnabled()
        {
            if (!_workContext.Identity.IsAuthenticated)
            {
                return false;
            }

            var loginUser = _workContext.GetLoginUser();
            if (loginUser?.ListApps == null)
            {
                return false;
            }

            // Lower-casing makes the match ignore case, so "Audit" also counts.
            if (!loginUser.ListApps.Any(x => x.SysID.ToLower() == "audit"))
            {
                return false;
            }

            return true;
        }
    }
}
