using System;

namespace Allevik.FrameWorkCore.FileEx
{
    /// <summary>
    /// 文件对象
    /// </summary>
    public struct FileStruct
    {
        /// <summary>
        /// 文件创建时间
        /// </summary>
        public DateTime CreateTime;
        /// <summary>
        /// 标记(权限)目录
        /// </summary>
        public string Flags;
        /// <summary>
        /// 用户组
        /// </summary>
        public string Group;
        /// <summary>
        /// 是否为目录
        /// </summary>
        public bool IsDirectory;
        /// <summary>
        /// 文件Or目录名称
        /// </summary>
        public string Name;
        /// <summary>
        /// 所有者
        /// </summary>
        public string Owner;
    }
}
