/*
 * Carries a DTO type for workbook building and computes its sorted property list once, on first
 * access. Login state is read again from UserContext on every property access.
 */
using System;
using System.Reflection;

namespace Allevik.Framework.Core.StandardLib.WebUI
{

    public class WorkBookBuildContext
    {

        private PropertyInfo[] sortedPropertyInfo;

        public Type DtoType { get; private set; }

        public WorkBookBuildContext(Type dtoType)
        {
            this.DtoType = dtoType;

        }

        public PropertyInfo[] SortedPropertyInfo
        {
            get
            {
                // Computed on the first read and reused for the life of this context.
                if (sortedPropertyInfo == null)
                {
                    var propInfos = Allevik.FrameWorkCore.Reflection.ReflectionTool.GetPropertyInfosFromCache(DtoType);
                    sortedPropertyInfo = QtGridStandard.JqGridParams.SortProInfo(propInfos);
                }
                return sortedPropertyInfo;
            }
        }

        public bool IsLogin
        {
            get { return Allevik.FrameWorkCore.UserSession.UserContext.IsLogin(); }
        }

        public Allevik.FrameWorkCore.CommonModels.DTO_LOGIN_USER_INFO LoginUser
        {
            get { return Allevik.FrameWorkCore.UserSession.UserContext.GetLoginUser(); }
        }
        // 當前登入使用者的 TTID
        public string TTID
        {
            // Null when no login user is returned, rather than throwing.
            get { return LoginUser?.TTID; }
        }
    }
}
