using System.Collections.Generic;

namespace Allevik.FrameWorkCore.Utility
{
    /// <summary>
    /// A marker only. Nothing shown here reads it.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Property)]
    public class AllowNullAttribute : System.Attribute
    {
        public AllowNullAttribute()
        {

        }
    }


    #region 路线计算API

    /// <summary>
    /// Route-distance reply. Although the comment lists text codes, status is an int, so JSON must
    /// carry a number.
    /// </summary>
    public class RMApiResult
    {

        /// <summary>
        /// ok、invalid_request、no_result、一些错误码
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// 返回结果
        /// </summary>
        public List<result> result { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string message { get; set; }
    }



    /// <summary>
    /// The lowercase class and property names match the JSON field names of the reply as they are.
    /// </summary>
    public class result
    {
        public distance distance { get; set; }
        public duration duration { get; set; }
    }

    /// <summary>
    /// 距离  米制单位
    /// </summary>
    public class distance
    {
        /// <summary>
        /// 文本型距离。比如：14.5公里
        /// </summary>
        public string text { get; set; }

        /// <summary>
        /// 数值型距离。 单位：米 示例：13530
        /// </summary>
        public decimal value { get; set; }

    }

    /// <summary>
    /// 持续时间
    /// </summary>
    public class duration
    {
        /// <summary>
        /// 文本型时间。比如：45分钟
        /// </summary>
        public string text { get; set; }

        /// <summary>
        /// 数值型时间。单位：秒  示例2717
        /// </summary>
        public decimal value { get; set; }
    }
    #endregion
}
