/*
 * Adapts Aliyun OSS object storage to the framework's file-client interface, with every object
 * stored in the bucket named by ClientInfo.RootFoler. Folder and file names are joined by
 * CombineAliyunOssPath and then normalized by getPath into a lowercase, slash-separated object key
 * before any SDK call. The constructor calls Connect, which builds the SDK client that all
 * operations share; Disconnect drops it. Most operations log a failure, set IsError and rethrow
 * it. Folder checks and the keep-alive make no remote call and report true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.Utility;
using Allevik.FrameWorkCore.WebUI;

namespace Allevik.FrameWorkCore.FileEx.AllevikFile
{
    internal class AliyunOssClient : AllevikFileClientBase, IAllevikFileClient, IDisposable
    {
        /// <summary>
        /// Shared SDK client, assigned in Connect and set to null in Disconnect; every remote
        /// operation dereferences it.
        /// </summary>
        private Aliyun.OSS.IOss ossClient = null;

        public AliyunOssClient(ClientInfo client) : base(client)
        {
            // The flag is ignored by Connect, so construction and reconnection build the client
            // the same way.
            Connect(false);
        }

        protected override System.Text.Encoding Charset
        {
            get
            {
                return System.Text.Encoding.UTF8;
            }
        }

        /// <summary>
        /// Makes no remote call and reports true; uploads write the full slash-separated key, so no
        /// folder object is created first.
        /// </summary>
        public bool CreateFolder(string path)
        {
            return true;
        }

        public bool Delete(string remoteFolder, string fileName)
        {
            try
            {
                string fullPath = CombineAliyunOssPath(remoteFolder, fileName);
                // Normalizing lowercases the key, so "Docs\Report.TXT" becomes "docs/report.txt"
                // and names differing only in case map to the same object.
                fullPath = getPath(fullPath);
                // FileExists normalizes again, which leaves an already normalized key unchanged.
                if (false == FileExists(fullPath))
                {
                    throw new Exception(string.Format(C.R("文件{0}不存在"), fullPath));
                }
                // Runs only after the existence check, so deleting a missing object throws instead
                // of quietly succeeding.
                ossClient.DeleteObject(this.ClientInfo.RootFoler,fullPath);
                return true;
            }
            catch (Exception ex)
            {
                LogEx.LogError(new Exception("AliyunOssClient.CreateFolder.Delete", ex));
                this.IsError = true;
                throw ex;
            }
        }

        /// <summary>
        /// Returns a stream the caller must dispose; which kind depends on the object's size.
        /// </summary>
        public Stream DownLoad(string remoteFolder, string remoteName)
        {
            string fullPath = string.Empty;
            try
            {
                fullPath = CombineAliyunOssPath(remoteFolder, remoteName);
                fullPath = getPath(fullPath);
                if (false == FileExists(fullPath))
                {
                    throw new Exception(string.Format(C.R("文件{0}不存在"), fullPath));
                }
                // A second request after the existence check, made only to learn the object size.
                var objectMeta = ossClient.GetObjectMetadata(this.ClientInfo.RootFoler, fullPath);
                // The limit is 5 * 1024 * 1024 = 5,242,880 bytes; a larger object returns the SDK
                // response content stream directly instead of copying it into memory, while an
                // object of exactly that size is still buffered.
                if (objectMeta.ContentLength > 5 * 1024 * 1024)//大于5M
                {
                    Aliyun.OSS.GetObjectRequest obj = new Aliyun.OSS.GetObjectRequest(this.ClientInfo.RootFoler, fullPath);
                    var ossObj = ossClient.GetObject(obj);
                    return ossObj.Content;
                }

                // Smaller objects are copied fully into memory by the SDK overload that writes
                // into the given stream.
                MemoryStream sm = new MemoryStream();
                ossClient.GetObject(new Aliyun.OSS.GetObjectRequest(this.ClientInfo.RootFoler, fullPath), sm);
                // The copy leaves the position at the end, so it is rewound for the caller to read
                // from the start.
                sm.Position = 0;
                return sm;
            }
            catch (Aliyun.OSS.Common.OssException ex)
            {
                LogEx.LogError(new Exception("AliyunOssClient.DownLoad(string remoteFolder, string remoteName).Error.OssException", ex));
                this.IsError = true;
                throw;
            }
            catch (Exception e)
            {
                LogEx.LogError(new Exception("AliyunOssClient.DownLoad(string remoteFolder, string remoteName).Error", e));
                this.IsError = true;
                throw;
            }
        }

        /// <summary>
        /// Same size-based choice of stream as DownLoad, with the size, ETag and modification time
        /// taken from the one metadata request.
        /// </summary>
        public Tuple<Stream, FileMetaData> DownLoadAndGetMetadata(string remoteFolder, string remoteName)
        {
            string fullPath = string.Empty;
            try
            {
                fullPath = CombineAliyunOssPath(remoteFolder, remoteName);
                fullPath = getPath(fullPath);
                if (false == FileExists(fullPath))
                {
                    throw new Exception(string.Format(C.R("文件{0}不存在"), fullPath));
                }
                var objectMeta = ossClient.GetObjectMetadata(this.ClientInfo.RootFoler, fullPath);
                var metadata = new FileMetaData()
                {
                    LastModifiedTime = objectMeta.LastModified,
                    Size = objectMeta.ContentLength,
                    ETag = objectMeta.ETag,
                };
                if (objectMeta.ContentLength > 5 * 1024 * 1024)//大于5M
                {
                    Aliyun.OSS.GetObjectRequest obj = new Aliyun.OSS.GetObjectRequest(this.ClientInfo.RootFoler, fullPath);
                    var ossObj = ossClient.GetObject(obj);
                    return new Tuple<Stream, FileMetaData>(ossObj.Content, metadata);
                }
                else
                {
                    MemoryStream sm = new MemoryStream();
                    ossClient.GetObject(new Aliyun.OSS.GetObjectRequest(this.ClientInfo.RootFoler, fullPath), sm);
                    sm.Position = 0;
                    return new Tuple<Stream, FileMetaData>(sm, metadata);
                }
            }
            catch (Aliyun.OSS.Common.OssException ex)
            {
                LogEx.LogError(new Exception("AliyunOssClient.DownLoad(string remoteFolder, string remoteName).Error.OssException", ex));
                this.IsError = true;
                throw;
            }
            catch (Exception e)
            {
                LogEx.LogError(new Exception("AliyunOssClient.DownLoad(string remoteFolder, string remoteName).Error", e));
                this.IsError = true;
                throw;
            }
        }

        public bool DownLoad(string remoteFolder, string remoteName, string localFolder)
        {
            try
            {
                // Disposing the downloaded stream here also releases the response stream used for
                // objects above the size limit.
                using (Stream content = DownLoad(remoteFolder, remoteName))
                {
                    // The local file is named after remoteName, not the normalized key, and
                    // FileMode.Create overwrites an existing file.
                    using (FileStream fs = File.Open(CombineLocalPath(localFolder, remoteName), FileMode.Create))
                    {
                        int bufferLen = 4 * 1024;
                        byte[] buffer = new byte[bufferLen];
                        // Copies until Read returns 0; that last pass writes zero bytes and then
                        // ends the loop.
                        do
                        {
                            bufferLen = content.Read(buffer, 0, bufferLen);
                            fs.Write(buffer, 0, bufferLen);
                        } while (bufferLen != 0);
                    }
                }
                return true;
            }
            catch (Aliyun.OSS.Common.OssException ex)
            {
                LogEx.LogError(new Exception("AliyunOssClient.DownLoad(string remoteFolder, string remoteName, string localPath).Error.OssException", ex));
                this.IsError = true;
                throw;
            }
            catch (Exception e)
            {
                LogEx.LogError(new Exception("AliyunOssClient.DownLoad(string remoteFolder, string remoteName, string localPath).Error", e));
                this.IsError = true;
                throw;
            }
        }

        public FileStruct[] GetFiles(string dir)
        {
            try
            {
                List<FileStruct> list = new List<FileStruct>();
                // Lists by key prefix in a single request, so at most 1000 keys come back and keys
                // in nested levels are included as well; for example dir "Img" gives prefix
                // "img/".
                Aliyun.OSS.ListObjectsRequest req = new Aliyun.OSS.ListObjectsRequest(this.ClientInfo.RootFoler)
                {
                    Prefix = getPath(dir) + "/",
                    MaxKeys = 1000
                };
                foreach (var obj in ossClient.ListObjects(req).ObjectSummaries)
                {
                    // Classifies each key by its last segment and picks the name to show.
                    var type = isDir(obj.Key.Trim());
                    list.Add(new FileStruct
                    {
                        Name = type.v2,
                        IsDirectory = type.v1,
                        Owner = obj.Owner.DisplayName.Trim(),
                        CreateTime = obj.LastModified
                    });
                }
                return list.ToArray();
            }
            catch (Aliyun.OSS.Common.OssException ex)
            {
                LogEx.LogError(new Exception("AliyunOssClient.GetFiles.OssException.Error", ex));
                this.IsError = true;
                throw ex;
            }
            catch (Exception e)
            {
                LogEx.LogError(new Exception("AliyunOssClient.GetFiles.Error", e));
                this.IsError = true;
                throw e;
            }
        }

        public bool UpLoad(Stream fileStream, string remoteName, string remoteFolder)
        {
            try
            {
                // A seekable stream is rewound so content already read by the caller is still
                // uploaded; a non-seekable one uploads from its current position.
                if (fileStream.CanSeek)
                {
                    fileStream.Position = 0;
                }

                string fullPath = CombineAliyunOssPath(remoteFolder, remoteName);
                fullPath = getPath(fullPath);
                var result = ossClient.PutObject(this.ClientInfo.RootFoler, fullPath, fileStream);
                // A status other than 200 returns false without logging or setting IsError.
                return HttpStatusCode.OK == result.HttpStatusCode;
            }
            catch (Exception e)
            {
                LogEx.LogError(new Exception("AliyunOssClient.UpLoad(Stream fileStream, string remoteName, string remoteFolder).Error", e));
                this.IsError = true;
                throw e;
            }
        }

        public bool UpLoad(string localFilePath, string remoteName, string remoteFolder)
        {
            try
            {
                string fullPath = CombineAliyunOssPath(remoteFolder, remoteName);
                fullPath = getPath(fullPath);
                // The SDK reads the local file itself; the key is normalized just as for the
                // stream overload.
                var result = ossClient.PutObject(this.ClientInfo.RootFoler, fullPath, localFilePath);
                return HttpStatusCode.OK == result.HttpStatusCode;
            }
            catch (Exception e)
            {
                LogEx.LogError(new Exception("AliyunOssClient.UpLoad(string localFilePath, string remoteName, string remoteFolder).Error", e));
                this.IsError = true;
                throw e;
            }
        }

        protected override void Connect(bool isReConnection)
        {
            // ClientInfo.Ip serves as the OSS endpoint, and UserName and PassWord as the access
            // key id and secret.
            ossClient = new Aliyun.OSS.OssClient(this.ClientInfo.Ip, this.ClientInfo.UserName, this.ClientInfo.PassWord);
        }

        protected override void Disconnect()
        {
            // Only drops the reference, so any later operation fails until Connect runs again.
            ossClient = null;
        }

        public void Dispose()
        {
            RelaseDispose();
        }

        public bool IsConnected()
        {
            // Reports the result of KeepAlive, which makes no network check, so this is true even
            // after Disconnect.
            return KeepAlive();
        }

        protected override bool KeepAlive()
        {
            return true;
        }

        /// <summary>
        /// OSS keys have no real directories, so this reports true for any path.
        /// </summary>
        public bool DirectoryExists(string dir)
        {
            return true;
        }

        /// <summary>
        /// Normalizes the path itself, so callers may pass mixed case or backslashes; Delete and
        /// both DownLoad methods use it as their existence check.
        /// </summary>
        public bool FileExists(string filePath)
        {
            filePath = getPath(filePath);
            return ossClient.DoesObjectExist(this.ClientInfo.RootFoler, filePath);
        }

        /// <summary>
        /// Splits on both slash kinds, drops empty segments and rejoins with "/", so
        /// "\Reports//Q1\A.PDF" becomes "reports/q1/a.pdf" with no leading or trailing separator.
        /// </summary>
        private string getPath(string fullPath)
        {
            //path与其他的服务器不一样 自己计算分割出childPath来
            var filePathes = fullPath.ToLower().Split("\\/".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
            return string.Join("/", filePathes);
        }

        /// <summary>
        /// Returns v1 true for a directory and v2 as the name; a dot after the first character of
        /// the last segment marks a file, so "img/logo.png" gives (false, "logo.png").
        /// </summary>
        private ComboxClass<bool, string> isDir(string fullPath)
        {
            //path与其他的服务器不一样 自己计算分割出childPath来
            var filePathes = fullPath.ToLower().Split("\\/".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
            if (filePathes != null && filePathes.Length > 0)
            {
                // Only the last segment is tested, so "img/v1.2/" counts as a file named "v1.2".
                string lastPath = filePathes[filePathes.Length - 1];
                // A leading dot gives index 0, so ".hidden" is treated as a directory.
                if (lastPath.LastIndexOf(".") > 0)
                {
                    return new ComboxClass<bool, string>
                    {
                        v1 = false,
                        v2 = lastPath
                    };
                }
                else
                {
                    // Directories return the key as passed in, not lowercased or split, so
                    // "Img/Sub/" stays "Img/Sub/".
                    return new ComboxClass<bool, string>
                    {
                        v1 = true,
                        v2 = fullPath
                    };
                }
            }
            else
            {
                // Reached only when the key holds nothing but separators, because Split with
                // RemoveEmptyEntries never returns null.
                return new ComboxClass<bool, string>
                {
                    v1 = true,
                    v2 = fullPath
                };
            }
        }

        public void Rename(string srcFullPath, string destFullPath)
        {
            throw new NotImplementedException(C.R("该方法还未实现无法调用"));
        }
    }
}
