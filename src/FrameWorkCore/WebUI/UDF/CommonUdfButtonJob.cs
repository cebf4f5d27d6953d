/*
 * Supplies a button job whose Excute must be overridden, plus delayed deletion: a one-shot timer
 * carries the path, and when it fires the local file is removed, or else deleted from the default
 * FTP temp folder.
 */
using Allevik.FrameWorkCore.FileEx;
using Allevik.FrameWorkCore.FileEx.AllevikFile;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Security.Cryptography;
using System.Timers;

namespace Allevik.FrameWorkCore.WebUI.UDF
{
    public class CommonUdfButtonJob : IUdfButtonJob
    {
        public virtual string Excute(List<string> listObject, string buttonId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 延迟删除文件
        /// </summary>
        /// <param name="delaySencods"></param>
        /// <param name="fileFullPath"></param>
        public void DeleteFileAsyn(double delaySencods, string fileFullPath)
        {
            // The delay is given in seconds but Timer intervals are milliseconds, so 2.5 becomes
            // 2500.
            MyTimer tiemr = new MyTimer(delaySencods * 1000, new System.Timers.ElapsedEventHandler(DeleteFileDelegate));
            tiemr.filePath = fileFullPath;
            tiemr.Start();
        }

        /// <summary>
        /// 执行删除文件函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteFileDelegate(object sender, ElapsedEventArgs e)
        {
           // Reading the path from the sender lets one handler serve many pending timers.
           var path = ((MyTimer)sender).filePath;
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            else
            {
                // When no local file exists the path is treated as an FTP path, and any FTP
                // exception is swallowed.
                try
                {
                    FtpInfo serviceFtpInfo = FtpInfo.GetDefault();
                    serviceFtpInfo.RootFoler = AllevikFtp.TempFilePath;

                    AllevikFtp.StaticDelete(serviceFtpInfo, path);
                }
                catch { }
            }
        }

        /// <summary>
        /// 带文件路径参数的定时器
        /// </summary>
        public class MyTimer : Timer
        {
            public MyTimer(double interval, ElapsedEventHandler handler) : base(interval)
            {
                this.Elapsed += handler;
                // AutoReset false makes the timer fire once, so each deletion is attempted a
                // single time.
                this.AutoReset = false;
            }
            public string filePath { get; set; }
        }
    }
}
