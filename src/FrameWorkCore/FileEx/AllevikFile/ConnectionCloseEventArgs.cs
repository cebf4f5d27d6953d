/*
 * Event data carrying a message, an optional exception and the client whose connection closed.
 */
using System;

namespace Allevik.FrameWorkCore.FileEx.AllevikFile
{
    internal class ConnectionCloseEventArgs : EventArgs
    {
        public string Message { get; set; }

        public Exception Ex { get; set; }
        public AllevikFileClientBase Client { get; set; }
    }
}
