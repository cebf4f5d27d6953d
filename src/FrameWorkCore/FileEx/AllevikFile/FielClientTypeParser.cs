/*
 * Turns configuration text into a FileClientType by enum name. Null or empty text, and text that
 * cannot be parsed, fall back to Ftp. Matching is case-sensitive.
 */
using System;

namespace Allevik.FrameWorkCore.FileEx.AllevikFile
{
    public class FielClientTypeParser
    {
        public static FileClientType Parser(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return FileClientType.Ftp;
            }

            FileClientType ct = FileClientType.Ftp;
            if (!Enum.TryParse<FileClientType>(s, out ct))
            {
                ct = FileClientType.Ftp;
            }
            return ct;
        }
    }
}
