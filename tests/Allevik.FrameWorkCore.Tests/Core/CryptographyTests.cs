/*
 * Tests the AES service from ICryptogramServiceFactory: a round trip of non-ASCII text, a new
 * random prefix on each encryption, and BusinessException for each kind of malformed input. A
 * value with no registered service makes the factory throw.
 */
using System;
using Allevik.Applications.Cryptography;
using Allevik.FrameWorkCore.ExceptionEx;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Core
{
    [Collection("host")]
    public class CryptographyTests
    {
        private readonly ICryptogramService aes;
        private readonly ICryptogramServiceFactory factory;

        public CryptographyTests(HostFixture fixture)
        {
            // xunit builds the class once per test, so each test starts its own request and
            // resolves the factory from it.
            var workContext = fixture.BeginRequest();
            factory = workContext.Resolve<ICryptogramServiceFactory>();
            aes = factory.CreateService(CryptogramType.Aes);
        }

        [Fact]
        public void Aes_resolved_by_name_round_trips()
        {
            Assert.IsType<AesService>(aes);
            string cipher = aes.Encrypt("账号 secret-42");
            Assert.Equal("账号 secret-42", aes.Decrypt(cipher));
            // A fresh IV each time: same text, different cipher text, both decrypt.
            string again = aes.Encrypt("账号 secret-42");
            // The same text encrypts to different cipher text each time, and both decrypt.
            Assert.NotEqual(cipher, again);
            // 16 bytes encode as 24 Base64 characters (five 3-byte groups give 20, the last byte 4
            // with padding), so the cipher text opens with a 16-byte block.
            Assert.Equal(16, Convert.FromBase64String(cipher.Substring(0, 24)).Length);
            Assert.Equal("账号 secret-42", aes.Decrypt(again));
        }

        [Fact]
        public void Malformed_input_fails_as_a_business_exception()
        {
            // Empty input has its own message; every other failure below shares the prefix checked
            // by StartsWith.
            Assert.Equal("解密文本不能为空", Assert.Throws<BusinessException>(() => aes.Decrypt("")).Message);
            Assert.StartsWith("解密过程出错", Assert.Throws<BusinessException>(() => aes.Decrypt("too short")).Message);

            string cipher = aes.Encrypt("hello");
            // Cipher text that is not a whole number of blocks.
            Assert.StartsWith("解密过程出错", Assert.Throws<BusinessException>(() => aes.Decrypt(cipher.Substring(0, 24) + Convert.ToBase64String(new byte[5]))).Message);
            // An asterisk is not a Base64 character, so decoding fails.
            Assert.StartsWith("解密过程出错", Assert.Throws<BusinessException>(() => aes.Decrypt(cipher.Substring(0, 24) + "not*base64")).Message);
        }

        [Fact]
        public void An_algorithm_without_a_named_registration_does_not_resolve()
        {
            // No service is registered for the value 7, and any exception type passes.
            Assert.ThrowsAny<Exception>(() => factory.CreateService((CryptogramType)7));
        }
    }
}
