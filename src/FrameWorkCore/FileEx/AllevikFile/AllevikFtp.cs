/*
 * Wraps a remote file client that a factory picks from ClientInfo, and runs every remote call
 * through ReTryTools.ReTry. Uploads first check the extension against a configured filter and pass
 * the stream to a file check service. Images are then shrunk according to the logged-in user's
 * compression setting, and a thumbnail may be uploaded as well. Static helpers create an instance
 * for one operation and dispose it at the end. Full paths are split into a folder and a file name
 * before calls that take the two separately.
 */
using Allevik.FrameWorkCore;
using System;
using System.Collections.Generic;
using System.IO;
using Allevik.FrameWorkCore.Utility;
using System.Drawing.Imaging;
using Allevik.FrameWorkCore.UserSession;
using Allevik.Framework;
using Allevik.Framework.FileChecker;
using Allevik.FrameWorkCore.WebUI;

namespace Allevik.FrameWorkCore.FileEx.AllevikFile
{
    public class AllevikFtp : IDisposable
	{
		public static readonly string TempFilePath = "Temp";
		private IAllevikFileClient ftpClient;
		private ClientInfo _ftpInfo;
		private List<String> _fileFilter;

		public AllevikFtp(ClientInfo ftpInfo)
		{
			if (ftpInfo.Port < 1 && ftpInfo.Ip.Contains(":"))
			{
				var arrs = ftpInfo.Ip.Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
				ftpInfo.Port = int.Parse(arrs[1]);
			}

			if (ftpInfo.Port == 2048 || ftpInfo.Ip.Contains("aliyun"))
			{
				ftpInfo.ClientType = FileClientType.AliyunOss;
			}

			// checkAllow compares lower-cased file suffixes against this list.
			_fileFilter = AllevikFrameWorkCoreConfig.GetFtpFileFilter();
			this._ftpInfo = ftpInfo;
			this.ftpClient = AllevikFileFactory.GetFtpClient(ftpInfo);
		}

		/// <summary>
		/// 创建文件夹
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public bool CreateFolder(string path)
		{
			return ReTryTools.ReTry(ftpClient.CreateFolder, path);
		}

		/// <summary>
		/// 删除文件
		/// </summary>
		/// <param name="remoteFolder"></param>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public bool Delete(string remoteFolder, string fileName)
		{
			return ReTryTools.ReTry(ftpClient.Delete, remoteFolder, fileName);
		}

		public bool Delete(string remoteFullPath)
		{
			// The path is split on "/", so "a/b/c.txt" deletes "c.txt" in folder "a/b".
			Tuple<string, string> folderAndFileName = getRemoteFolderByFullPath(remoteFullPath);
			return Delete(folderAndFileName.Item1, folderAndFileName.Item2);
		}

		/// <summary>
		/// 回收资源
		/// </summary>
		public void Dispose()
		{
			this.ftpClient.Dispose();
		}

		/// <summary>
		/// 获取下载文件流
		/// </summary>
		/// <param name="remoteFullPath"></param>
		/// <returns></returns>
		public Stream DownLoad(string remoteFullPath)
		{
			Tuple<string, string> folderAndFileName = getRemoteFolderByFullPath(remoteFullPath);
			Stream remoteStream = ReTryTools.ReTry(ftpClient.DownLoad, folderAndFileName.Item1, folderAndFileName.Item2);
			// A seekable stream is rewound so the caller reads from the start. The caller owns and
			// disposes the returned stream.
			if (remoteStream.CanSeek)
			{
				remoteStream.Position = 0;
			}
			return remoteStream;
		}
		public void Rename(string srcFilePath, string destFilePath)
		{
			ReTryTools.ReTry(ftpClient.Rename, srcFilePath, destFilePath);
		}

