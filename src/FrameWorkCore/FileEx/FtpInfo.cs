/*
 * Builds a connection description for a file-storage client from one pipe-separated setting, and
 * holds the FTP address derived from it. GetDefault reads the "DefaultFTP" app setting once
 * through a lazy cache and tries to decrypt it. If the result is empty it uses a built-in string
 * instead, then splits the value into host, optional root folder, port, credentials, client type
 * and key file. FixS3ClientSchema runs last, so S3 and Minio entries keep only a host name plus a
 * TLS flag. Setting FtpServerIP is the only way FtpURI gets a value.
 */
using System;
using System.Linq;
using Allevik.FrameWorkCore.FileEx.AllevikFile;

namespace Allevik.FrameWorkCore.FileEx
{
    /// <summary>
    /// Ftp信息
    /// </summary>
    public class FtpInfo : ClientInfo
    {
        /// <summary>
        /// The setting is read and decrypted once per process. ExecutionAndPublication makes
        /// concurrent first callers share a single evaluation, and later changes to the setting are
        /// not seen.
        /// </summary>
        static Lazy<string> _defaultFtpInfo = new Lazy<string>(() =>
        {
            var ftpinfo = Allevik.Framework.Core.StandardLib.InternalIOC.StandardToolFactory.ToolInstanst.GetAppSetting("DefaultFTP");
            Encrypt.SaltEncrypt.TrySaltDecrypt(ftpinfo, out ftpinfo);
            return ftpinfo;
        } , System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

        public static FtpInfo GetDefault()
        {
            string str = _defaultFtpInfo.Value;
            if(string.IsNullOrEmpty(str))
            {
                str = "oss-cn-hangzhou.aliyuncs.com,example-bucket|YOUR_ACCESS_KEY_ID|YOUR_ACCESS_KEY_SECRET|AliyunOss";
            }
            // Layout is host[:port][,rootFolder]|user|password[|clientType[|privateKeyFile]].
            // Empty parts are dropped before indexing, so an empty field shifts the later ones.
            // Fewer than three parts throws IndexOutOfRangeException at infos[2].
            var infos = str.Split("|".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
            string ip = infos[0];
            int port = 0;
            string rootFoler = "";
            if(ip.Contains(","))
            {
                var strItems = ip.Split(",".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
                ip = strItems[0];
                rootFoler = strItems[1];
            }
            Uri tmpFtpUri = null;
            // For an http or https address the scheme and host are kept, and the port comes from
            // the URI, which supplies 80 or 443 when none is written.
            if((ip.StartsWith("http://",StringComparison.OrdinalIgnoreCase) || (ip.StartsWith("https://", StringComparison.OrdinalIgnoreCase))) && 
               Uri.TryCreate(ip, UriKind.Absolute, out tmpFtpUri) && !String.IsNullOrEmpty(tmpFtpUri.Host))
            {
                ip = tmpFtpUri.Scheme + "://" + tmpFtpUri.Host;
                port = tmpFtpUri.Port;
            }
            else
            {
                // For a plain host, "myhost:2121" gives port 2121. A non-numeric port leaves 0
                // because TryParse fails, and no colon means port 21.
                if(ip.Contains(":"))
                {
                    var ipItems = ip.Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    ip = ipItems[0];
                    int.TryParse(ipItems[1], out port);
                }
                else
                {
                    port = 21;
                }
            }
            // Both credential property pairs receive the same values, and assigning FtpServerIP as
            // "host:port" also builds FtpURI.
            FtpInfo ftpInfo = new FtpInfo {
                PassWord = infos[2],
                FtpPassword = infos[2],
                UserName = infos[1],
                FtpUserID = infos[1],
                Ip = ip,
                Port = port,
                RootFoler = rootFoler,
                FtpServerIP = $"{ip}:{port}"
            };
            if( infos.Length >= 4 )
            {
                ftpInfo.ClientType = FielClientTypeParser.Parser(infos[3]);
            }
            // A fifth part marks key-based login and is stored as the key file path.
            if( infos.Length >= 5 )
            {
                ftpInfo.IsPrivateKeyValid = true;
                ftpInfo.PrivateKeyFile = infos[4];
            }
            FixS3ClientSchema(ftpInfo);
            return ftpInfo;
        }

        /// <summary>
        /// S3 and Minio addresses given as an http or https URL are reduced to the bare host, with
        /// TLS on for https and off for http.
        /// </summary>
        public static void FixS3ClientSchema(FtpInfo ftpInfo)
        {
            Uri s3Uri = null;
            // Only an address that parses as an absolute URI is changed; otherwise Ip and
            // SslTslNone keep their values.
            if(ftpInfo.ClientType == FileClientType.S3 && ftpInfo.Ip.Contains("http") &&
                  Uri.TryCreate(ftpInfo.Ip, UriKind.Absolute, out s3Uri))
            {
                ftpInfo.Ip = s3Uri.Host;
                ftpInfo.SslTslNone = s3Uri.Scheme == Uri.UriSchemeHttps ? SslTslNone.Tsl : SslTslNone.None;
            }
            if(ftpInfo.ClientType == FileClientType.MinioStorage)
            {
                if(ftpInfo.Ip.Contains("https") || ftpInfo.Ip.Contains("http"))
                {
                    Uri tmpUrl = null;
                    if(Uri.TryCreate(ftpInfo.Ip, UriKind.Absolute, out tmpUrl))
                    {
                        ftpInfo.Ip = tmpUrl.Host;
                        ftpInfo.SslTslNone = tmpUrl.Scheme == Uri.UriSchemeHttps ? SslTslNone.Tsl : SslTslNone.None;
                    }
                }
            }
        }

        public string Alias { get; set; }

        string _FtpServerIP;
        /// <summary>
        /// FTP服务器地址
        /// </summary>
        public string FtpServerIP
        {
            get { return _FtpServerIP; }
            set
            {
                if(!string.IsNullOrEmpty(value))
                {
                    _FtpServerIP = value;
                    _FtpURI = new Uri("ftp://" + value + "/");
                }
                else
                {
                    throw new Exception("IP地址为空！");
                }
            }
        }
        /// <summary>
        /// ftp登录用户
        /// </summary>
        public string FtpUserID { get; set; }
        /// <summary>
        /// ftp登录密码
        /// </summary>
        public string FtpPassword { get; set; }
        /// <summary>
        /// Ftp地址
        /// </summary>
        private Uri _FtpURI;

        public Uri FtpURI
        {
            get { return _FtpURI; }
        }

        public static string TempFtpFolder = "temp_ftp_folder";
    }
}
