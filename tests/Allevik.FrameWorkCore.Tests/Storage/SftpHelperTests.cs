/*
 * Exercises SftpHelper directly against the test SFTP server. It covers folder check and creation,
 * upload of bytes and text, move, listing with and without an extension filter, download to a
 * local file, and delete. A second test expects failures to surface as exceptions whose message
 * starts with the helper's own prefix for that operation.
 */
using System;
using System.IO;
using System.Text;
using Allevik.FrameWorkCore.FileEx;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Storage
{
    public class SftpHelperTests
    {
        private readonly SftpHelper _sftp = new SftpHelper("127.0.0.1:2222", "sftpuser", "sftppass");

        [Fact]
        public void Sftp_helper_puts_gets_moves_lists_and_deletes()
        {
            // The directory calls get a path without a leading slash, while the file paths below
            // add one. The new name makes the folder start absent.
            var dir = "home/sftpuser/h" + Guid.NewGuid().ToString("N");
            Assert.False(_sftp.DirExist(dir));
            _sftp.Mkdir(dir);
            Assert.True(_sftp.DirExist(dir));
            var content = Encoding.UTF8.GetBytes("hello sftp");
            Assert.True(_sftp.Put(content, "/" + dir + "/aa.txt"));
            Assert.True(_sftp.PutContent("text", "/" + dir + "/b.log"));
            Assert.True(_sftp.Move("/" + dir + "/aa.txt", "/" + dir + "/cc.txt"));
            Assert.Equal(new[] { "b.log", "cc.txt" }, Sorted(_sftp.GetFileList("/" + dir)));
            Assert.Equal(new[] { "cc.txt" }, Sorted(_sftp.GetFileList("/" + dir, ".txt")));
            var local = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            _sftp.Get("/" + dir + "/cc.txt", local);
            Assert.Equal(content, File.ReadAllBytes(local));
            Assert.True(_sftp.Delete("/" + dir + "/cc.txt"));
            Assert.Equal(new[] { "b.log" }, Sorted(_sftp.GetFileList("/" + dir)));
        }

        [Fact]
        public void Sftp_helper_reports_failures_with_its_message()
        {
            var e = Assert.ThrowsAny<Exception>(() => _sftp.Delete("/home/sftpuser/missing-" + Guid.NewGuid().ToString("N")));
            Assert.StartsWith("SFTP文件删除失败", e.Message);
            // Wrong password: the upload cannot succeed and must still be reported with the upload
            // prefix.
            var wrong = new SftpHelper("127.0.0.1:2222", "sftpuser", "wrong");
            Assert.StartsWith("SFTP文件上传失败", Assert.ThrowsAny<Exception>(() => wrong.PutContent("x", "/home/sftpuser/x.txt")).Message);
        }

        /// <summary>
        /// Copies the listed names into a string array and sorts them ordinally, so the comparisons
        /// do not depend on listing order.
        /// </summary>
        private static string[] Sorted(System.Collections.ArrayList list)
        {
            var names = (string[])list.ToArray(typeof(string));
            Array.Sort(names, StringComparer.Ordinal);
            return names;
        }
    }
}