		/// <summary>
		/// 获取下载文件字节
		/// </summary>
		/// <param name="remoteFullPath"></param>
		/// <returns></returns>
		public byte[] DownLoadBytes(string remoteFullPath)
		{
			Tuple<string, string> folderAndFileName = getRemoteFolderByFullPath(remoteFullPath);
			using (Stream remoteStream = ReTryTools.ReTry(ftpClient.DownLoad, folderAndFileName.Item1, folderAndFileName.Item2))
			{
				return ConvertToByte(remoteStream);
			}
		}

		public byte[] DownLoadBytes(string remoteFullPath, out FileMetaData fileMetaData)
		{
			Tuple<string, string> folderAndFileName = getRemoteFolderByFullPath(remoteFullPath);
			// The type arguments are given explicitly because this overload returns both the
			// stream and its metadata. The out value is set before the stream is read.
			var dynam = ReTryTools.ReTry<string, string, Tuple<Stream, FileMetaData>>(ftpClient.DownLoadAndGetMetadata, folderAndFileName.Item1, folderAndFileName.Item2);
			fileMetaData = dynam.Item2;
			using (Stream remoteStream = dynam.Item1)
			{
				return ConvertToByte(remoteStream);
			}
		}

		public byte[] ConvertToByte(Stream stream)
		{
			// A null stream yields an empty array instead of throwing.
			if (stream == null)
			{
				return new byte[] { };
			}
			if (stream.CanSeek)
			{
				stream.Position = 0;
			}
			using (MemoryStream ms = new MemoryStream())
			{
				stream.CopyTo(ms);
				return ms.ToArray();
			}
		}

		/// <summary>
		/// An empty path does nothing. The existence check keeps Delete from being called on a file
		/// that is already gone.
		/// </summary>
		public static void StaticDelete(ClientInfo ftpInfo, string remoteFullPath)
		{
			if (!string.IsNullOrEmpty(remoteFullPath))
			{
				using (AllevikFtp ftp = new AllevikFtp(ftpInfo))
				{
					if (ftp.FileExists(remoteFullPath))
					{
						ftp.Delete(remoteFullPath);
					}
				}
			}
		}
		public static void StaticUpload(ClientInfo ftpInfo, Stream fileStream, string remoteName, string remoteFolder, bool isCreateThumbnail = true)
		{
			using (AllevikFtp ftp = new AllevikFtp(ftpInfo))
			{
				ftp.UpLoad(fileStream, remoteName, remoteFolder, isCreateThumbnail);
			}
		}
		public static void StaticUpload(ClientInfo ftpInfo, string localFilePath, string remoteName, string remoteFolder, bool isCreateThumbnail = true)
		{
			using (AllevikFtp ftp = new AllevikFtp(ftpInfo))
			{
				ftp.UpLoad(localFilePath, remoteName, remoteFolder, isCreateThumbnail);
			}
		}
		/// <summary>
		/// An empty path returns null without creating a client.
		/// </summary>
		public static Stream StaticDownLoadStream(ClientInfo ftpInfo, string remoteFullPath)
		{
			if (!string.IsNullOrEmpty(remoteFullPath))
			{
				using (AllevikFtp ftp = new AllevikFtp(ftpInfo))
				{
					return ftp.DownLoad(remoteFullPath);
				}
			}
			else
			{
				return null;
			}
		}

