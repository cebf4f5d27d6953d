using System;

namespace Allevik.FrameWorkCore.CommonModels
{
    /// <summary>
    /// 简单的flag和msg模型，和原来的jsonData做了个区分
    /// </summary>
    public class SimpleJsonData
    { /// <summary>
      /// 成功失败
      /// </summary>
        public Boolean Flag { get; set; }

        /// <summary>
        ///信息
        /// </summary>
        public Object Msg { get; set; }

        /// <summary>
        /// 防重id
        /// </summary>
        public String UniqueId { get; set; }

    }
}
