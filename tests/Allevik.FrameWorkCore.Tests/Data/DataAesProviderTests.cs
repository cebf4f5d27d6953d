/*
 * Tests DataAesProvider through its byte methods and through the generic methods that turn a
 * column value into stored text and back. EncryptText and DecryptText encode the text as UTF-8 and
 * keep the cipher as base64; the encoder casts the stream it gets to MemoryStream, so it works
 * only while the provider passes one.
 */
using System;
using System.IO;
using System.Text;
using Allevik.FrameWorkCore.EFEx;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Data
{
    public class DataAesProviderTests
    {
        private readonly DataAesProvider provider = new DataAesProvider();

        private string EncryptText(string text) => provider.Encrypt<string, string>(text, Encoding.UTF8.GetBytes, s => Convert.ToBase64String(((MemoryStream)s).ToArray()));

        private string DecryptText(string stored) => provider.Decrypt<string, string>(stored, Convert.FromBase64String, s => new StreamReader(s).ReadToEnd());

        [Fact]
        public void Bytes_round_trip_through_the_cipher()
        {
            var plain = Encoding.UTF8.GetBytes("客户 secret 123");
            var cipher = provider.Encrypt(plain);

            Assert.NotEqual(plain, cipher);
            // The 17 UTF-8 bytes of the text fill whole 16-byte AES blocks, so the cipher length
            // is a multiple of 16.
            Assert.Equal(0, cipher.Length % 16);
            Assert.Equal(plain, provider.Decrypt(cipher));
            // A host's own pass phrase and IV give another cipher text, read back with the same ones.
            var own = new DataAesProvider("host pass phrase", "0123456789abcdef");
            Assert.NotEqual(cipher, own.Encrypt(plain));
            Assert.Equal(plain, own.Decrypt(own.Encrypt(plain)));
            // Empty input gives an empty array and null decrypts to null, while an empty string
            // column value encrypts to null.
            Assert.Empty(provider.Encrypt(new byte[0]));
            Assert.Null(provider.Decrypt(null));
        }

        [Fact]
        public void Column_values_are_stored_as_base64_and_read_back()
        {
            var stored = EncryptText("13800138000");

            Assert.True(DataAesProvider.IsBase64String(stored));
            Assert.NotEqual("13800138000", stored);
            Assert.Equal("13800138000", DecryptText(stored));
            Assert.Null(EncryptText(""));
        }

        [Fact]
        public void Values_stored_before_encryption_are_read_as_they_are()
        {
            Assert.Equal("not encrypted!", DecryptText("not encrypted!"));
            // "abcd" is well-formed base64, yet the test still expects it back unchanged, like the
            // text that is not base64 at all.
            Assert.Equal("abcd", DecryptText("abcd"));
            Assert.Equal("客户 A1", DecryptText("客户 A1"));
        }
    }
}