		public static byte[] StaticDownLoadBytes(ClientInfo ftpInfo, string remoteFullPath)
		{
			if (!string.IsNullOrEmpty(remoteFullPath))
			{
				using (AllevikFtp ftp = new AllevikFtp(ftpInfo))
				{
					return ftp.ConvertToByte(ftp.DownLoad(remoteFullPath));
				}
			}
			else
			{
				return new byte[] { };
			}
		}
		/// <summary>
		/// Moves a file by copying it through a local file named after the source file in the
		/// application base directory, uploading that copy to the destination, and then deleting
		/// the source.
		/// </summary>
		public static bool MoveFile(ClientInfo ftpInfo, string srcFilePath, string destFilePath)
		{
			if (string.IsNullOrEmpty(srcFilePath))
			{
				throw new Exception("要移动的源文件路径不能为空".R());
			}
			if (string.IsNullOrEmpty(destFilePath))
			{
				throw new Exception("要移动到的目标路径不能为空".R());
			}
			bool result = false;
			string localFullPath = "";
			using (AllevikFtp ftp = new AllevikFtp(ftpInfo))
			{
				// For example, srcFilePath "docs/x.pdf" gives BaseDirectory + "\x.pdf" as the
				// local copy.
				localFullPath = AppDomain.CurrentDomain.BaseDirectory + "\\" + ftp.getRemoteFolderByFullPath(srcFilePath).Item2;
				var downloadResult = ftp.DownLoad(srcFilePath, localFullPath);
				if (downloadResult)
				{
					var destFolder = ftp.getRemoteFolderByFullPath(destFilePath);
					var uploadResult = ftp.UpLoad(localFullPath, destFolder.Item2, destFolder.Item1);
					if (uploadResult)
					{
						try
						{
							ftp.Delete(srcFilePath);
						}
						catch { }
						// The move counts as successful even if deleting the remote source failed,
						// because that exception is swallowed.
						result = true;
					}
				}
			}
			// The local copy is removed only when the move succeeded, so it stays on disk after a
			// failed upload.
			if (result)
			{
				try
				{
					File.Delete(localFullPath);
				}
				catch { }
			}
			return result;
		}
		/// <summary>
		/// Both paths are checked before a client is created, so empty input throws without any
		/// remote call.
		/// </summary>
		public static void Rename(ClientInfo ftpInfo, string srcFilePath, string destFilePath)
		{
			if (string.IsNullOrEmpty(srcFilePath))
			{
				throw new Exception("要移动的源文件路径不能为空".R());
			}
			if (string.IsNullOrEmpty(destFilePath))
			{
				throw new Exception("要移动到的目标路径不能为空".R());
			}
			using (AllevikFtp ftp = new AllevikFtp(ftpInfo))
			{
				ftp.Rename(srcFilePath, destFilePath);
			}
			
		}

		/// <summary>
		/// 下载文件
		/// </summary>
		/// <param name="remoteFolder"></param>
		/// <param name="remoteName"></param>
		/// <param name="localFolder"></param>
		/// <returns></returns>
		public bool DownLoad(string remoteFolder, string remoteName, string localFolder)
		{
			return ReTryTools.ReTry(this.ftpClient.DownLoad, remoteFolder, remoteName, localFolder);
		}

		/// <summary>
		/// 下载文件
		/// </summary>
		/// <param name="remoteFolder"></param>
		/// <param name="remoteName"></param>
		/// <param name="localFolder"></param>
		/// <param name="localName"></param>
		/// <returns></returns>
		public bool DownLoad(string remoteFolder, string remoteName, string localFolder, string localName)
		{
			// The local folder is created on demand, so a missing localFolder is not an error.
			if (!Directory.Exists(localFolder))
			{
				Directory.CreateDirectory(localFolder);
			}
			// The folder and name are rejoined according to the client type and then split again
			// by DownLoad(string), which adds the retry.
			var path = AllevikFileClientBase.CombineBasePath(remoteFolder, remoteName, _ftpInfo.ClientType);
			using (var remoteStream = DownLoad(path))
			{
				if (remoteStream.CanSeek)
				{
					remoteStream.Position = 0;
				}
				using (FileStream outputStream = File.Open(Path.Combine(localFolder, localName), FileMode.Create))
				{
					int bufferSize = 4096;
					byte[] buffer = new byte[bufferSize];
					// bufferSize holds the byte count from the last Read. When Read returns 0, a
					// zero-length Write is done and the loop ends.
					do
					{
						bufferSize = remoteStream.Read(buffer, 0, bufferSize);
						outputStream.Write(buffer, 0, bufferSize);
					} while (bufferSize > 0);
				}
			}

			// Always returns true; failures surface as exceptions.
			return true;
		}

