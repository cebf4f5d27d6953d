/*
 * Empty class with no state or members beyond an empty parameterless constructor.
 */
namespace Allevik.FrameWorkCore.Cache
{
    public class BaseCache
    {
        public BaseCache()
        {
        }
    }
}
