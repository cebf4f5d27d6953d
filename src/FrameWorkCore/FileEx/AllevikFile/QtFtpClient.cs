/*
 * Exposes an FTP or FTPS server as a file client through FluentFTP: listing, creating folders,
 * uploading, downloading, deleting and renaming remote files. The constructor rejects a zero port
 * and connects at once. Connect builds a fresh FtpClient from the base class's ClientInfo, and
 * after login sets its encoding from Charset. Most public operations join folder and name with the
 * base path helpers. On failure they log a wrapped exception, set the shared IsError flag and
 * rethrow. Downloads are buffered whole in a MemoryStream, and the crc field carries the accepted
 * server certificate from one Connect to the next.
 */
using FluentFTP;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.WebUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
namespace Allevik.FrameWorkCore.FileEx.AllevikFile
{
    internal class QtFtpClient : AllevikFileClientBase, IAllevikFileClient, IDisposable
    {

        /// <summary>
        /// Replaced with a new instance on every Connect, so a reference taken before a reconnect
        /// points to the old client.
        /// </summary>
        private FtpClient ftpClient;
        /// <summary>
        /// Starts empty and is never filled here, so the AddRange in Connect adds no client
        /// certificates as written.
        /// </summary>
        private readonly X509Certificate2Collection _certificates;
        public QtFtpClient(ClientInfo client) : base(client)
        {
            // A zero port is rejected before any connection attempt, and the message is logged at
            // info level as well as thrown.
            if (client.Port == 0)
            {
                var message = "ftp Port 为0，请检查ftp的配置";
                LogEx.LogInfo(message);
                throw new Exception(message);
            }
            _certificates = new X509Certificate2Collection();
            Connect(false);
        }
        protected override Encoding Charset
        {
            get
            {
                // Capabilities are known only once connected (reading them logs in); until then Default.
                if (!ftpClient.IsConnected || !ftpClient.HasFeature(FtpCapability.UTF8))
                {
                    return Encoding.Default;
                }
                else
                {
                    return Encoding.UTF8;
                }
            }
        }
        public bool CreateFolder(string dir)
        {
            try
            {
                ftpClient.CreateDirectory(dir);
                return true;
            }
            catch (Exception err)
            {
                LogEx.LogError(new Exception("QtFtpClient.CreateFolder.Error", err));
                IsError = true;
                throw;
            }
        }

        /// <summary>
        /// A missing file is reported by an exception thrown inside the try, so it is logged and
        /// sets IsError like a server failure.
        /// </summary>
        public bool Delete(string remoteFolder, string fileName)
        {
            try
            {
                var remotePath = CombineFtpPath(remoteFolder, fileName);
                if (!FileExists(remotePath))
                {
                    throw new Exception(string.Format(C.R("文件{0}不存在"), remotePath));
                }
                ftpClient.DeleteFile(remotePath);
                return true;
            }
            catch (Exception err)
            {
                LogEx.LogError(new Exception("QtFtpClient.Delete.Error", err));
                IsError = true;
                throw;
            }
        }

