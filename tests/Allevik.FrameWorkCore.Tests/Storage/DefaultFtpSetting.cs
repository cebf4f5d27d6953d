using System;
using System.Reflection;
using Allevik.FrameWorkCore.FileEx;

namespace Allevik.FrameWorkCore.Tests.Storage
{
    /// <summary>
    /// Points the DefaultFTP setting (read once by FtpInfo) at another value until disposed.
    /// </summary>
    internal sealed class DefaultFtpSetting : IDisposable
    {
        private static readonly FieldInfo Field = typeof(FtpInfo).GetField("_defaultFtpInfo", BindingFlags.NonPublic | BindingFlags.Static);
        private readonly object _old;

        public DefaultFtpSetting(string value)
        {
            _old = Field.GetValue(null);
            Field.SetValue(null, new Lazy<string>(() => value));
        }

        public void Dispose() => Field.SetValue(null, _old);
    }
}
