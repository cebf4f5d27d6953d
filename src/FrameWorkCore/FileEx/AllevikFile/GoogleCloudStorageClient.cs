/*
 * Supplies a Google Cloud Storage file storage for a legacy file client, building the provider
 * from the client's Ip, RootFoler and PassWord on first access and returning the cached instance
 * afterwards.
 */
using Allevik.Framework.FileStorages;
using Allevik.Framework.FileStorages.GoogleCloudStorage;
using Allevik.Framework.Utility;

namespace Allevik.FrameWorkCore.FileEx.AllevikFile
{
    internal class GoogleCloudStorageClient: AllevikFileStorageBase
    {
        public GoogleCloudStorageClient(ClientInfo client) : base(client)
        {
        }

        public override IAllevikFileStorage FileStorage
        {
            get
            {
                // The provider is built only while the inherited cache field is null; once it is
                // set, this getter returns it without rereading ClientInfo.
                if (_minioStorageProvider == null)
                {
                    _minioStorageProvider = new GoogleCloudStorageProvider(
                        GoogleCloudStorageConnectionString.FromLegacyFileClient(
                            ClientInfo.Ip,
                            ClientInfo.RootFoler,
                            ClientInfo.PassWord));
                }
                return _minioStorageProvider;
            }
        }
    }
}
