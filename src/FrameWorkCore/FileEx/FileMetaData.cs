using System;

namespace Allevik.FrameWorkCore.FileEx
{
    /// <summary>
    /// 文件元数据
    /// </summary>
    public struct FileMetaData
    {
        /// <summary>
        /// 上次修改时间
        /// </summary>
        public DateTime LastModifiedTime;
        /// <summary>
        /// 文件大小
        /// </summary>
        public long Size;
        /// <summary>
        /// 文件Tag
        /// </summary>
        public string ETag;
    }
}
