using System;

namespace Allevik.Framework.Core.StandardLib.EFEx.DynamicSearch.OpenApiModel
{
    /// <summary>
    /// Values skip 5 to 7. DateBlock is Obsolete without the error flag, so using it still
    /// compiles, with only a warning. Stored or transmitted numbers must keep these exact values.
    /// </summary>
    public enum OpenApiQueryMethod
    {
        /// <summary>
        /// =
        /// </summary>
        Equal = 0,

        /// <summary>
        /// &lt;
        /// </summary>
        LessThan = 1,

        /// <summary>
        /// &gt;
        /// </summary>
        GreaterThan = 2,

        /// <summary>
        /// &lt;=
        /// </summary>
        LessThanOrEqual = 3,

        /// <summary>
        /// &gt;=
        /// </summary>
        GreaterThanOrEqual = 4,

        /// <summary>
        /// 时间区间:带%%的会做特殊处理,这个地方需要处理一下
        /// </summary>
        [Obsolete("没有实现此属性功能")]
        DateBlock = 8,

        /// <summary>
        /// !=
        /// </summary>
        NotEqual = 9,

        /// <summary>
        /// 开始于
        /// __%
        /// </summary>
        StartsWith = 10,

        /// <summary>
        /// 结束于
        /// %__
        /// </summary>
        EndsWith = 11,

        /// <summary>
        /// 包含
        /// _%__
        /// </summary>
        Contains = 12,

        /// <summary>
        /// IN
        /// </summary>
        StdIn = 13,

        /// <summary>
        /// NOT IN
        /// </summary>
        StdNotIn = 14,

        /// <summary>
        /// NOT LIKE
        /// </summary>
        NotLike = 15
    }
}
