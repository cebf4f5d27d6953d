using System;
using System.IO;

namespace Allevik.FrameWorkCore.FileEx.AllevikFile
{
    /// <summary>
    /// Internal, so it is visible only inside its own assembly. It is IDisposable, so callers
    /// should dispose a client when done. Argument order differs between methods: UpLoad takes name
    /// then folder, while DownLoad and Delete take folder then name.
    /// </summary>
    internal interface IAllevikFileClient : IDisposable
    {
        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="localFilePath">本地文件路径</param>
        /// <param name="remoteName">远程文件名称</param>
        /// <param name="remoteFolder">远程文件夹</param>
        /// <returns></returns>
        bool UpLoad(string localFilePath, string remoteName, string remoteFolder);

        /// <summary>
        /// Takes full paths instead of a folder and name, and returns nothing, so failure cannot
        /// show up as a false result.
        /// </summary>
        void Rename(string srcFullPath, string destFullPath);

        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="fileStream">本地文件Steam</param>
        /// <param name="remoteName">远程文件名称</param>
        /// <param name="remoteFolder">远程文件夹</param>
        /// <returns></returns>
        bool UpLoad(Stream fileStream, string remoteName, string remoteFolder);
        /// <summary>
        /// 下载文件到本地
        /// </summary>
        /// <param name="remoteFolder">远程文件夹</param>
        /// <param name="remoteName">远程文件名</param>
        /// <param name="localFolder">本地文件夹</param>
        /// <returns></returns>
        bool DownLoad(string remoteFolder, string remoteName, string localFolder);
        /// <summary>
        /// 下载文件到流
        /// </summary>
        /// <param name="remoteFolder"></param>
        /// <param name="remoteName"></param>
        /// <returns></returns>
        Stream DownLoad(string remoteFolder, string remoteName);
        /// <summary>
        /// 下载文件流(同时返回MetaData)
        /// </summary>
        /// <param name="remoteFolder"></param>
        /// <param name="remoteName"></param>
        /// <returns></returns>
        Tuple<Stream, FileMetaData> DownLoadAndGetMetadata(string remoteFolder, string remoteName);
        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="remoteFolder"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        bool Delete(string remoteFolder, string fileName);
        /// <summary>
        /// 获取文件列表-根目录
        /// </summary>
        /// <returns></returns>
        FileStruct[] GetFiles(string dir);
        /// <summary>
        /// 检查指定目录是否存在
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        bool DirectoryExists(string dir);
        /// <summary>
        /// 检查指定文件是否存在
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        bool FileExists(string filePath);
        /// <summary>
        /// 创建文件夹
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        bool CreateFolder(string path);
        /// <summary>
        /// 能否连接
        /// </summary>
        /// <returns></returns>
        bool IsConnected();
    }
}
