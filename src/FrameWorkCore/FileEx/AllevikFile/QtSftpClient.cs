/*
 * SFTP client built on SSH.NET that opens its session in the constructor and implements
 * IAllevikFileClient. Each public method prefixes ClientInfo.RootFoler to the given path with
 * CombineFtpPath, then passes the result to a private inner method that does the SSH.NET call. Any
 * failure is logged, sets IsError and is rethrown, so the caller sees the error and the connection
 * is not reused. Dispose goes through RelaseDispose, which uses IsError and KeepAlive to decide
 * whether the live session goes back to the factory pool or is closed.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.WebUI;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;

namespace Allevik.FrameWorkCore.FileEx.AllevikFile
{
    internal class QtSftpClient : AllevikFileClientBase, IAllevikFileClient
    {
        /// <summary>
        /// Created anew on every Connect call; all operations use the current instance.
        /// </summary>
        private SftpClient sftpClient;

        /// <summary>
        /// The base constructor has already split any "host:port" value, so a port of 0 here means
        /// no port was configured at all.
        /// </summary>
        public QtSftpClient(ClientInfo client) : base(client)
        {
            if (client.Port == 0)
            {
                var e1 = "sftp Port 为0，请检查sftp的配置";
                LogEx.LogInfo(e1);
                throw new Exception(e1);
            }

            // Key authentication requires a key file path; without one the constructor throws
            // before connecting.
            if (client.IsPrivateKeyValid && string.IsNullOrEmpty(client.PrivateKeyFile))
            {
                var e1 = "指定了sftp,并且指定了IsPrivateKeyValid = true，但是没有设置PrivateKeyFile";
                LogEx.LogError(e1);
                throw new Exception(e1);
            }

            // Connecting here means an instance that was built without error already has an open
            // session, and a failed connect throws out of the constructor.
            Connect(false);
        }

        /// <summary>
        /// Applied to the SSH connection info in Connect, so remote names are sent and read as
        /// UTF-8.
        /// </summary>
        protected override Encoding Charset => Encoding.UTF8;


        public bool CreateFolder(string path)
        {
            var newPath = CombineFtpPath(ClientInfo.RootFoler, path);
            return innerCreateFolder(newPath);
        }

        /// <summary>
        /// Walks the path one segment at a time, skipping empty segments. Each segment is appended
        /// to the path built so far and that folder is created if it does not exist, so missing
        /// parent folders are created in order.
        /// </summary>
        private bool innerCreateFolder(string path)
        {
            try
            {
                var forlders = path.Split('/');
                var tmpPath = string.Empty;
                foreach (var oneFolder in forlders)
                {
                    if (string.IsNullOrWhiteSpace(oneFolder))
                        continue;
                    tmpPath = CombineFtpPath(tmpPath, oneFolder);
                    var exists = sftpClient.Exists(tmpPath);
                    if (!exists)
                        sftpClient.CreateDirectory(tmpPath);
                }
                return true;
            }
            catch (Exception e)
            {
                LogEx.LogError(new Exception("QtSftpClient.CreateFolder.Error", e));
                IsError = true;
                throw;
            }
        }

        /// <summary>
        /// A missing file is reported as an exception, not as a false return, so success always
        /// returns true.
        /// </summary>
        private bool innerDelete(string remoteFolder, string fileName)
        {
            try
            {
                var newFilePath = CombineFtpPath(remoteFolder, fileName);
                if (!innerFileExists(newFilePath))
                    throw new Exception(string.Format(C.R("文件{0}不存在"), newFilePath));
                sftpClient.DeleteFile(newFilePath);
                return true;
            }
            catch (Exception e)
            {
                LogEx.LogError(new Exception("QtSftpClient.Delete.Error", e));
                IsError = true;
                throw;
            }
        }

        /// <summary>
        /// With root "/home/u", folder "in" and file "a.txt", the folder becomes "/home/u/in" here
        /// and innerDelete deletes "/home/u/in/a.txt".
        /// </summary>
        public bool Delete(string remoteFolder, string fileName)
        {
            var newFilePath = CombineFtpPath(ClientInfo.RootFoler, remoteFolder);
            return innerDelete(newFilePath, fileName);
        }

        /// <summary>
        /// The whole file is buffered in memory and rewound before it is returned. The caller owns
        /// and disposes the stream.
        /// </summary>
        public Stream DownLoad(string remoteFolder, string remoteName)
        {
            try
            {
                var newFilePath = CombineFtpPath(ClientInfo.RootFoler, remoteFolder);
                var newFileName = CombineFtpPath(newFilePath, remoteName);
                Stream ms = new MemoryStream();
                sftpClient.DownloadFile(newFileName, ms);
                ms.Position = 0;
                return ms;
            }
            catch (Exception e)
            {
                LogEx.LogError(new Exception("QtSftpClient.DownLoad(string remoteFilePath).Error", e));
                IsError = true;
                throw;
            }
        }

        /// <summary>
        /// The attributes are read before the download. The ETag is the file time XOR the size,
        /// written in hex, so it changes with the modification time or the size. For example a file
        /// time of 0x1F and a length of 3 give 0x1C, written as "1c".
        /// </summary>
        public Tuple<Stream, FileMetaData> DownLoadAndGetMetadata(string remoteFolder, string remoteName)
        {
            try
            {
                var newFilePath = CombineFtpPath(ClientInfo.RootFoler, remoteFolder);
                var newFileName = CombineFtpPath(newFilePath, remoteName);
                var attributes = sftpClient.Get(newFileName);
                FileMetaData metadata = new FileMetaData()
                {
                    LastModifiedTime = attributes.LastWriteTime,
                    Size = attributes.Length,
                    ETag = Convert.ToString(attributes.LastWriteTime.ToFileTime() ^ attributes.Length, 16)
                };

                Stream ms = new MemoryStream();
                sftpClient.DownloadFile(newFileName, ms);
                ms.Position = 0;
                var res = new Tuple<Stream, FileMetaData>(ms, metadata);
                return res;
            }
            catch (Exception e)
            {
                LogEx.LogError(new Exception("QtSftpClient.DownLoad(string remoteFilePath).Error", e));
                IsError = true;
                throw;
            }
        }

        /// <summary>
        /// remoteFolder already includes the root. The local file takes remoteName's name, and
        /// FileMode.Create overwrites an existing file.
        /// </summary>
        private bool innerDownLoad(string remoteFolder, string remoteName, string localFolder)
        {
            try
            {
                var remoteFilePath = CombineFtpPath(remoteFolder, remoteName);
                using (var fs = new FileStream(CombineLocalPath(localFolder, remoteName), FileMode.Create,
                    FileAccess.ReadWrite))
                {
                    sftpClient.DownloadFile(remoteFilePath, fs);
                    return true;
                }
            }
            catch (Exception e)
            {
                LogEx.LogError(new Exception("QtSftpClient.DownLoad(string remoteFilePath, string localPath).Error", e));
                IsError = true;
                throw;
            }
        }

        public bool DownLoad(string remoteFolder, string remoteName, string localFolder)
        {
            var newFilePath = CombineFtpPath(ClientInfo.RootFoler, remoteFolder);
            return innerDownLoad(newFilePath, remoteName, localFolder);
        }

        /// <summary>
        /// Throws if the folder is missing. Only directories and regular files are kept, without
        /// "." and "..". Owner and Group hold numeric IDs as text, and CreateTime is filled from
        /// the last access time. ToArray runs inside the try, so errors from the lazy query are
        /// still logged and flagged.
        /// </summary>
        private FileStruct[] innerGetFiles(string dir)
        {
            try
            {
                if (!sftpClient.Exists(dir))
                    throw new Exception(string.Format("路径:{0}不存在", dir));
                var items = sftpClient.ListDirectory(dir);
                if (items != null)
                {
                    // Null is returned only when ListDirectory gives null; an empty folder yields
                    // an empty array.
                    var fileStruct = items.Where(a => (a.IsDirectory || a.IsRegularFile) && a.Name != "." && a.Name != "..")
                        ?.Select(x => new FileStruct()
                        {
                            Name = x.Name.Trim(),
                            IsDirectory = x.IsDirectory,
                            Group = x.GroupId.ToString(),
                            Owner = x.UserId.ToString(),
                            CreateTime = x.LastAccessTime,
                        });
                    if (fileStruct != null)
                    {
                        return fileStruct?.ToArray();
                    }
                }

                return null;
            }
            catch (Exception e)
            {
                LogEx.LogError(new Exception("QtSftpClient.GetFiles.Error", e));
                IsError = true;
                throw;
            }
        }

        public FileStruct[] GetFiles(string dir)
        {
            var newFilePath = CombineFtpPath(ClientInfo.RootFoler, dir);
            return innerGetFiles(newFilePath);
        }

        /// <summary>
        /// Path.GetDirectoryName returns backslashes on Windows, so they are turned back into
        /// slashes; for example "/home/u/in/a.txt" gives "/home/u/in". Missing folders are created
        /// before uploading, and the upload overwrites an existing file.
        /// </summary>
        private bool innerUpLoad(Stream fileStream, string remoteName, string remoteFolder)
        {
            try
            {
                var remoteFilePath = CombineFtpPath(remoteFolder, remoteName);
                var remoteFileFolder = Path.GetDirectoryName(remoteFilePath).Replace('\\', '/');
                var remoteFileName = Path.GetFileName(remoteFilePath);
                //创建文件夹 
                if (!sftpClient.Exists(remoteFileFolder))
                {
                    innerCreateFolder(remoteFileFolder);
                }

                sftpClient.UploadFile(fileStream, remoteFilePath, true);
                return true;
            }
            catch (Exception e)
            {
                LogEx.LogError(new Exception("QtSftpClient.UpLoad(Stream fileStream, string remotePath).Error", e));
                IsError = true;
                throw;
            }
        }

        public bool UpLoad(Stream fileStream, string remoteName, string remoteFolder)
        {
            var newFilePath = CombineFtpPath(ClientInfo.RootFoler, remoteFolder);
            return innerUpLoad(fileStream, remoteName, newFilePath);
        }

        /// <summary>
        /// The local file is checked first so a missing file produces a clear message. Failures
        /// inside innerUpLoad are logged there and again here before being rethrown.
        /// </summary>
        public bool UpLoad(string localFilePath, string remoteName, string remoteFolder)
        {
            try
            {
                if (!File.Exists(localFilePath))
                {
                    throw new Exception(C.R("要上传的文件不存在:") + localFilePath);
                }

                using (var fs = File.OpenRead(localFilePath))
                {
                    return innerUpLoad(fs, remoteName, CombineFtpPath(ClientInfo.RootFoler, remoteFolder));
                }
            }
            catch (Exception e)
            {
                LogEx.LogError(new Exception("QtSftpClient.UpLoad(string localFilePath, string remotePath).Error", e));
                IsError = true;
                throw;
            }
        }

        /// <summary>
        /// With key authentication, PassWord is used as the passphrase of the key file; otherwise
        /// it is the login password. The keep-alive interval and the operation timeout both come
        /// from SocketPollInterval.
        /// </summary>
        protected override void Connect(bool isReConnection)
        {
            ConnectionInfo connInfo;
            if (ClientInfo.IsPrivateKeyValid)
            {
                connInfo = new PrivateKeyConnectionInfo(ClientInfo.Ip, ClientInfo.Port, ClientInfo.UserName,
                    new PrivateKeyFile(ClientInfo.PrivateKeyFile, ClientInfo.PassWord));
            }
            else
            {
                connInfo = new PasswordConnectionInfo(ClientInfo.Ip, ClientInfo.Port, ClientInfo.UserName,
                    ClientInfo.PassWord);
            }

            connInfo.Encoding = Charset;
            sftpClient = new SftpClient(connInfo);
            sftpClient.KeepAliveInterval = TimeSpan.FromMilliseconds(ClientInfo.SocketPollInterval);
            sftpClient.OperationTimeout = TimeSpan.FromMilliseconds(ClientInfo.SocketPollInterval);
            try
            {
                // The handler is attached before connecting so that errors raised in the
                // background during or after the connect also flag the client.
                sftpClient.ErrorOccurred += SftpClient_ErrorOccurred;
                sftpClient.Connect();
            }
            catch (SshAuthenticationException e)
            {
                LogEx.LogError(new Exception("QtSftpClient.Connect,授权失败（authentication fails）", e));
                IsError = true;
                throw;
            }
            catch (SshConnectionException e)
            {
                LogEx.LogError(new Exception("QtSftpClient.Connect,连接超时（connection was terminated）", e));
                IsError = true;
                throw;
            }
            catch (Exception e)
            {
                LogEx.LogError(new Exception(C.R("QtSftpClient.Connect,连接异常"), e));
                IsError = true;
                throw;
            }
        }

        /// <summary>
        /// Marks the client as failed so RelaseDispose closes it instead of returning it to the
        /// pool.
        /// </summary>
        private void SftpClient_ErrorOccurred(object sender, ExceptionEventArgs e)
        {
            IsError = true;
        }

        /// <summary>
        /// Errors while closing are logged and flagged but not rethrown, so disposal itself does
        /// not throw.
        /// </summary>
        protected override void Disconnect()
        {
            try
            {
                sftpClient.Disconnect();
                sftpClient.Dispose();
            }
            catch (Exception e)
            {
                var ex = new Exception("QtSftpClient.Connect,Disconnect异常", e);
                IsError = true;
                LogEx.LogError(ex);
            }
        }

        /// <summary>
        /// Reapplies both timeouts from the settings, then reports whether the session is still
        /// connected. RelaseDispose and IsConnected both rely on this result.
        /// </summary>
        protected override bool KeepAlive()
        {
            sftpClient.OperationTimeout = sftpClient.KeepAliveInterval =
                TimeSpan.FromMilliseconds(ClientInfo.SocketPollInterval);
            return sftpClient.IsConnected;
        }

        /// <summary>
        /// A healthy pooled session is handed back to the factory here rather than closed.
        /// </summary>
        public void Dispose()
        {
            RelaseDispose();
        }

        public bool IsConnected() => KeepAlive();

        public bool DirectoryExists(string dir)
        {
            var newFilePath = CombineFtpPath(ClientInfo.RootFoler, dir);
            return sftpClient.Exists(newFilePath);
        }

        public bool FileExists(string filePath)
        {
            var newFilePath = CombineFtpPath(ClientInfo.RootFoler, filePath);
            return innerFileExists(newFilePath);
        }

        private bool innerFileExists(string filePath)
        {
            return sftpClient.Exists(filePath);
        }

        /// <summary>
        /// Both paths are treated as relative to the root folder.
        /// </summary>
        public void Rename(string srcFullPath, string destFullPath)
        {
            var newSrcFullPath = CombineFtpPath(ClientInfo.RootFoler, srcFullPath);
            var newDestFullPath = CombineFtpPath(ClientInfo.RootFoler, destFullPath);
            sftpClient.RenameFile(newSrcFullPath, newDestFullPath);
        }
    }
}
