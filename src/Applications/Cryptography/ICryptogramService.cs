namespace Allevik.Applications.Cryptography
{
	/// <summary>
	/// 	加密解密服务接口.
	/// </summary>
	public interface ICryptogramService
    {
		/// <summary>
		/// 	加密.
		/// </summary>
		/// <param name="plaintext"> 	明文.</param>
		/// <returns> 	</returns>
		string Encrypt(string plaintext);

		/// <summary>
		/// 	解密.
		/// </summary>
		/// <param name="ciphertext">	密文.</param>
		/// <returns>	</returns>
		string Decrypt(string ciphertext);

	}
}
