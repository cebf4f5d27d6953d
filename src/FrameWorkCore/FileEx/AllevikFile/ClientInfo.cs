/*
 * Describes one file-client connection: host, port, credentials, client type, root folder, TLS
 * mode, SFTP key settings, and timeouts in milliseconds that default to 30 seconds. ToString
 * leaves the password out, while Key includes it together with host, port, user and type.
 */
using System.Runtime.CompilerServices;

namespace Allevik.FrameWorkCore.FileEx.AllevikFile
{
    public class ClientInfo
    { 
        public string Ip { get; set; }

        public int Port { get; set; }

        public string UserName { get; set; }

        public string PassWord { get; set; }
        public FluentFTP.FtpDataConnectionType ConnectionType { get; set; } = FluentFTP.FtpDataConnectionType.PASV;

        /// <summary>
        /// QtSftpClient uses this value for both the SSH keep-alive interval and the operation
        /// timeout.
        /// </summary>
        public int SocketPollInterval = 30 * 1000;

        public int ConnectTimeout = 30 * 1000;

        public int ReadTimeout = 30 * 1000;
        public int DataConnectionConnectTimeout = 30 * 1000;
        public int DataConnectionReadTimeout = 30 * 1000;

        /// <summary>
        /// 是否使用连接池，一般用于ftp及等连接需要一定认证过程的服务器，不适用于minio,缠住，s3等
        /// </summary>
        public bool UseConnectPool { get; set; }
        
        /// <summary>
        /// ftp,minio,等等
        /// </summary>
        public FileClientType ClientType { get; set; }
      
        /// <summary>
        /// Prefixed to every remote path by QtSftpClient, and used as the bucket name by
        /// S3StorageClient.
        /// </summary>
        public string RootFoler { get; set; }

        public SslTslNone SslTslNone { get; set; }
        
        /// <summary>
        /// sftp独有的字段，表示使用秘钥文件进行认证
        /// </summary>
        public bool IsPrivateKeyValid { get; set; }

        
        /// <summary>
        /// sftp独有的字段，保存秘钥文件
        /// </summary>
        public string PrivateKeyFile { get; set; }

        public override string ToString()
        {
            return $"{Ip}_{Port}_{UserName}_{ClientType}_{SslTslNone}";
        }

        /// <summary>
        /// Two settings objects that differ only in password produce different keys.
        /// </summary>
        public string Key => $"{Ip}_{Port}_{UserName}_{PassWord}_{ClientType.ToString()}";

        public static ClientInfo GetDefault()
        {
            return FtpInfo.GetDefault();
        }
    }
}
