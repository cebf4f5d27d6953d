/*
 * Exposes MinIO file storage for a client's connection settings, creating the provider on first
 * access and returning the same instance afterwards.
 */
using Allevik.Framework.FileStorages;
using Allevik.Framework.FileStorages.MinioStorage;

namespace Allevik.FrameWorkCore.FileEx.AllevikFile
{
    class MinioStorageClient : AllevikFileStorageBase
    {
        public override IAllevikFileStorage FileStorage {
            get {
                if (_minioStorageProvider == null)
                {
                    // Root folder becomes the bucket, user name and password become the access and
                    // secret keys, and any SSL/TLS setting other than None selects https.
                    _minioStorageProvider = new MinioStorageProvider(new MinioStorageConnectionString
                    {
                        BucketName = ClientInfo.RootFoler,
                        Host = ClientInfo.Ip,
                        Port = ClientInfo.Port,
                        AccessKey = ClientInfo.UserName,
                        SecretKey = ClientInfo.PassWord,
                        Scheme = ClientInfo.SslTslNone == SslTslNone.None ? "http" : "https"
                    });
                }
                return _minioStorageProvider;
            }
        }
        public MinioStorageClient(ClientInfo client) : base(client)
        {

        }
        
    }
}
