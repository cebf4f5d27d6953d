/*
 * Stores and reads objects on a MinIO server, always in the one bucket named by the connection
 * settings. The constructor builds a single client that every call shares, and Dispose releases
 * it. Reads copy the whole object into memory, existence is tested with a stat request, and
 * metadata is read synchronously.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Minio;
using Minio.DataModel.Args;
using Minio.Exceptions;

namespace Allevik.Framework.FileStorages.MinioStorage
{
    /// <summary>
    /// MinIO 对象存储（Minio 客户端）
    /// </summary>
    public class MinioStorageProvider : IAllevikFileStorage, IDisposable
    {
        private readonly MinioStorageConnectionString _conn;
        private readonly IMinioClient _client;

        public MinioStorageProvider(MinioStorageConnectionString conn)
        {
            _conn = conn;
            // SSL is on only when Scheme equals "https" in any letter case, so "HTTPS" enables it,
            // while "http", any other text or null gives plain HTTP.
            _client = new MinioClient().WithEndpoint(conn.Host, conn.Port).WithCredentials(conn.AccessKey, conn.SecretKey)
                .WithSSL(string.Equals(conn.Scheme, "https", StringComparison.OrdinalIgnoreCase)).Build();
        }

        public char PathSplitChar => '/';

        public async Task PutAsync(Stream stream, string objectName)
        {
            // The size sent is what remains after the current position, so the stream must support
            // Length: a 100-byte stream at position 40 uploads 60 bytes. The content type is
            // always application/octet-stream.
            await _client.PutObjectAsync(new PutObjectArgs().WithBucket(_conn.BucketName).WithObject(objectName)
                .WithStreamData(stream).WithObjectSize(stream.Length - stream.Position).WithContentType("application/octet-stream"));
        }

        public async Task<Stream> ReadAsync(string objectName)
        {
            var ms = new MemoryStream();
            await _client.GetObjectAsync(new GetObjectArgs().WithBucket(_conn.BucketName).WithObject(objectName)
                .WithCallbackStream(s => s.CopyTo(ms)));
            // The stream is rewound so the caller reads from the first byte, and the caller owns
            // and disposes it.
            ms.Position = 0;
            return ms;
        }

        public async Task DeleteAsync(string objectName)
        {
            await _client.RemoveObjectAsync(new RemoveObjectArgs().WithBucket(_conn.BucketName).WithObject(objectName));
        }

        public async Task<bool> IsExistAsync(string objectName)
        {
            try
            {
                await _client.StatObjectAsync(new StatObjectArgs().WithBucket(_conn.BucketName).WithObject(objectName));
                return true;
            }
            catch (ObjectNotFoundException)
            {
                return false;
            }
        }

        public FileObjectStat GetObjectStat(string objectName)
        {
            var stat = _client.StatObjectAsync(new StatObjectArgs().WithBucket(_conn.BucketName).WithObject(objectName)).GetAwaiter().GetResult();
            return new FileObjectStat { LastModifieTime = stat.LastModified, Length = stat.Size, ETag = stat.ETag };
        }

        public void Dispose()
        {
            _client.Dispose();
        }
    }
}
