using System;

namespace Allevik.FrameWorkCore.FileEx.AllevikFile
{
    public class FielClientTypeParser
    {
        /// <summary>
        /// An empty or unrecognised value falls back to Ftp.
        /// </summary>
        public static FileClientType Parser(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return FileClientType.Ftp;
            }

            FileClientType ct = FileClientType.Ftp;
            // TryParse writes default(FileClientType) to ct when it fails, so the earlier Ftp
            // value does not survive a bad string.
            Enum.TryParse<FileClientType>(s, out ct);
            return ct;
        }
    }
}
