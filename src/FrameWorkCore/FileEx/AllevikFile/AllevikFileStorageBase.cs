/*
 * Adapts an object-storage provider to the IAllevikFileClient operations, so storage backends can
 * be used where the FTP-style clients are used. Each object name is built by joining the folder
 * and the file name with the provider's PathSplitChar, after trimming that character from the
 * inner ends. Async provider calls are blocked on so the interface stays synchronous. Folder
 * creation, listing, rename, existence of folders and connection checks throw
 * NotSupportedException. Connect and Disconnect do nothing, and KeepAlive is always true.
 */
using System;
using System.IO;
using System.Text;
using Allevik.FrameWorkCore.Log;
using Allevik.Framework.FileStorages;

namespace Allevik.FrameWorkCore.FileEx.AllevikFile
{
    internal abstract class AllevikFileStorageBase : AllevikFileClientBase, IAllevikFileClient
    {
        /// <summary>
        /// Holds the provider that a subclass's FileStorage getter creates on first use and then
        /// reuses.
        /// </summary>
        protected IAllevikFileStorage _minioStorageProvider;
         
        /// <summary>
        /// Every operation in this class goes through this provider; subclasses decide how it is
        /// built.
        /// </summary>
        public abstract IAllevikFileStorage FileStorage { get; }

        public AllevikFileStorageBase(ClientInfo client) : base(client)
        {
        }

        protected override Encoding Charset => Encoding.Default;


        /// <summary>
        /// Object storage has no folder API through this interface, so this and the other members
        /// that throw NotSupportedException fail on every call.
        /// </summary>
        public bool CreateFolder(string path)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// With PathSplitChar '/', folder "a/b/" and name "/c.txt" give "a/b/c.txt". It returns
        /// true on success; a failed delete escapes from Wait as an AggregateException.
        /// </summary>
        public bool Delete(string remoteFolder, string fileName)
        {
            var newObjectName = string.Join(FileStorage.PathSplitChar,
                remoteFolder.TrimEnd(FileStorage.PathSplitChar), fileName.TrimStart(FileStorage.PathSplitChar));
            FileStorage.DeleteAsync(newObjectName).Wait();
            return true;
        }

        public bool DirectoryExists(string dir)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Disposes the provider directly rather than going through RelaseDispose, so this path
        /// never hands the client back to the pool.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)FileStorage)?.Dispose();
        }

        /// <summary>
        /// The local file is named after remoteName inside localFolder, and FileMode.Create
        /// overwrites any existing file.
        /// </summary>
        public bool DownLoad(string remoteFolder, string remoteName, string localFolder)
        {
            using (var fs = new FileStream(CombineLocalPath(localFolder, remoteName), FileMode.Create))
            {
                DownLoad(remoteFolder, remoteName).CopyToAsync(fs).Wait();
                fs.FlushAsync().Wait();
            }

            return true;
        }

        /// <summary>
        /// GetResult rethrows the provider's own exception instead of wrapping it in an
        /// AggregateException.
        /// </summary>
        public Stream DownLoad(string remoteFolder, string remoteName)
        {
            var newObjectName = string.Join(FileStorage.PathSplitChar,
                remoteFolder.TrimEnd(FileStorage.PathSplitChar), remoteName.TrimStart(FileStorage.PathSplitChar));
            return FileStorage.ReadAsync(newObjectName).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Returns null when the object does not exist, so callers must check for null. On any
        /// error the client is flagged and the exception is rethrown.
        /// </summary>
        public Tuple<Stream, FileMetaData> DownLoadAndGetMetadata(string remoteFolder, string remoteName)
        {
            try
            {
                var newFilePath = string.Join(FileStorage.PathSplitChar,
                    remoteFolder.TrimEnd(FileStorage.PathSplitChar), remoteName.TrimStart(FileStorage.PathSplitChar));
                if (FileExists(newFilePath))
                {
                    var fileInfo = FileStorage.GetObjectStat(newFilePath);
                    var LastModifiedTime = fileInfo.LastModifieTime;
                    var Size = fileInfo.Length;
                    var ETag = fileInfo.ETag;
                    // Storage ETags can arrive quoted; "\"abc\"" becomes "abc".
                    if (ETag != null && ETag.Contains("\""))
                    {
                        ETag = ETag?.Trim('"');
                    }
                    
                    FileMetaData metadata = new FileMetaData
                        {LastModifiedTime = LastModifiedTime, Size = Size, ETag = ETag};
                    Stream ms = DownLoad(remoteFolder, remoteName);
                    // The stream is rewound only when it supports seeking, so the caller reads
                    // from the start where possible.
                    if (ms.CanRead && ms.CanSeek)
                    {
                        ms.Position = 0;
                    }
                    var res = new Tuple<Stream, FileMetaData>(ms, metadata);
                    return res;
                }
                return null;
            }
            catch (Exception e)
            {
                LogEx.LogError(new Exception("QtFtpClient.MinioDownLoad.Error", e));
                IsError = true;
                throw;
            }
        }

        public bool FileExists(string filePath)
        {
            return FileStorage.IsExistAsync(filePath).GetAwaiter().GetResult();
        }

        public FileStruct[] GetFiles(string dir)
        {
            throw new NotSupportedException();
        }

        public bool IsConnected()
        {
            throw new NotSupportedException();
        }

        public void Rename(string srcFullPath, string destFullPath)
        {
            throw new NotSupportedException();
        }

        public bool UpLoad(string localFilePath, string remoteName, string remoteFolder)
        {
            using (var fs = File.OpenRead(localFilePath))
            {
                UpLoad(fs, remoteName, remoteFolder);
            }

            return true;
        }

        /// <summary>
        /// Rewinding a seekable stream makes the upload send the whole content even if the caller
        /// has already read part of it.
        /// </summary>
        public bool UpLoad(Stream fileStream, string remoteName, string remoteFolder)
        {
            var newObjectName = string.Join(FileStorage.PathSplitChar,
                remoteFolder.TrimEnd(FileStorage.PathSplitChar), remoteName.TrimStart(FileStorage.PathSplitChar));
            try
            {
                if (fileStream.CanSeek)
                {
                    fileStream.Position = 0;
                }
                
                FileStorage.PutAsync(fileStream, newObjectName).Wait();
            }
            catch (Exception e)
            {
                LogEx.LogError(e);
                throw;
            }

            return true;
        }

        /// <summary>
        /// Storage providers need no session, so connect and disconnect are empty. KeepAlive
        /// returning true lets a pooled client that is not flagged go back to the pool.
        /// </summary>
        protected override void Connect(bool isReConnection)
        {
            //do nothings
        }

        protected override void Disconnect()
        {
            //do nothings
        }

        protected override bool KeepAlive()
        {
            return true;
        }
    }
}
