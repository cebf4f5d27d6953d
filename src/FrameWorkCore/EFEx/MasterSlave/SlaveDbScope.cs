/*
 * Marks the current call context as allowed to read from the slave database. Constructing the
 * scope or calling SetAllowToSlave stores true under one key in CallContext's logical data,
 * IsAllowToSlave reads that key back, and Dispose stores false under it.
 */
using Allevik.FrameWorkCore.UserSession;
using System;
using System.Data.Common;

namespace Allevik.FrameWorkCore.EFEx.MasterSlave
{
    /// <summary>
    /// 标记使用从库访问
    /// </summary>
    public class SlaveDbScope : IDisposable
    {
        private static string allowToSlaveKey = "IsAllowToSlave";
        public SlaveDbScope()
        {
            CallContext.LogicalSetData(allowToSlaveKey, true);
        }

        internal static void SetAllowToSlave()
        {
            CallContext.LogicalSetData(allowToSlaveKey, true);
        }

        internal static bool IsAllowToSlave()
        {
            // If the key was never set, this returns false instead of casting null.
            if (CallContext.LogicalGetData(allowToSlaveKey) != null && (bool)CallContext.LogicalGetData(allowToSlaveKey))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 如果忘记了释放，则会记录当前链接默认去从库查询
        /// </summary>
        public void Dispose()
        {
            // Writes false rather than clearing the key, so IsAllowToSlave returns false
            // afterwards.
            CallContext.LogicalSetData(allowToSlaveKey, false);
        }
    }
}
