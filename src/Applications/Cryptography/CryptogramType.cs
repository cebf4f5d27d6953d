namespace Allevik.Applications.Cryptography
{
	/// <summary>
	/// 	加密类型.
	/// </summary>
	public enum CryptogramType
	{
		/// <summary>
		/// AES
		/// </summary>
		Aes,
	}
}
