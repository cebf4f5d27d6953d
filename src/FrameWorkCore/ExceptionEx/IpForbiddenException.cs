namespace Allevik.FrameWorkCore.ExceptionEx
{
    /// <summary>
    /// ip禁止访问
    /// </summary>
    internal class IpForbiddenException
    {

    }
}
