/*
 * Base class for the file clients that validates and normalises the connection settings, builds
 * remote and local paths, and decides at release time whether a connection is kept or closed. The
 * constructor rejects an empty host and, for every type except AliyunOss, splits a "host:port"
 * value into Ip and Port on the shared ClientInfo. Subclasses supply Charset, Connect, Disconnect
 * and KeepAlive, and set IsError when an operation fails. RelaseDispose reads IsError and
 * KeepAlive to choose between handing the client back to AllevikFileFactory and disconnecting it.
 */
using System;
using System.IO;
using System.Text;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.WebUI;

namespace Allevik.FrameWorkCore.FileEx.AllevikFile
{
    internal abstract class AllevikFileClientBase
    {
        /// <summary>
        /// Settings passed to the constructor; the constructor may already have rewritten the Ip
        /// and Port in this same object.
        /// </summary>
        private ClientInfo _clientInfo;

        protected abstract Encoding Charset { get; }
        protected abstract void Connect(bool isReConnection);
        protected abstract void Disconnect();
        protected abstract bool KeepAlive();


        protected ClientInfo ClientInfo
        {
            get { return this._clientInfo; }
        }


        /// <summary>
        /// Set by subclasses when a call fails; while true, RelaseDispose disconnects instead of
        /// returning the client to the pool.
        /// </summary>
        public bool IsError { get; set; }


        /// <summary>
        /// The ClientInfo is changed in place, so the caller's object sees the split Ip and Port
        /// afterwards.
        /// </summary>
        public AllevikFileClientBase(ClientInfo client)
        {
            if (string.IsNullOrEmpty(client.Ip))
            {
                var e1 = C.R("ftp Ip 为空，请检查ftp的配置");
                LogEx.LogInfo(e1);
                throw new Exception(e1);
            }

            if (client.ClientType != FileClientType.AliyunOss && client.Ip.Contains(":"))
            {
                var arr = client.Ip.Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                client.Ip = arr[0];
                if (arr.Length > 1)
                {
                    var port = 0;
                    if (int.TryParse(arr[1], out port))
                    {
                        client.Port = port;
                    }
                }
            }

            _clientInfo = client;
        }


        protected string CombineFtpPath(string folder, string fileName)
        {
            // Backslashes become forward slashes and a null folder becomes empty before the shared
            // combine logic runs.
            folder = (folder?.Replace("\\", "/") ?? string.Empty);
            return CombineBasePath(folder, fileName, FileClientType.Ftp);
        }

        protected string CombineAliyunOssPath(string forlder, string fileName)
        {
            return CombineBasePath( forlder,  fileName, FileClientType.AliyunOss);
        }

        /// <summary>
        /// The separator is "/" for every type except LocalDir, which uses the platform separator.
        /// Both parts empty gives "", and an empty folder returns fileName unchanged. Otherwise the
        /// folder gets a trailing separator, FTP folders also get a leading one, and one leading
        /// separator is cut from fileName. For example ("a/b", "/x.txt", Ftp) gives "/a/b/x.txt".
        /// </summary>
        public static string CombineBasePath(string forlder, string fileName, FileClientType clientType)
        {
            var newPath = string.Empty;
            try
            {
                var dirChar = Path.DirectorySeparatorChar.ToString();
                if (clientType != FileClientType.LocalDir)
                {
                    dirChar = "/";
                }

                if (string.IsNullOrEmpty(forlder) && string.IsNullOrEmpty(fileName))
                {
                    newPath = string.Empty;
                    return newPath;
                }

                if (string.IsNullOrEmpty(forlder))
                {
                    newPath = fileName;
                    return newPath;
                }

                if (!forlder.EndsWith(dirChar))
                {
                    forlder += dirChar;
                }

                if (clientType == FileClientType.Ftp && !forlder.StartsWith(dirChar))
                {
                    forlder = dirChar + forlder;
                }

                if (fileName.StartsWith(dirChar))
                {
                    fileName = fileName.Substring(dirChar.Length, fileName.Length - dirChar.Length);
                }

                newPath = $"{forlder}{fileName}";
                return newPath;
            }
            finally
            {
                // Runs on every return, and it logs the parameters after they have been adjusted,
                // not as they were passed in.
                LogEx.LogInfo(
                    $"CombineBasePath方法参数:forlder:{forlder},fileName:{fileName},clientType:{clientType};返回值：newPath:{newPath}");
            }
        }

        protected string CombineLocalPath(string folder, string fileName)
        {
            return CombineBasePath(folder, fileName, FileClientType.LocalDir);
        }

        /// <summary>
        /// When pooling is on and the client is healthy and still connected, it goes back to the
        /// factory. When pooling is off, or the client is flagged or dropped, it is disconnected.
        /// </summary>
        protected void RelaseDispose()
        {
            if (this.ClientInfo.UseConnectPool)
            {
                if (!IsError && KeepAlive())
                {
                    AllevikFileFactory.DisposeClient(this as IAllevikFileClient, ClientInfo);
                }
                else
                {
                    Disconnect();
                }
            }
            else
            {
                Disconnect();
            }
        }
    }
}