		public bool DownLoad(string remoteFullName, string localFullName)
		{
			// The remote path is split on "/" and the local path with System.IO.Path, so each side
			// uses its own separator rules.
			Tuple<string, string> remoteTuple = getRemoteFolderByFullPath(remoteFullName);
			Tuple<string, string> localTuple = getLocalFolderByFullPath(localFullName);
			return this.DownLoad(remoteTuple.Item1, remoteTuple.Item2, localTuple.Item1, localTuple.Item2);
		}

		/// <summary>
		/// 获得文件集合
		/// </summary>
		/// <param name="dir"></param>
		/// <returns></returns>
		public FileStruct[] GetFiles(string dir)
		{
			return ReTryTools.ReTry(ftpClient.GetFiles, dir);
		}

		/// <summary>
		/// 流上传
		/// </summary>
		/// <param name="fileStream"></param>
		/// <param name="remoteName"></param>
		/// <param name="remoteFolder"></param>
		/// <returns></returns>
		public bool UpLoad(Stream fileStream, string remoteName, string remoteFolder, bool isCreateThumbnail = true)
		{
			// A disallowed or missing extension throws here, before the stream is touched or
			// anything is uploaded.
			checkAllow(remoteName);
			if (fileStream != null && fileStream.CanSeek)
			{
				fileStream.Position = 0;
			}
			// The check service is resolved from the current work context for each upload and gets
			// the rewound stream and the extension.
			Allevik.Framework.AllevikContexts.Context.CurrentWorkContext.Resolve<IFileCheckService>().CheckFile(fileStream, OperImage.GetFileExt(remoteName));

			bool result = false;
			string remoteTempName = "";
			string imagetype = "";
			// IsImage also returns remoteTempName and imagetype, which are reused below to build
			// the thumbnail name.
			if (OperImage.IsImage(remoteName, out remoteTempName, out imagetype))
			{
				// A logged-in user whose COMPRESSION_RATIO is "notcompress" gets the original
				// stream uploaded unchanged.
				if (UserContext.IsLogin() && !String.IsNullOrEmpty(UserContext.GetLoginUser().COMPRESSION_RATIO) && UserContext.GetLoginUser().COMPRESSION_RATIO.Equals("notcompress"))
				{
					result = ReTryTools.ReTry(ftpClient.UpLoad, fileStream, remoteName, remoteFolder);
				}
				else
				{
					// Images are shrunk to 1600*1200 by default. A user ratio containing '*'
					// replaces that, so "800*600" gives width 800 and height 600. Double.Parse
					// throws if either part is not numeric.
					string widthHeight = "1600*1200";
					if (UserContext.IsLogin() && !String.IsNullOrEmpty(UserContext.GetLoginUser().COMPRESSION_RATIO) && UserContext.GetLoginUser().COMPRESSION_RATIO.Contains('*'))
						widthHeight = UserContext.GetLoginUser().COMPRESSION_RATIO;
					double width = Double.Parse(widthHeight.Split('*')[0]);
					double height = Double.Parse(widthHeight.Split('*')[1]);
					MemoryStream thumbnailFileStream = OperImage.CreateThumbnailWithWidthHeight(remoteName, fileStream, width, height);
					result = ReTryTools.ReTry(ftpClient.UpLoad, thumbnailFileStream, remoteName, remoteFolder);
				}
			}
			else
			{
				result = ReTryTools.ReTry(ftpClient.UpLoad, fileStream, remoteName, remoteFolder);
			}

			// The thumbnail step runs only after the main upload succeeded. The thumbnail upload's
			// result then becomes the method's result.
			if (result && isCreateThumbnail)
			{
				if (OperImage.IsImage(remoteName, out remoteTempName, out imagetype))
				{
					MemoryStream thumbnailFileStream = OperImage.CreateThumbnail(remoteTempName, fileStream);

					// The thumbnail name is imagetype followed by "_t" and then remoteTempName,
					// and it is stored in the same folder as the main file.
					string thumbnailName = imagetype + "_t" + remoteTempName;
					return ReTryTools.ReTry(ftpClient.UpLoad, thumbnailFileStream, thumbnailName, remoteFolder);
				}

				// For a non-image with thumbnails requested, the successful main upload is enough
				// to return true.
				return true;
			}

			return result;
		}

