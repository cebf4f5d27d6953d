/*
 * Keeps a pool of idle file-transfer clients and reuses them. Callers get a client from
 * GetFtpClient or GetFtpDefaultClient and hand it back through DisposeClient, which files it under
 * its ClientInfo.Key with a timestamp instead of closing it. A later request for the same key
 * takes the earliest returned entry if it is still connected; otherwise it builds a new client
 * from the client type. A timer drops pooled entries that have been idle for over twenty minutes
 * or have lost their connection, and the root lock guards the shared dictionary on all three
 * paths.
 */
using Allevik.FrameWorkCore.Encrypt;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.Utility;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Allevik.FrameWorkCore.FileEx.AllevikFile
{
    internal class AllevikFileFactory
    {
        static readonly object root = new object();
        /// <summary>
        /// Maps a client key to its idle clients, each paired with the time it was returned. Index
        /// 0 holds the earliest returned entry.
        /// </summary>
        static readonly Dictionary<string, List<ComboxClass<DateTime, IAllevikFileClient>>> clients = new Dictionary<string,List<ComboxClass<DateTime, IAllevikFileClient>>>();
        /// <summary>
        /// A due time of 0 runs the first sweep with no delay.
        /// </summary>
        static readonly Timer timer = new Timer((o) =>
        {
            checkTimeOut();
        }, null, 0, 10000);// 10 秒定时检查

        public static IAllevikFileClient GetFtpClient(ClientInfo client)
        {
            return createInstance(client);
        }
        public static IAllevikFileClient GetFtpDefaultClient()
        {
            var client = ClientInfo.GetDefault();
            return createInstance(client);
        }
        private static IAllevikFileClient createInstance(ClientInfo client)
        {
            if (client == null)
            {
                throw new Exception("clientInfo is null");
            }
            if (string.IsNullOrEmpty(client.Ip))
            {
                throw new Exception("clientInfo Ip is null or Empty");
            }
            // The connection details go to the log only in salted-encrypted form.
            var args = SaltEncrypt.SaltEncryptString(client.ToString());
            LogEx.LogInfo("开始连接：clientInfo="+args);
            var key = client.Key;
            // Only the head of the list is tried. If the head is disconnected, it is discarded and
            // a new client is built, which leaves later entries for the next call or for the
            // sweep.
            if (clients.ContainsKey(key))
            {
                lock (root)
                {
                    if (clients.ContainsKey(key))
                    {
                        var listClient = clients[key];
                        // The list may be empty because other callers or the sweep took its
                        // entries. In that case the code falls through to build a new client.
                        if (listClient.Count > 0)
                        {
                            var returnClient = listClient[0].v2;
                            listClient.Remove(listClient[0]);
                            if (returnClient.IsConnected())
                            {
                                return returnClient;
                            }
                        }

                    }
                }
            }
            IAllevikFileClient client_ = null;
            // Ftp, Ftps, LocalDir, FileServer and any unlisted type all get a QtFtpClient. A new
            // client joins the pool only once it is passed to DisposeClient.
            switch (client.ClientType)
            {
                case FileClientType.Ftp:
                    client_ = new QtFtpClient(client);
                    break;
                case FileClientType.Ftps:
                    client_ = new QtFtpClient(client);
                    break;
                case FileClientType.Sftp:
                    client_ = new QtSftpClient(client);
                    break;
                case FileClientType.AliyunOss:
                    client_ = new AliyunOssClient(client);
                    break;
                case FileClientType.LocalDir:
                    client_ = new QtFtpClient(client);
                    break;
                case FileClientType.FileServer:
                    client_ = new QtFtpClient(client);
                    break;
                case FileClientType.MinioStorage:
                    client_ = new MinioStorageClient(client);
                    break;
                case FileClientType.S3:
                    client_ = new S3StorageClient(client);
                    break;
                default:
                    client_ = new QtFtpClient(client);
                    break;
            }
            return client_;
        }

        /// <summary>
        /// Returns a client to the pool rather than closing it. The ClientInfo must match the one
        /// the client was created with, or its key files the client under other settings.
        /// </summary>
        internal static void DisposeClient(IAllevikFileClient client,ClientInfo clientInfo)
        {
            var key = clientInfo.Key;
            lock (root)
            {
                if (!clients.ContainsKey(key))
                {
                    clients[key] = new List<ComboxClass<DateTime, IAllevikFileClient>>();
                }
                // The timestamp lets the sweep measure how long the client has sat idle.
                clients[key].Add(new ComboxClass<DateTime, IAllevikFileClient> { v1 = DateTime.Now, v2 = client });
            }
        }
        private static void checkTimeOut()
        {
            lock (root)
            {
                if (clients == null || clients.Count < 1) return;
                var keys = clients.Keys.ToArray();
                foreach (var key in keys)
                {
                    // 12000 * 100 ms is 1,200,000 ms, which is twenty minutes of idle time.
                    // IsConnected is called on every pooled client while the lock is held.
                    var destroyClient = from p in clients[key] where DateTime.Now.Subtract(p.v1).TotalMilliseconds > 12000 * 100 || (!p.v2.IsConnected()) select p;
                    // The matches are copied first, because removing items from a list while the
                    // query is still enumerating it would throw.
                    var destroyArray = destroyClient.ToArray();
                    foreach (var d in destroyArray)
                    {
                        clients[key].Remove(d);
                    }
                }
            }
        }
    }
}
