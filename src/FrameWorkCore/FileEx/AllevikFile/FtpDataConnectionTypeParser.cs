/*
 * Turns configuration text into a FluentFTP data connection type, with null or empty text giving
 * PASV. Other text is parsed by name.
 */
using System;
using FluentFTP;

namespace Allevik.FrameWorkCore.FileEx.AllevikFile
{
    public class FtpDataConnectionTypeParser
    {
        public static FtpDataConnectionType Parser(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return FtpDataConnectionType.PASV;
            }

            FtpDataConnectionType ct = FtpDataConnectionType.PASV;
            Enum.TryParse<FtpDataConnectionType>(s, out ct);
            return ct;
        }
    }
}
