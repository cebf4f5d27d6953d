namespace Allevik.FrameWorkCore.FileEx.AllevikFile
{
	/// <summary>
	/// File Client Type
	/// </summary>
	public enum FileClientType 
	{
		/// <summary>
		/// Unknow
		/// </summary>
		Unknow=0,
        /// <summary>
		/// FTP
        /// AFileSourceModel.FileType="FTP"
        /// </summary>
		Ftp = 1,
		/// <summary>
		/// FTPS
		/// AFileSourceModel.FileType="FTPS"
		/// </summary>
		Ftps = 2,
 
		/// <summary>
		/// SFTP
		/// AFileSourceModel.FileType="SFTP"
		/// </summary>
		Sftp = 3,
        /// <summary>
		/// AliyunOss
        /// AFileSourceModel.FileType="AliyunOSS"
        /// </summary>
		AliyunOss = 4,
		/// <summary>
		/// LocalDir
		/// AFileSourceModel.FileType="LOCALDIR"
		/// </summary>
		LocalDir = 5,
		/// <summary>
		/// FileServer
		/// AFileSourceModel.FileType="FILESERVER"
		/// </summary>
		FileServer=6,
        /// <summary>
        /// MinioStorage
        /// </summary>
        MinioStorage=7,
        /// <summary>
        /// S3
        /// </summary>
        S3 = 8,
    }
}
