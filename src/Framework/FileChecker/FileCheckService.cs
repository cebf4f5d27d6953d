/*
 * Default upload content check, with the registration that adds it as a singleton. The check
 * compares the first bytes of the stream with a fixed signature for the image extensions it knows,
 * and throws when they differ. It puts the stream position back afterwards.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Allevik.FrameWorkCore.WebUI;

namespace Allevik.Framework.FileChecker
{
    /// <summary>
    /// 默认检查：图片扩展名（.jpg .jpeg .png .gif .bmp）要求文件头与之相符，其它扩展名不检查
    /// </summary>
    public class FileCheckService : IFileCheckService
    {
        public void CheckFile(Stream stream, string fileExt)
        {
            byte[] magic;
            // The extension must include the dot and is compared in lowercase: ".JPG" is checked,
            // while "jpg" or null skips the check.
            switch ((fileExt ?? "").ToLower())
            {
                case ".jpg": case ".jpeg": magic = new byte[] { 0xFF, 0xD8, 0xFF }; break;
                case ".png": magic = new byte[] { 0x89, 0x50, 0x4E, 0x47 }; break;
                case ".gif": magic = new byte[] { 0x47, 0x49, 0x46, 0x38 }; break;
                case ".bmp": magic = new byte[] { 0x42, 0x4D }; break;
                default: return;
            }
            var head = new byte[magic.Length];
            // The start position is restored so the caller can go on reading from where it was;
            // this needs a seekable stream.
            var start = stream.Position;
            // A single Read can return fewer bytes than asked; a short read, including an empty
            // stream, fails the check.
            var read = stream.Read(head, 0, head.Length);
            stream.Position = start;
            if (read < magic.Length || !head.SequenceEqual(magic))
            {
                // The message is localized through C.R and then formatted with the extension.
                throw new Exception(string.Format(C.R("文件内容与格式{0}不符"), fileExt));
            }
        }
    }

    internal class FileCheckServiceRegister : IAllevikCoreServiceRegister
    {
        public int Order => 0;

        public void ConfigureServices(IServiceCollection services, IConfiguration configuration, IHostEnvironment hostEnvironment)
        {
            // TryAdd keeps any IFileCheckService registered earlier, so a host can replace this
            // default.
            services.TryAddSingleton<IFileCheckService, FileCheckService>();
        }
    }
}
