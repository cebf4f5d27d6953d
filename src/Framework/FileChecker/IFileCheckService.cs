/*
 * Contract for checking uploaded content against its file extension; implementations throw when
 * they do not match.
 */
using System.IO;

namespace Allevik.Framework.FileChecker
{
    /// <summary>
    /// 上传文件的内容检查：内容与扩展名不符时抛出异常
    /// </summary>
    public interface IFileCheckService
    {
        void CheckFile(Stream stream, string fileExt);
    }
}
