namespace Allevik.FrameWorkCore.Reflection
{
    /// <summary>
    /// 类型标识，用于订阅方更容易识别
    /// </summary>
    public enum AllevikOpenApiTypeCode : byte
    {
        /// <summary>
        /// 未知
        /// </summary>
        UNKNOW  = 1,
        /// <summary>
        /// 枚举
        /// </summary>
        ENUM    = 2,
        /// <summary>
        /// 布尔
        /// </summary>  
        BOOLEAN = 3,
        /// <summary>
        /// 整型
        /// </summary>   
        INTEGER = 4,
        /// <summary>
        /// 数字
        /// </summary>   
        NUMBER  = 5,
        /// <summary>
        /// 时间
        /// </summary>  
        DATETIME= 6,
        /// <summary>
        /// 文本
        /// </summary>
        STRING  = 7,
        /// <summary>
        /// 键值对
        /// </summary>  
        KEYVALUE= 8,
        // List<>，Array[]
        /// <summary>
        /// 数组
        /// </summary>   
        ARRAY   = 9,
        /// <summary>
        /// 对象
        /// </summary>   
        OBJECT  = 16
    }
}
