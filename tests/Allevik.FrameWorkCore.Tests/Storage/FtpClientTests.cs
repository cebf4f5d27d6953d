/*
 * Runs the file client against the default file server from configuration. It covers a full round
 * trip on an AllevikFtp instance in a new folder, the static helpers in the temp folder, refusal
 * of names and content by extension, and failures on a wrong password or an untrusted TLS
 * certificate. Folder and file names take a new Guid, so separate runs do not touch each other's
 * files. The last theory swaps the DefaultFTP setting through DefaultFtpSetting, which puts the
 * old value back on dispose, and checks how a URL setting is split.
 */
using System;
using System.IO;
using System.Text;
using Allevik.FrameWorkCore.FileEx;
using Allevik.FrameWorkCore.FileEx.AllevikFile;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Storage
{
    [Collection("host")]
    public class FtpClientTests
    {
        /// <summary>
        /// 13 bytes; meta.Size is compared with this length.
        /// </summary>
        private static readonly byte[] Content = Encoding.UTF8.GetBytes("hello storage");

        public FtpClientTests(HostFixture fixture)
        {
            // Opens a work context for every test before any storage call; the returned context is
            // not kept.
            fixture.BeginRequest();
        }

        [Fact]
        public void Ftp_client_uploads_downloads_and_manages_files()
        {
            var info = FtpInfo.GetDefault();
            Assert.Equal(FileClientType.Ftp, info.ClientType);
            // The folder does not exist before the upload, so UpLoad must create it to return
            // true.
            var dir = "Temp/t" + Guid.NewGuid().ToString("N");
            var local = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "b.txt");
            using (var ftp = new AllevikFtp(info))
            {
                Assert.True(ftp.UpLoad(new MemoryStream(Content), "a.txt", dir));
                Assert.True(ftp.FileExists(dir + "/a.txt"));
                Assert.Equal(Content, ftp.ConvertToByte(ftp.DownLoad(dir + "/a.txt")));
                // Besides the bytes, DownLoadBytes reports their size and a non-empty ETag.
                Assert.Equal(Content, ftp.DownLoadBytes(dir + "/a.txt", out FileMetaData meta));
                Assert.Equal(Content.Length, meta.Size);
                Assert.False(string.IsNullOrEmpty(meta.ETag));
                // The local folder under the temp path is not created here, so DownLoad must
                // create it before writing the file.
                Assert.True(ftp.DownLoad(dir + "/a.txt", local));
                Assert.Equal(Content, File.ReadAllBytes(local));

                Assert.True(ftp.CreateFolder(dir + "/sub"));
                Assert.True(ftp.DirectoryExists(dir + "/sub"));
                // Rename returns nothing; the listing below shows that it took effect.
                ftp.Rename(dir + "/a.txt", dir + "/c.txt");
                var files = ftp.GetFiles(dir);
                // A year after 2000 shows the listing parsed a real timestamp, not a default
                // value.
                Assert.Contains(files, f => f.Name == "c.txt" && !f.IsDirectory && f.CreateTime.Year > 2000);
                Assert.Contains(files, f => f.Name == "sub" && f.IsDirectory);
                // Delete returns true for a file that exists. The client method throws for a
                // missing one, whereas StaticDelete does not.
                Assert.True(ftp.Delete(dir + "/c.txt"));
                Assert.False(ftp.FileExists(dir + "/c.txt"));
            }
        }

        [Fact]
        public void Static_methods_use_the_default_file_server()
        {
            var name = Guid.NewGuid().ToString("N") + ".txt";
            var path = AllevikFtp.TempFilePath + "/" + name;
            // The target subfolder "moved" is not created here, so MoveFile returning true means
            // the move creates it.
            var moved = AllevikFtp.TempFilePath + "/moved/" + name;
            AllevikFtp.StaticUpload(FtpInfo.GetDefault(), new MemoryStream(Content), name, AllevikFtp.TempFilePath);
            Assert.Equal(Content, AllevikFtp.StaticDownLoadBytes(FtpInfo.GetDefault(), path));
            using (var stream = AllevikFtp.StaticDownLoadStream(FtpInfo.GetDefault(), path))
            {
                Assert.Equal(Content, OperImage.GetFileAllBytes(stream));
            }
            Assert.True(AllevikFtp.MoveFile(FtpInfo.GetDefault(), path, moved));
            // An empty path gives an empty array instead of an exception.
            Assert.Empty(AllevikFtp.StaticDownLoadBytes(FtpInfo.GetDefault(), ""));
            AllevikFtp.StaticDelete(FtpInfo.GetDefault(), moved);
            using (var ftp = new AllevikFtp(FtpInfo.GetDefault()))
            {
                Assert.False(ftp.FileExists(path));
                Assert.False(ftp.FileExists(moved));
            }
            // Deleting a file that is not there does nothing.
            AllevikFtp.StaticDelete(FtpInfo.GetDefault(), moved);
        }

        [Theory]
        [InlineData("run.exe")]
        [InlineData("noextension")]
        public void Upload_refuses_names_off_the_white_list(string name)
        {
            using (var ftp = new AllevikFtp(FtpInfo.GetDefault()))
            {
                // Both a name with a non-listed extension and a name with no extension throw, and
                // nothing is left on the server.
                Assert.ThrowsAny<Exception>(() => ftp.UpLoad(new MemoryStream(Content), name, AllevikFtp.TempFilePath));
                Assert.False(ftp.FileExists(AllevikFtp.TempFilePath + "/" + name));
            }
        }

        [Fact]
        public void Upload_refuses_content_that_does_not_match_the_extension()
        {
            var name = Guid.NewGuid().ToString("N") + ".png";
            using (var ftp = new AllevikFtp(FtpInfo.GetDefault()))
            {
                // The name ends in .png but the bytes are plain text, so the upload is refused
                // because the content does not match the extension.
                Assert.ThrowsAny<Exception>(() => ftp.UpLoad(new MemoryStream(Content), name, AllevikFtp.TempFilePath));
                Assert.False(ftp.FileExists(AllevikFtp.TempFilePath + "/" + name));
            }
        }

        [Fact]
        public void Deleting_a_missing_file_through_the_client_throws()
        {
            using (var ftp = new AllevikFtp(FtpInfo.GetDefault()))
            {
                Assert.ThrowsAny<Exception>(() => ftp.Delete(AllevikFtp.TempFilePath + "/missing-" + Guid.NewGuid().ToString("N") + ".txt"));
            }
        }

        [Fact]
        public void Wrong_password_gives_an_authentication_error()
        {
            var info = FtpInfo.GetDefault();
            info.PassWord = "wrong-password";
            // The constructor connects and logs in, so a bad password fails at construction with
            // an AuthenticationException.
            Assert.Throws<System.Security.Authentication.AuthenticationException>(() => new AllevikFtp(info));
        }

        [Fact]
        public void Ftps_refuses_a_certificate_that_does_not_validate()
        {
            // The FTP service offers AUTH TLS with a self-signed certificate.
            var info = FtpInfo.GetDefault();
            info.ClientType = FileClientType.Ftps;
            // Ftps with Tsl asks for TLS, and the certificate check makes construction fail with a
            // message that mentions the certificate.
            info.SslTslNone = SslTslNone.Tsl;
            var ex = Assert.ThrowsAny<Exception>(() => new AllevikFtp(info));
            Assert.Contains("certificate", ex.Message);
        }

        /// <summary>
        /// The setting is a URL, a comma, then bucket|ak|sk|type. The URL gives the host and port,
        /// https selects Tsl and http None, the bucket goes into RootFoler, and the last part picks
        /// the client type.
        /// </summary>
        [Theory]
        [InlineData("http://127.0.0.1:4569,allevik|ak|sk|S3", FileClientType.S3, SslTslNone.None)]
        [InlineData("https://127.0.0.1:4569,allevik|ak|sk|S3", FileClientType.S3, SslTslNone.Tsl)]
        [InlineData("https://127.0.0.1:4569,allevik|ak|sk|MinioStorage", FileClientType.MinioStorage, SslTslNone.Tsl)]
        public void Default_setting_with_a_url_gives_host_port_bucket_and_tls(string setting, FileClientType type, SslTslNone tls)
        {
            // Swaps the Lazy behind FtpInfo for this setting until the end of the block.
            using (new DefaultFtpSetting(setting))
            {
                var info = FtpInfo.GetDefault();
                Assert.Equal(type, info.ClientType);
                Assert.Equal("127.0.0.1", info.Ip);
                Assert.Equal(4569, info.Port);
                Assert.Equal("allevik", info.RootFoler);
                Assert.Equal(tls, info.SslTslNone);
            }
        }
    }
}
