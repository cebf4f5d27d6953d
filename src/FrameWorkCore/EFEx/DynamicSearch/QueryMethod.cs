namespace Allevik.FrameWorkCore.EFEx.DynamicSearch
{
    /// <summary>
    /// 查询条件的比较方式
    /// </summary>
    public enum QueryMethod
    {
        Equal = 0,
        LessThan = 1,
        GreaterThan = 2,
        LessThanOrEqual = 3,
        GreaterThanOrEqual = 4,
        Contains = 5,
        StdIn = 6,
        NotEqual = 7,
        StartsWith = 8,
        EndsWith = 9,
        StdNotIn = 10,
        NotLike = 11
    }
}
