/*
 * Implements the EF Core encryption provider with RijndaelEnhanced, creating a new one from the
 * stored pass phrase and init vector on every call. The generic Encrypt turns the model into
 * bytes, encrypts them and passes a stream of the result to the encoder. The generic Decrypt
 * reverses this, but reads values that are not Base64 or that fail to decrypt as plain UTF-8. The
 * byte-array overloads pass null or empty input straight through.
 */
using Microsoft.EntityFrameworkCore.DataEncryption;
using System;
using System.IO;
using System.Text;
using Allevik.Framework.Security;

namespace Allevik.FrameWorkCore.EFEx
{
	/// <summary>
	/// EntityFramework core 数据加密与解密处理
	/// </summary>
	public class DataAesProvider : IEncryptionProvider
	{
		private const string IvString = "<pass-phrase>";
		private const string SecurityKeyString = "<init-vector-16>";
		private readonly string passPhrase;
		private readonly string initVector;

		/// <summary>
		/// The host passes its own pass phrase and 16-byte IV from its settings; without them the
		/// built-in defaults are used, so data stored with them stays readable.
		/// </summary>
		public DataAesProvider(string passPhrase = IvString, string initVector = SecurityKeyString)
		{
			this.passPhrase = passPhrase;
			this.initVector = initVector;
		}

		/// <summary>
		/// 检测字符串是否为Base64加密字符串
		/// </summary>
		/// <param name="input"></param>
		/// <returns></returns>
		public static bool IsBase64String(string input)
		{
			try
			{
				// Only whether parsing succeeds matters, and any FormatException means the text is
				// not Base64.
				Convert.FromBase64String(input);
				return true;
			}
			catch (FormatException ex)
			{
				return false;
			}
		}
		public TStore Encrypt<TStore, TModel>(TModel dataToEncrypt, Func<TModel, byte[]> converter, Func<Stream, TStore> encoder)
		{
			if (converter == null)
			{
				throw new ArgumentNullException(nameof(converter));
			}


			if (encoder == null)
			{
				throw new ArgumentNullException(nameof(encoder));
			}

			byte[] data = converter(dataToEncrypt);

			// Empty plaintext is not encrypted, so the default of TStore is stored in its place.
			if (data == null || data.Length == 0)
			{
				return default;
			}
			var encryptData = new RijndaelEnhanced(passPhrase,
				initVector)
				.EncryptToBytes(data);
			 

			using (var stream = new MemoryStream(encryptData))
			{
				return encoder(stream);
			}
		}

		public TModel Decrypt<TStore, TModel>(TStore dataToDecrypt, Func<TStore, byte[]> decoder, Func<Stream, TModel> converter)
		{
			try
			{
				if (decoder == null)
				{
					throw new ArgumentNullException(nameof(decoder));
				}


				if (converter == null)
				{
					throw new ArgumentNullException(nameof(converter));
				}
				// A stored value that is not Base64 text, such as one written without encryption,
				// is read as its UTF-8 bytes and passed on without decrypting.
				if (!IsBase64String(dataToDecrypt.ToString()))
				{
					using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(dataToDecrypt.ToString())))
					{
						return converter(stream);
					}
				}


				byte[] data = decoder(dataToDecrypt);

				if (data == null || data.Length == 0)
				{
					return default;
				}


				var decryptData = new RijndaelEnhanced(passPhrase,
				initVector)
				.DecryptToBytes(data);


				using (var stream = new MemoryStream(decryptData))
				{
					return converter(stream);
				}
			}
			catch
			{
				// If any step above throws, including a wrong key or bad padding, the stored value
				// is read back as plain UTF-8 text.
				using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(dataToDecrypt.ToString())))
				{
					return converter(stream);
				}
			}
		}

		public byte[] Encrypt(byte[] input)
		{
			if (input == null || input.Length == 0)
			{
				return input;
			}
			try
			{
				var encryptData = new RijndaelEnhanced(passPhrase,
					   initVector).EncryptToBytes(input);
				 

				return encryptData;
			}
			catch (Exception ex)
			{
				// The cipher error is wrapped and kept as the inner exception.
				throw new Exception("EFCore数据加密失败", ex);
			}
		}

		public byte[] Decrypt(byte[] input)
		{
			if (input == null || input.Length == 0)
			{
				return input;
			}

		   var rlde=	new RijndaelEnhanced(passPhrase,
			   initVector);

			// Unlike the generic Decrypt, this overload lets a cipher failure reach the caller.
			var destring = rlde.DecryptToBytes(input);
			return destring;
		}
	}
}
