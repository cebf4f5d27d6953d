/*
 * Settings that S3StorageProvider joins into its service URL and credentials, with Scheme written
 * into the URL as given.
 */
namespace Allevik.Framework.FileStorages.S3Storage
{
    public class S3StorageConnectionString
    {
        public string BucketName { get; set; }

        public string Host { get; set; }

        public int Port { get; set; }

        public string AccessKey { get; set; }

        public string SecretKey { get; set; }

        /// <summary>
        /// http 或 https
        /// </summary>
        public string Scheme { get; set; } = "http";
    }
}
