using Microsoft.AspNetCore.Http;
using Allevik.Framework.Core.StandardLib.Common;
using Allevik.FrameWorkCore.Application.Utility;

namespace Allevik.FrameWorkCore
{
    /// <summary>
    /// Values start at 1, so default(CorsMode) matches no member.
    /// </summary>
    public enum CorsMode
    {
        Strict = 1,
        Loose = 2,
    }
}
