/*
 * Abstraction over an object store: put, read, delete and existence checks are async, while the
 * stat lookup is synchronous. Object names use PathSplitChar as the directory separator.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Allevik.Framework.FileStorages
{
    /// <summary>
    /// 对象存储：对象名以 PathSplitChar 分隔目录
    /// </summary>
    public interface IAllevikFileStorage
    {
        char PathSplitChar { get; }

        Task PutAsync(Stream stream, string objectName);

        Task<Stream> ReadAsync(string objectName);

        Task DeleteAsync(string objectName);

        Task<bool> IsExistAsync(string objectName);

        /// <summary>
        /// Unlike the other members, this call is synchronous and returns the stat directly.
        /// </summary>
        FileObjectStat GetObjectStat(string objectName);
    }

    /// <summary>
    /// 对象的大小、修改时间与 ETag
    /// </summary>
    public class FileObjectStat
    {
        public DateTime LastModifieTime { get; set; }

        public long Length { get; set; }

        public string ETag { get; set; }
    }
}
