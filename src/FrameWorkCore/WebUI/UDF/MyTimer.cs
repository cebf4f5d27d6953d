/*
 * A one-shot timer that deletes a file after a delay. The constructor attaches the handler and
 * turns AutoReset off, so Elapsed fires once. DeleteFileDelegate fits that handler signature: it
 * deletes filePath locally if the file exists, and otherwise tries the FTP temp folder.
 */
using Allevik.FrameWorkCore;
using Allevik.FrameWorkCore.FileEx;
using Allevik.FrameWorkCore.FileEx.AllevikFile;
using Allevik.FrameWorkCore.Log;
using System.IO;

namespace Allevik.FrameWorkCore.WebUI.UDF
{
    public class MyTimer : System.Timers.Timer
    {
        public MyTimer(double interval, System.Timers.ElapsedEventHandler handler) : base(interval)
        {
            this.Elapsed += handler;
            this.AutoReset = false;
        }

        public string filePath { get; set; }

        public static void DeleteFileDelegate(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The cast requires the sender to be a MyTimer, and filePath must be set before the
            // timer fires.
            MyTimer mt = (MyTimer)sender;
            if (File.Exists(mt.filePath))
            {
                File.Delete(mt.filePath);
                return;
            }
            else
            {
                // Any exception from the FTP delete is caught and discarded, so the handler ends
                // quietly.
                try
                {
                    FtpInfo ftpInfo = FtpInfo.GetDefault();
                    ftpInfo.RootFoler = AllevikFtp.TempFilePath;
                    AllevikFtp.StaticDelete(ftpInfo, mt.filePath);
                }
                catch 
                {
                    

                }
                

            }
        }
    }

}
