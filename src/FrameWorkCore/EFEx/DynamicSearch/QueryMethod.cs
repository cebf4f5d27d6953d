/*
 * Comparison kinds for ConditionItem.Method. The numbers skip 5 to 8, so values sent by number
 * must match these exactly.
 */
namespace Allevik.FrameWorkCore.EFEx.DynamicSearch
{
    /// <summary>
    /// 查询条件的比较方式（取值与 OpenApiQueryMethod 相同）
    /// </summary>
    public enum QueryMethod
    {
        Equal = 0,
        LessThan = 1,
        GreaterThan = 2,
        LessThanOrEqual = 3,
        GreaterThanOrEqual = 4,
        NotEqual = 9,
        StartsWith = 10,
        EndsWith = 11,
        Contains = 12,
        StdIn = 13,
        StdNotIn = 14,
        NotLike = 15
    }
}
