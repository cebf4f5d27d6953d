/*
 * Turns a setting string into an SslTslNone value, then maps that value to a FluentFTP encryption
 * mode. A null or empty string gives None, which maps to no encryption.
 */
using FluentFTP;
using System;

namespace Allevik.FrameWorkCore.FileEx.AllevikFile
{
    public class SslTslNoneParser
    {
        public static SslTslNone Parser(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return SslTslNone.None;
            }
            var result = SslTslNone.None;
            // The success flag is not checked, so result is whatever TryParse leaves in it when
            // the text matches no member name or number.
            Enum.TryParse(s, out result);
            return result;
        }
    }
    public class FtpEncryptionModeParser
    {
        public static FtpEncryptionMode Parser(SslTslNone s)
        {
            switch (s)
            {
                case SslTslNone.None:
                    return FtpEncryptionMode.None;
                case SslTslNone.Ssl:
                    // Ssl selects implicit encryption and Tsl selects explicit encryption.
                    return FtpEncryptionMode.Implicit;
                case SslTslNone.Tsl:
                    return FtpEncryptionMode.Explicit;
                default:
                    return FtpEncryptionMode.None;
            }
        }
    }
}
