/*
 * Runs an upload, check, download and delete cycle against each storage backend the default file
 * setting can choose. It also checks SFTP folder operations and that the object-storage client
 * rejects folder calls. Each test swaps the setting with DefaultFtpSetting for the length of its
 * block, so FtpInfo.GetDefault inside the block reads the swapped value. File and folder names
 * carry a new GUID so runs do not collide.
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
    public class BackendTests
    {
        /// <summary>
        /// Payload for every round trip; the download asserts compare against these exact bytes and
        /// their length.
        /// </summary>
        private static readonly byte[] Content = Encoding.UTF8.GetBytes("hello backend");

        public BackendTests(HostFixture fixture)
        {
            fixture.BeginRequest();
        }

        /// <summary>
        /// Each setting string ends in a backend name, and the theory expects FtpInfo to report the
        /// matching FileClientType for it.
        /// </summary>
        public static readonly TheoryData<string, FileClientType> Settings = new TheoryData<string, FileClientType>
        {
            { "127.0.0.1:2222,/home/sftpuser|sftpuser|sftppass|Sftp", FileClientType.Sftp },
            { "http://127.0.0.1:4569,allevik|S3RVER|S3RVER|MinioStorage", FileClientType.MinioStorage },
            { "http://127.0.0.1:4569,allevik|S3RVER|S3RVER|S3", FileClientType.S3 },
            { "oss.aliyun.local,allevik|ak|sk|AliyunOss", FileClientType.AliyunOss },
        };

        [Theory]
        [MemberData(nameof(Settings))]
        public void Backend_chosen_by_the_setting_uploads_downloads_and_deletes(string setting, FileClientType type)
        {
            using (new DefaultFtpSetting(setting))
            {
                var info = FtpInfo.GetDefault();
                Assert.Equal(type, info.ClientType);
                var name = Guid.NewGuid().ToString("N") + ".txt";
                // Remote path in the form FileExists and the download calls take: the temp folder
                // and the file name joined with a forward slash.
                var path = AllevikFtp.TempFilePath + "/" + name;
                var localFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(localFolder);

                // The static upload takes folder and name separately; the instance client below is
                // opened only afterwards, to read the file back.
                AllevikFtp.StaticUpload(info, new MemoryStream(Content), name, AllevikFtp.TempFilePath);
                using (var ftp = new AllevikFtp(FtpInfo.GetDefault()))
                {
                    Assert.True(ftp.FileExists(path));
                    // The file is read back two ways: as bytes with metadata, then into the new
                    // local folder under the same name.
                    Assert.Equal(Content, ftp.DownLoadBytes(path, out FileMetaData meta));
                    Assert.Equal(Content.Length, meta.Size);
                    Assert.False(string.IsNullOrEmpty(meta.ETag));
                    Assert.True(ftp.DownLoad(AllevikFtp.TempFilePath, name, localFolder));
                    Assert.Equal(Content, File.ReadAllBytes(Path.Combine(localFolder, name)));
                }
                Assert.Equal(Content, AllevikFtp.StaticDownLoadBytes(FtpInfo.GetDefault(), path));
                // Deletes through the static call, then checks with a fresh client that the file
                // is gone for a new connection.
                AllevikFtp.StaticDelete(FtpInfo.GetDefault(), path);
                using (var ftp = new AllevikFtp(FtpInfo.GetDefault()))
                {
                    Assert.False(ftp.FileExists(path));
                }
            }
        }

        [Fact]
        public void Sftp_client_manages_folders_renames_and_lists()
        {
            using (new DefaultFtpSetting("127.0.0.1:2222,/home/sftpuser|sftpuser|sftppass|Sftp"))
            using (var ftp = new AllevikFtp(FtpInfo.GetDefault()))
            {
                // Relative folder under a new name, so the listing below holds only what this test
                // created: the renamed file and the subfolder, two entries.
                var dir = "Temp/t" + Guid.NewGuid().ToString("N");
                Assert.True(ftp.CreateFolder(dir + "/sub"));
                Assert.True(ftp.DirectoryExists(dir + "/sub"));
                Assert.True(ftp.UpLoad(new MemoryStream(Content), "a.txt", dir));
                ftp.Rename(dir + "/a.txt", dir + "/c.txt");
                var files = ftp.GetFiles(dir);
                Assert.Contains(files, f => f.Name == "c.txt" && !f.IsDirectory);
                Assert.Contains(files, f => f.Name == "sub" && f.IsDirectory);
                Assert.Equal(2, files.Length);
                Assert.True(ftp.Delete(dir + "/c.txt"));
                Assert.False(ftp.FileExists(dir + "/c.txt"));
            }
        }

        [Fact]
        public void Object_storage_has_no_folders()
        {
            using (new DefaultFtpSetting("http://127.0.0.1:4569,allevik|S3RVER|S3RVER|S3"))
            using (var ftp = new AllevikFtp(FtpInfo.GetDefault()))
            {
                Assert.Throws<NotSupportedException>(() => ftp.CreateFolder("Temp/x"));
                Assert.Throws<NotSupportedException>(() => ftp.GetFiles("Temp"));
            }
        }
    }
}
