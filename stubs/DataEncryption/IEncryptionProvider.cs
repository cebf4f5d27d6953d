// Stand-in for the provider interface of the EntityFrameworkCore.DataEncryption package (no registry
// serves it): the members DataAesProvider implements.
using System;
using System.IO;

namespace Microsoft.EntityFrameworkCore.DataEncryption
{
    public interface IEncryptionProvider
    {
        TStore Encrypt<TStore, TModel>(TModel dataToEncrypt, Func<TModel, byte[]> converter, Func<Stream, TStore> encoder);

        TModel Decrypt<TStore, TModel>(TStore dataToDecrypt, Func<TStore, byte[]> decoder, Func<Stream, TModel> converter);

        byte[] Encrypt(byte[] input);

        byte[] Decrypt(byte[] input);
    }
}
