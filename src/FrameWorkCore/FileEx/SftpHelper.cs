/*
 * Wraps an SSH.NET SftpClient for single remote file operations. The constructor parses the host
 * and chooses password-only login or key-based login with optional password fallbacks. It creates
 * the client without connecting. Each upload, move, delete, listing, existence, directory and
 * download method calls Connect, performs one SFTP call and then calls Disconnect, so no session
 * is kept between calls. Connect only connects when not already connected. Failures are rethrown
 * as a plain Exception carrying an operation-specific prefix and only the original message, not
 * the original exception object.
 */
using Renci.SshNet;
using Renci.SshNet.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Allevik.FrameWorkCore.FileEx
{
    /// <summary>
    /// Sftp客户端
    /// </summary>
    public class SftpHelper
    {
        /// <summary>
        /// Created once in the constructor and reused by every call. It is never reassigned, so one
        /// helper instance serves a single host and login.
        /// </summary>
        private SftpClient sftp;

        /// <summary>
        /// 程序是否已经连接到Ftp服务器
        /// </summary>
        public bool Connected
        {
            get
            {
                // Reflects the client's live state; Connect and Disconnect use it to skip
                // redundant calls.
                return sftp.IsConnected;
            }
        }


        /// <summary>
        /// 初始化Sftp客户端
        /// </summary>
        /// <param name="host">IP地址,如果为域名，需先行解析。非默认端口格式（IP:端口或域名:端口）</param>
        /// <param name="user">登录用户名</param>
        /// <param name="pwd">登录密码</param>
        /// <param name="ppk">私钥文件物理路径:一般放在bin文件夹下面！</param>
        public SftpHelper(string host, string user, string pwd, string ppk = "")
        {
            // "myhost:2222" gives port 2222, and no colon gives 22. A non-numeric port makes
            // int.Parse throw FormatException from the constructor, and that exception is not
            // wrapped.
            string[] ipinfos = host.Split(':');
            string ip = ipinfos[0];
            int port = 22;
            if (ipinfos.Length > 1)
                port = int.Parse(ipinfos[1]);
            //如果私匙证书为空则为基于密码的认证方式
            if (string.IsNullOrEmpty(ppk))
            {
                // Uses password-only login when no key path is given. The keep-alive and timeout
                // settings below apply only to the key-based branch.
                sftp = new SftpClient(ip, port, user, pwd);
            }
            else
            {
                List<AuthenticationMethod> authenticationMethods = new List<AuthenticationMethod>();
                // With both a key file and a password, the password and keyboard-interactive
                // methods are added to the list ahead of the key method.
                if (!string.IsNullOrEmpty(pwd))
                {
                    KeyboardInteractiveAuthenticationMethod kauth = new KeyboardInteractiveAuthenticationMethod(user);
                    // Answers only prompts whose text is exactly "Password: ", ignoring case; any
                    // other prompt gets no response.
                    kauth.AuthenticationPrompt += new EventHandler<Renci.SshNet.Common.AuthenticationPromptEventArgs>((senderObject, eventArgs) =>
                    {
                        foreach (Renci.SshNet.Common.AuthenticationPrompt prompt in eventArgs.Prompts)
                        {
                            if (prompt.Request.Equals("Password: ", StringComparison.InvariantCultureIgnoreCase))
                            {
                                prompt.Response = pwd;
                            }
                        }
                    });
                    authenticationMethods.Add(new PasswordAuthenticationMethod(user, pwd));
                    authenticationMethods.Add(kauth);
                }
                // The key file is read fully into memory and parsed from a MemoryStream, so its
                // file handle is closed before any connection. A relative path resolves against
                // the process's current directory, and a missing file throws from the constructor.
                FileStream fs = new FileStream(ppk, FileMode.Open, FileAccess.Read, FileShare.Read);
                byte[] privatekeyByte = new byte[fs.Length];
                fs.Read(privatekeyByte, 0, privatekeyByte.Length);
                fs.Close();
                fs.Dispose();
                PrivateKeyFile privateKeyFile = new PrivateKeyFile(new MemoryStream(privatekeyByte));
                PrivateKeyFile[] privatekeyArray = { privateKeyFile };
                authenticationMethods.Add(new PrivateKeyAuthenticationMethod(user, privatekeyArray));

                ConnectionInfo conn = new ConnectionInfo(ip, port, user, authenticationMethods.ToArray());
                sftp = new SftpClient(conn);
                // Sets a 15-second keep-alive interval and a 15-second per-operation timeout.
                sftp.KeepAliveInterval = new TimeSpan(0, 0, 15); //保持长连接的时间间隔
                sftp.OperationTimeout = new TimeSpan(0, 0, 15); //操作超时时间
            }
        }

        /// <summary>
        /// 连接Ftp服务器
        /// </summary>
        public bool Connect()
        {
            try
            {
                // Returns true or throws; it never returns false, and calling it while connected
                // does nothing.
                if (!Connected)
                {
                    sftp.Connect();
                }
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("连接SFTP失败，原因：{0}", ex.Message));
            }
        }

        /// <summary>
        /// 断开Ftp服务器
        /// </summary>
        public void Disconnect()
        {
            try
            {
                // Only a connected client is disconnected, so calling this twice is harmless.
                if ((sftp != null) && Connected)
                {
                    sftp.Disconnect(); //断开连接
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("断开SFTP失败，原因：{0}", ex.Message));
            }
        }

        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="localPath">本机文件地址</param>
        /// <param name="remotePath">远程文件地址</param>
        public bool Put(string localPath, string remotePath)
        {
            bool success = false;
            try
            {
                // The local file is opened before connecting, so a missing local file fails
                // without touching the network. If the upload throws, Disconnect is skipped and
                // the session stays open; the next Connect then reuses it.
                using (FileStream fs = File.OpenRead(localPath))
                {
                    Connect();
                    sftp.UploadFile(fs, remotePath);//将指定的文件上传到服务器
                    Disconnect();//关闭连接
                    success = true;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("SFTP文件上传失败，原因：{0}", ex.Message));
            }
            return success;
        }

        /// <summary>
        /// 上传文件内容
        /// </summary>
        /// <param name="bytes">文件内容</param>
        /// <param name="remotePath">远程文件地址</param>
        /// <param name="encoding">指定时按文本写入所用的编码</param>
        public bool Put(byte[] bytes, string remotePath, Encoding encoding = null)
        {
            bool success = false;
            try
            {
                if (encoding == null)
                {
                    // Without an encoding, the bytes are uploaded unchanged.
                    Stream Fs = new MemoryStream(bytes);
                    Connect();
                    sftp.UploadFile(Fs, remotePath);//将指定的文件上传到服务器
                    Disconnect();//关闭连接
                    success = true;
                }
                else
                {
                    // With an encoding, the bytes are first decoded as Encoding.Default text
                    // (UTF-8 on .NET Core, the ANSI code page on .NET Framework) and rewritten in
                    // the given encoding. The remote file therefore holds converted text, not the
                    // original bytes.
                    string strout = System.Text.Encoding.Default.GetString(bytes);
                    Connect(); 
                    sftp.WriteAllText(remotePath, strout, encoding ?? System.Text.Encoding.Default);
                    Disconnect();//关闭连接
                    success = true;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("SFTP文件上传失败，原因：{0}", ex.Message));
            }
            return success;
        }

        /// <summary>
        /// 上传文件流
        /// </summary>
        /// <param name="stream">文件流</param>
        /// <param name="remotePath">远程文件地址</param>
        /// <param name="encoding">指定时按文本写入所用的编码</param>
        public bool PutStream(Stream stream, string remotePath, Encoding encoding = null)
        {
            bool success = false;
            try
            {
                if (encoding==null)
                {
                    // Uploads from the stream's current position to its end; the stream is not
                    // rewound or closed here.
                    Connect();
                    sftp.UploadFile(stream, remotePath);//将指定的文件上传到服务器
                    Disconnect();//关闭连接
                    success = true;
                }
                else
                {
                    Connect();
                    // The text branch reads the stream through a StreamReader, which assumes UTF-8
                    // unless a byte-order mark says otherwise, then writes the text in the given
                    // encoding.
                    string strout = new StreamReader(stream).ReadToEnd();
                    sftp.WriteAllText(remotePath, strout,encoding??System.Text.Encoding.Default);
                    Disconnect();//关闭连接
                    success = true;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("SFTP文件上传失败，原因：{0}", ex.Message));
            }
            return success;
        }

        /// <summary>
        /// 直接上传内容
        /// </summary>
        /// <param name="contents">文本内容</param>
        /// <param name="remotePath">远程文件地址</param>
        public bool PutContent(string contents, string remotePath,Encoding encoding=null)
        {
            bool success = false;
            try{
                Connect();
                // A null encoding falls back to Encoding.Default.
                sftp.WriteAllText(remotePath,contents,encoding??System.Text.Encoding.Default);
                Disconnect();
                success = true;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("SFTP文件上传失败，原因：{0}", ex.Message));
            }
            return success;
        }
        

        /// <summary>
        /// 移动远程文件
        /// </summary>
        /// <param name="oldRemotePath">原远程文件地址</param>
        /// <param name="newRemotePath">新远程文件地址</param>
        public bool Move(string oldRemotePath, string newRemotePath)
        {
            bool success = false;
            try
            {
                Connect();
                // Both paths are passed as given, with no leading slash added as in DirExist and
                // Mkdir.
                sftp.RenameFile(oldRemotePath, newRemotePath);
                Disconnect();
                success = true;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("SFTP文件移动失败，原因：{0}", ex.Message));
            }
            return success;
        }

        /// <summary>
        /// 删除SFTP文件
        /// </summary>
        /// <param name="remoteFile">SFTP文件地址</param>
        public bool Delete(string remoteFile)
        {
            bool success = false;
            try
            {
                Connect();
                sftp.Delete(remoteFile);
                Disconnect();
                success = true;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("SFTP文件删除失败，原因：{0}", ex.Message));
            }
            return success;
        }

        /// <summary>
        /// 获取SFTP文件列表
        /// </summary>
        /// <param name="remotePath">远程目录</param>
        /// <param name="fileSuffix">文件后缀</param>
        public System.Collections.ArrayList GetFileList(string remotePath, string fileSuffix)
        {
            try
            {
                Connect();
                // The whole listing is fetched before disconnecting, and filtering happens
                // locally.
                var listSftpFiles = sftp.ListDirectory(remotePath);
                Disconnect();

                System.Collections.ArrayList arrList = new System.Collections.ArrayList();
                foreach (var item in listSftpFiles)
                {
                    string strName = item.Name;
                    // Uses an ordinal, case-sensitive suffix match, and the name must be at least
                    // two characters longer than the suffix. With ".txt", "ab.txt" (6 > 5) is kept
                    // but "a.txt" (5 > 5) is not; with "txt", "a.txt" is kept. Directories are not
                    // excluded.
                    if (strName.Length > fileSuffix.Length + 1 && fileSuffix == strName.Substring(strName.Length - fileSuffix.Length))
                        arrList.Add(strName);
                }
                return arrList;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("SFTP文件列表获取失败，原因：{0}", ex.Message));
            }
        }

        /// <summary>
        /// 获取SFTP文件列表
        /// </summary>
        /// <param name="remotePath">远程目录</param>
        public System.Collections.ArrayList GetFileList(string remotePath)
        {
            try
            {
                Connect();
                // Uses the same listing and local filtering approach as the suffix overload.
                var listSftpFiles = sftp.ListDirectory(remotePath);
                Disconnect();

                System.Collections.ArrayList arrList = new System.Collections.ArrayList();
                foreach (var item in listSftpFiles)
                {
                    var name = item.Name;
                    // Skips names starting with a dot, including "." and ".." and hidden files
                    // like ".env", then keeps only non-directories, so "a.txt" is listed and
                    // subfolders are not.
                    if (name.Contains(".") && name.Split('.')[0].Length == 0)
                    {
                        continue;
                    }
                    if (!item.IsDirectory)
                    {
                        arrList.Add(name);
                    }
                }
                return arrList;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("SFTP文件列表获取失败，原因：{0}", ex.Message));
            }
        }

        /// <summary>
        /// 判断SFTP目录是否存在
        /// </summary>
        /// <param name="dirName">目录名称</param>
        public bool DirExist(string dirName)
        {
            bool flag = false;
            try
            {
                Connect();
                // The name is made absolute: "data/in" and "/data/in" both check "/data/in".
                flag = sftp.Exists("/" + dirName.TrimStart('/'));
                Disconnect();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("SFTP文件移动失败，原因：{0}", ex.Message));
            }
            return flag;
        }

        /// <summary>
        /// 创建SFTP目录
        /// </summary>
        /// <param name="dirName">目录名称</param>
        public void Mkdir(string dirName)
        {
            try
            {
                Connect();
                // Uses the same rooting as DirExist, so a relative name is created under the
                // server root.
                sftp.CreateDirectory("/" + dirName.TrimStart('/'));
                Disconnect();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("SFTP文件目录创建失败，原因：{0}", ex.Message));
            }
        }

        /// <summary>
        /// 从Sftp下载到Http服务端
        /// </summary>
        /// <param name="remotePath">远程文件地址</param>
        /// <param name="localPath">本机文件地址</param>
        public void Get(string remotePath, string localPath)
        {
            try
            {
                Connect();
                // The whole remote file is loaded into memory and the session is closed before the
                // local write. A failure writing the local file is reported with the same download
                // message.
                byte[] bytes = sftp.ReadAllBytes(remotePath);
                Disconnect();
                File.WriteAllBytes(localPath, bytes);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("SFTP文件获取失败，原因：{0}", ex.Message));
            }
        }

        
    }
}