        /// <summary>
        /// Returns the whole file in memory, positioned at 0 for reading, or null when FluentFTP
        /// reports the download failed; the caller owns the stream.
        /// </summary>
        public Stream DownLoad(string remoteFolder, string remoteName)
        {
            try
            {
                var remotePath = CombineFtpPath(remoteFolder, remoteName);
                MemoryStream memoryStream = new MemoryStream();
                if (ftpClient.Download(memoryStream, remotePath))
                {
                    if (memoryStream.CanSeek)
                    {
                        memoryStream.Position = 0;
                    }
                    return memoryStream;
                }
                return null;
            }
            catch (Exception err)
            {
                LogEx.LogError(new Exception("QtFtpClient.DownLoad.Error", err));
                IsError = true;
                throw;
            }
        }
        public Tuple<Stream,FileMetaData> DownLoadAndGetMetadata(string remoteFolder, string remoteName)
        {
            try
            {
                var remotePath = CombineFtpPath(remoteFolder, remoteName);
                // Metadata is read with a separate call before the transfer, so it describes the
                // file as it was at that moment.
                var fileInfo=this.ftpClient.GetObjectInfo(remotePath);
                FileMetaData metaData = new FileMetaData()
                {
                    LastModifiedTime = fileInfo.Modified,
                    Size = fileInfo.Size,
                    ETag=Convert.ToString(fileInfo.Modified.ToFileTime() ^ fileInfo.Size, 16)
                };
                MemoryStream memoryStream = new MemoryStream();
                if (ftpClient.Download(memoryStream, remotePath))
                {
                    if (memoryStream.CanSeek)
                    {
                        memoryStream.Position = 0;
                    }
                    return new Tuple<Stream, FileMetaData>(memoryStream, metaData);
                }
                return null;
            }
            catch (Exception err)
            {
                LogEx.LogError(new Exception("QtFtpClient.DownLoad.Error", err));
                IsError = true;
                throw;
            }
        }
        public bool DownLoad(string remoteFolder, string remoteName, string localFolder)
        {
            try
            {
                var remotePath = CombineFtpPath(remoteFolder, remoteName);
                // The local file takes the remote name inside localFolder, and the result is true
                // only for FtpStatus.Success.
                return ftpClient.DownloadFile(CombineLocalPath(localFolder, remoteName), remotePath) == FtpStatus.Success;
            }
            catch (Exception err)
            {
                // An exception whose message contains "Transfer OK" is treated as a finished
                // download: it returns true without logging and leaves IsError unset.
                if (err.Message.Contains("Transfer OK"))
                {
                    return true;
                }
                LogEx.LogError(new Exception("QtFtpClient.DownLoad.Error", err));
                IsError = true;
                throw;
            }
        }

        public FileStruct[] GetFiles(string dir)
        {
            try
            {
                if (!DirectoryExists(dir))
                {
                    throw new Exception(string.Format(C.R("路径:{0}不存在"), dir));
                }
                var files = ftpClient.GetListing(dir);
                // An empty listing yields null rather than an empty array, so callers must check
                // for null.
                if (files == null || files.Length < 1)
                {
                    return null;
                }
                // Keeps only directories and plain files; links and other entry types are dropped.
                return files.Where(a => a.Type == FtpFileSystemObjectType.Directory || a.Type == FtpFileSystemObjectType.File)?.Select(x => getFileStruct(x)).ToArray();
            }
            catch (Exception err)
            {
                LogEx.LogError(new Exception("QtFtpClient.GetFiles.Error", err));
                IsError = true;
                throw;
            }

        }
        private FileStruct getFileStruct(FtpListItem item)
        {
            FileStruct newfile = new FileStruct()
            {
                Group = item.RawGroup,
                Owner = item.RawOwner,
                Name = item.Name,
                IsDirectory = item.Type == FtpFileSystemObjectType.Directory,
                CreateTime = item.Modified
            };
            return newfile;
        }



        public bool UpLoad(Stream fileStream, string remoteName, string remoteFolder)
        {
            try
            {
                // A missing target folder is created first, and a failure there is logged by
                // CreateFolder and then again here.
                if (!DirectoryExists(remoteFolder))
                {
                    CreateFolder(remoteFolder);
                }
                // Existing remote files are overwritten, and the final true argument lets
                // FluentFTP create missing directories; any status other than Success, such as
                // Skipped, returns false.
                return ftpClient.Upload(fileStream, CombineFtpPath(remoteFolder, remoteName), FtpRemoteExists.Overwrite, true) == FtpStatus.Success;
            }
            catch (Exception err)
            {
                LogEx.LogError(new Exception("QtFtpClient.UpLoad(Stream fileStream, string remotePath).Error", err));
                IsError = true;
                throw;
            }
        }

