using System;
namespace Allevik.FrameWorkCore.Utility
{
    /// <summary>
    /// Post数据格式
    /// </summary>
    public enum PostDataType
    {
        /// <summary>
        /// 字符串类型，这时编码Encoding可不设置
        /// </summary>
        String,
        /// <summary>
        /// Byte类型,需要设置PostdataByte参数的值编码Encoding可设置为空.
        /// </summary>
        Byte,
        /// <summary>
        /// 传文件，Postdata必须设置为文件的绝对路径，必须设置Encoding的值
        /// </summary>
        FilePath,
    }
    /// <summary>
    /// Http连接返回的内容
    /// </summary>
    public enum ResultType
    {
        /// <summary>
        /// 表示只返回字符串 HTML
        /// </summary>
        String,
        /// <summary>
        /// 表示返回字符串和Byte[]数组 图片
        /// </summary>
        Byte
    }
}
