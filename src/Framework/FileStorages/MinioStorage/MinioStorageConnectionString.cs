/*
 * Settings for connecting to a MinIO bucket: host, port, access keys and scheme, which defaults to
 * "http".
 */
namespace Allevik.Framework.FileStorages.MinioStorage
{
    public class MinioStorageConnectionString
    {
        public string BucketName { get; set; }

        public string Host { get; set; }

        /// <summary>
        /// Port is an int, so it is 0 unless set.
        /// </summary>
        public int Port { get; set; }

        public string AccessKey { get; set; }

        public string SecretKey { get; set; }

        /// <summary>
        /// http 或 https
        /// </summary>
        public string Scheme { get; set; } = "http";
    }
}
