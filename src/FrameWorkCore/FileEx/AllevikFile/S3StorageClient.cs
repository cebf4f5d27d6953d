/*
 * Object-storage client for S3-compatible services that builds its provider from ClientInfo on
 * first use. The root folder becomes the bucket, Ip and Port the endpoint, and UserName and
 * PassWord the access and secret keys. The scheme is https unless SslTslNone is None. All file
 * operations come from AllevikFileStorageBase.
 */
using Allevik.FrameWorkCore.Log;
using Allevik.Framework.FileStorages;
using Allevik.Framework.FileStorages.MinioStorage;

namespace Allevik.FrameWorkCore.FileEx.AllevikFile
{
    internal class S3StorageClient : AllevikFileStorageBase
    {
        /// <summary>
        /// Created on the first access and kept in _minioStorageProvider, so later changes to
        /// ClientInfo do not affect an existing provider.
        /// </summary>
        public override IAllevikFileStorage FileStorage
        {
            get
            {
                if (_minioStorageProvider == null)
                {
                    string scheme = "http";
                    if (ClientInfo.SslTslNone != SslTslNone.None)
                    {
                        scheme = "https";
                    }

                    _minioStorageProvider = new Allevik.Framework.FileStorages.S3Storage.S3StorageProvider(
                        new Allevik.Framework.FileStorages.S3Storage.S3StorageConnectionString()
                        {
                            BucketName = this.ClientInfo.RootFoler,
                            Host = this.ClientInfo.Ip,
                            Port = this.ClientInfo.Port,
                            AccessKey = this.ClientInfo.UserName,
                            SecretKey = this.ClientInfo.PassWord,
                            Scheme = scheme
                        });
                }

                return _minioStorageProvider;
            }
        }

        public S3StorageClient(ClientInfo client) : base(client)
        {
        }
    }
}
