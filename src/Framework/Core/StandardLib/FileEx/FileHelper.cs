/*
 * Builds random file paths in a temp-directory folder named after the current AppDomain, and opens
 * existing files for exclusive reading that deletes them on close.
 */
using System;
using System.IO;

namespace Allevik.Framework.Core.StandardLib.FileEx
{
    public static class FileHelper
    {
        public const string ContentType_Xlsx = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

        public const string ContentType_Xls = "application/vnd.ms-excel";

        public const string ContextType_Csv = "text/csv;charset=utf-8";

        public static string GetRandomFullFilePath(string extension)
        {
            var path = Path.Combine(Path.GetTempPath(), AppDomain.CurrentDomain.FriendlyName);

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            var random_file_name = Path.GetRandomFileName();
            // ChangeExtension swaps the random name's own extension, so "abcd1234.efg" with
            // ".xlsx" becomes "abcd1234.xlsx"; a blank extension keeps the random one.
            if (!string.IsNullOrWhiteSpace(extension))
            {
                random_file_name = Path.ChangeExtension(random_file_name, extension);
            }

            return Path.Combine(path, random_file_name);
        }

        public static string GetRandomFullFilePath_xlsx()
        {
            return GetRandomFullFilePath(".xlsx");
        }

        public static FileStream NewFileStream_DeleteOnClose(string path)
        {
            const int bufferSize = 4096;
            // FileMode.Open requires the file to exist; FileShare.None blocks other openers, and
            // the file is deleted when the stream is disposed.
            return new FileStream(
                path, 
                FileMode.Open, FileAccess.Read, FileShare.None, bufferSize, FileOptions.DeleteOnClose);
        }
    }
}
