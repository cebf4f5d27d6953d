/*
 * Resolves a time zone id to a TimeZoneInfo: system lookup first, then the _Config.Value map, else
 * the local zone.
 */
namespace Allevik.Framework.Core.StandardLib.Utility
{
    using System;
    using System.Collections.Concurrent;

    /// <summary>
    /// 时区工具。Windows系统需要安装时间轴补丁：https://support.microsoft.com/zh-cn/topic/march-30-2021-kb5001028-os-builds-14393-4467-and-17763-1817-preview-de580c09-af9c-470b-a8be-5466595a77a8
    /// </summary>
    public static partial class TimeZoneHelper
    {
        /// <summary>
        /// 查找系统的时区(包含映射ID)
        /// </summary>
        public static TimeZoneInfo FindSystemTimeZoneByAnyId(string id)
        {
            // Null, empty or whitespace ids skip both lookups.
            if (string.IsNullOrWhiteSpace(id))
            {
                return TimeZoneInfo.Local;
            }
            try
            {
                var timezone = TimeZoneInfo.FindSystemTimeZoneById(id);
                return timezone;
            }
            catch
            {
                // Reached on any exception from the system lookup, such as an unrecognised id.
                if (_Config.Value.TryGetValue(id, out var timezone))
                {
                    return timezone;
                }
                // Unknown ids never throw; callers get the local zone.
                return TimeZoneInfo.Local;
            }
        }
    }
}
