/*
 * Stores and reads objects on an S3-compatible server through the AWS SDK, keeping every object in
 * the single bucket from the connection settings. One client is built in the constructor, shared
 * by every call and released on Dispose. Reads copy the whole object into memory before returning,
 * and metadata is read synchronously.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;

namespace Allevik.Framework.FileStorages.S3Storage
{
    /// <summary>
    /// S3 兼容对象存储（AWSSDK.S3），按路径方式访问桶
    /// </summary>
    public class S3StorageProvider : IAllevikFileStorage, IDisposable
    {
        private readonly S3StorageConnectionString _conn;
        private readonly AmazonS3Client _client;

        public S3StorageProvider(S3StorageConnectionString conn)
        {
            _conn = conn;
            // The port is always written into the URL, so an unset Port gives ":0". Path style
            // puts the bucket in the URL path rather than the host name, and checksums are added
            // or checked only when an operation requires them.
            _client = new AmazonS3Client(new BasicAWSCredentials(conn.AccessKey, conn.SecretKey), new AmazonS3Config
            {
                ServiceURL = $"{conn.Scheme}://{conn.Host}:{conn.Port}",
                ForcePathStyle = true,
                RequestChecksumCalculation = RequestChecksumCalculation.WHEN_REQUIRED,
                ResponseChecksumValidation = ResponseChecksumValidation.WHEN_REQUIRED
            });
        }

        public char PathSplitChar => '/';

        public async Task PutAsync(Stream stream, string objectName)
        {
            // AutoCloseStream false leaves the caller's stream open after the upload, so the
            // caller still disposes it.
            await _client.PutObjectAsync(new PutObjectRequest
            {
                BucketName = _conn.BucketName, Key = objectName, InputStream = stream, AutoCloseStream = false, UseChunkEncoding = false
            });
        }

        public async Task<Stream> ReadAsync(string objectName)
        {
            // The object is copied out before the response is disposed, so the returned
            // MemoryStream does not depend on the connection; it is rewound to the start.
            using (var response = await _client.GetObjectAsync(_conn.BucketName, objectName))
            {
                var ms = new MemoryStream();
                await response.ResponseStream.CopyToAsync(ms);
                ms.Position = 0;
                return ms;
            }
        }

        public async Task DeleteAsync(string objectName)
        {
            await _client.DeleteObjectAsync(_conn.BucketName, objectName);
        }

        /// <summary>
        /// Only a 404 counts as absent; any other service error propagates.
        /// </summary>
        public async Task<bool> IsExistAsync(string objectName)
        {
            try
            {
                await _client.GetObjectMetadataAsync(_conn.BucketName, objectName);
                return true;
            }
            catch (AmazonS3Exception e) when (e.StatusCode == HttpStatusCode.NotFound)
            {
                return false;
            }
        }

        public FileObjectStat GetObjectStat(string objectName)
        {
            var meta = _client.GetObjectMetadataAsync(_conn.BucketName, objectName).GetAwaiter().GetResult();
            return new FileObjectStat { LastModifieTime = meta.LastModified ?? DateTime.MinValue, Length = meta.ContentLength, ETag = meta.ETag };
        }

        public void Dispose()
        {
            _client.Dispose();
        }
    }
}