		/// <summary>
		/// 本地文件上传
		/// </summary>
		/// <param name="localFilePath"></param>
		/// <param name="remoteName"></param>
		/// <param name="remoteFolder"></param>
		/// <returns></returns>
		public bool UpLoad(string localFilePath, string remoteName, string remoteFolder, bool isCreateThumbnail = true)
		{
			// A missing local file throws instead of returning false.
			if (!File.Exists(localFilePath))
			{
				throw new Exception("要上传的文件不存在:".R() + localFilePath);
			}

			// The file stream is disposed after the upload, so the thumbnail step in the stream
			// overload still runs while it is open.
			using (Stream fileStream = File.OpenRead(localFilePath))
			{
				return UpLoad(fileStream, remoteName, remoteFolder, isCreateThumbnail);
			}
		}

		public bool DirectoryExists(string dir)
		{
			return ReTryTools.ReTry(ftpClient.DirectoryExists, dir);
		}

		public bool FileExists(string filePath)
		{
			return ReTryTools.ReTry(ftpClient.FileExists, filePath);
		}

		/// <summary>
		/// An empty path gives ("", ""). Otherwise every segment except the last is rejoined with
		/// splitChar to form the folder.
		/// </summary>
		private Tuple<string, string> getFolderByFullPath(string fullPath, string splitChar)
		{
			if (String.IsNullOrEmpty(fullPath))
			{
				return new Tuple<string, string>("", "");
			}
			// RemoveEmptyEntries drops leading and doubled separators, so "/a//b/c.jpg" gives
			// ("a/b", "c.jpg"). When only one segment remains, the untouched input is returned as
			// the name, so "/c.jpg" gives ("", "/c.jpg").
			var paths = fullPath.Split(splitChar.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			if (paths == null || paths.Length == 1)
			{
				return new Tuple<string, string>("", fullPath);
			}
			string[] arrisy = new string[paths.Length - 1];
			Array.Copy(paths, arrisy, arrisy.Length);
			string folder = String.Join(splitChar, arrisy);
			string fileName = paths[paths.Length - 1];
			return new Tuple<string, string>(folder, fileName);
		}
		public Tuple<string, string> getRemoteFolderByFullPath(string remoteFullPath)
		{
			// Backslashes are turned into "/" before splitting, and null becomes empty, which
			// yields ("", "").
			remoteFullPath = remoteFullPath?.Replace("\\", "/") ?? string.Empty;
			return getFolderByFullPath(remoteFullPath, "/");
		}
		public Tuple<string, string> getLocalFolderByFullPath(string localFullPath)
		{
			return new Tuple<string, string>(Path.GetDirectoryName(localFullPath), Path.GetFileName(localFullPath));
		}
		private void checkAllow(string fileName)
		{
			// The suffix is the text after the last dot, lower-cased before the lookup, so
			// "photo.JPG" is checked as "jpg". A name with no dot is always rejected.
			int lastIndex = fileName.LastIndexOf(".");
			if (lastIndex >= 0)
			{
				string fileSuffix = fileName.Substring(lastIndex + 1, fileName.Length - (lastIndex + 1));
				if (!_fileFilter.Contains(fileSuffix.ToLower()))
				{
					throw new Exception(String.Format("不允许上传格式为.{0}的文件".R(), fileSuffix));
				}
			}
			else
			{
				throw new Exception("不允许上传无格式的文件".R());
			}
		}
	}

}
