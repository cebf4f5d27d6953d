namespace Allevik.Framework.Core.StandardLib.Utility
{
    using System;
    using System.Collections.Generic;

    public static partial class TimeZoneHelper
    {
        /// <summary>
        /// Alias ids of the system zones, ignoring case: the zone id, its standard name and its
        /// Windows id (when the system uses IANA ids).
        /// </summary>
        private static readonly Lazy<IDictionary<string, TimeZoneInfo>> _Config = new Lazy<IDictionary<string, TimeZoneInfo>>(() =>
        {
            var aliases = new Dictionary<string, TimeZoneInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (var zone in TimeZoneInfo.GetSystemTimeZones())
            {
                aliases.TryAdd(zone.Id, zone);
                aliases.TryAdd(zone.StandardName, zone);
                if (TimeZoneInfo.TryConvertIanaIdToWindowsId(zone.Id, out string windowsId))
                {
                    aliases.TryAdd(windowsId, zone);
                }
            }
            return aliases;
        });
    }
}