        public bool UpLoad(string localFilePath, string remoteName, string remoteFolder)
        {
            try
            {
                if (!File.Exists(localFilePath))
                {
                    throw new Exception(C.R("要上传的文件不存在:") + localFilePath);
                }
                if (!DirectoryExists(remoteFolder))
                {
                    CreateFolder(remoteFolder);
                }
                // The returned FtpStatus is ignored, so this overload reports true whenever no
                // exception is thrown.
                ftpClient.UploadFile(localFilePath, CombineFtpPath(remoteFolder, remoteName), FtpRemoteExists.Overwrite, true);
                return true;
            }
            catch (Exception err)
            {
                LogEx.LogError(new Exception("QtFtpClient.UpLoad.Error", err));
                IsError = true;
                throw;
            }
        }
        /// <summary>
        /// Raw data of the last certificate accepted in FtpClient_ValidateCertificate; it stays
        /// empty until one is accepted and survives reconnects because it lives on this object.
        /// </summary>
        string crc = "";
        protected override void Connect(bool isReConnection)
        {
            var netWorkCredential = new NetworkCredential(ClientInfo.UserName, ClientInfo.PassWord);
            ftpClient = new FtpClient(ClientInfo.Ip, ClientInfo.Port, netWorkCredential);
            ftpClient.ClientCertificates.AddRange(_certificates);

            if (ClientInfo.ClientType == FileClientType.Ftps)
            {
                // The handler is attached only for the Ftps client type, so for other types
                // FluentFTP's own certificate checks apply.
                ftpClient.SslProtocols = System.Security.Authentication.SslProtocols.Default | SslProtocols.Tls11 | SslProtocols.Tls12;
                ftpClient.ValidateCertificate += new FtpSslValidation(FtpClient_ValidateCertificate);
            }
            // The encryption mode comes from the configured SslTslNone value, so a non-Ftps client
            // type can still request encryption here.
            ftpClient.EncryptionMode = FtpEncryptionModeParser.Parser(ClientInfo.SslTslNone);
            ftpClient.DataConnectionType = ClientInfo.ConnectionType;
            ftpClient.SocketPollInterval = ClientInfo.SocketPollInterval;
            ftpClient.ConnectTimeout = ClientInfo.ConnectTimeout;
            ftpClient.ReadTimeout = ClientInfo.ReadTimeout;
            ftpClient.DataConnectionConnectTimeout = ClientInfo.DataConnectionConnectTimeout;
            ftpClient.DataConnectionReadTimeout = ClientInfo.DataConnectionReadTimeout;
            try
            {
                ftpClient.Connect();
                // Set once connected, when Charset can see whether the server supports UTF-8.
                ftpClient.Encoding = Charset;
            }
            catch (AuthenticationException err) when (err.Message.StartsWith("The remote certificate is invalid"))
            {
                IsError = true;
                throw new Exception(err.Message, err);
            }
            catch (FtpCommandException err)
            {
                IsError = true;
                throw new AuthenticationException(err.Message, err.InnerException);
            }
            catch (Exception)
            {
                IsError = true;
                throw;
            }
        }

        private void FtpClient_ValidateCertificate(FtpClient control, FtpSslValidationEventArgs e)
        {
            // Only a valid certificate is remembered; on a reconnect the same one is accepted again.
            if (e.PolicyErrors == System.Net.Security.SslPolicyErrors.None || e.Certificate.GetRawCertDataString() == crc)
            {
                crc = e.Certificate.GetRawCertDataString();
                e.Accept = true;
                return;
            }
            e.Accept = false;
        }

        /// <summary>
        /// Errors while closing are logged and swallowed, so a failing disconnect never stops the
        /// caller.
        /// </summary>
        protected override void Disconnect()
        {
            try
            {
                ftpClient.Disconnect();
                ftpClient.Dispose();
            }
            catch (Exception err)
            {
                IsError = true;
                LogEx.LogError(new Exception("QtFtpClient.Disconnect.Error", err));
            }
        }

        /// <summary>
        /// Reports live status by a NOOP round trip rather than a cached flag, so each call costs
        /// one server exchange.
        /// </summary>
        public bool IsConnected()
        {
            return KeepAlive();
        }

        public void Dispose()
        {

            RelaseDispose();
        }
        protected override bool KeepAlive()
        {
            try
            {
                // Any failure, including an exception from a dropped connection, counts as not
                // connected rather than propagating.
                var ret = ftpClient.Execute("NOOP");
                return ret.Success;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// This and the two methods below call FluentFTP directly with no try/catch, so their
        /// exceptions reach the caller unlogged and leave IsError unchanged.
        /// </summary>
        public bool DirectoryExists(string dir)
        {
            return ftpClient.DirectoryExists(dir);
        }

        public bool FileExists(string filePath)
        {
            return ftpClient.FileExists(filePath);
        }

        /// <summary>
        /// Paths are passed as given, with no CombineFtpPath and no existence check.
        /// </summary>
        public void Rename(string srcFullPath, string destFullPath)
        {
            this.ftpClient.Rename(srcFullPath, destFullPath);
        }
    }
}
