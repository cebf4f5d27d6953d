/*
 * Two CORS handling modes: Strict with value 1 and Loose with value 2.
 */
using Microsoft.AspNetCore.Http;

namespace Allevik.FrameWorkCore
{
    public enum CorsMode
    {
        Strict = 1,
        Loose = 2,
    }
}
