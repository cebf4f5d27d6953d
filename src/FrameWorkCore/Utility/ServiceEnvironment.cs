using System;

namespace Allevik.FrameWorkCore.Utility
{
    public static class ServiceEnvironment
    {
        /// <summary>
        /// True when the host runs as Development (ASPNETCORE_ENVIRONMENT or DOTNET_ENVIRONMENT).
        /// </summary>
        public static bool IsDebug()
        {
            var env = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") ?? Environment.GetEnvironmentVariable("DOTNET_ENVIRONMENT");
            return string.Equals(env, "Development", StringComparison.OrdinalIgnoreCase);
        }
    }
}
