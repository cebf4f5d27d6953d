namespace Allevik.Applications.Cryptography
{
	/// <summary>
	/// 	加密服务工厂.
	/// </summary>
	public interface ICryptogramServiceFactory
	{
		/// <summary>
		/// 	创建加密服务.
		/// </summary>
		/// <param name="type">	加密类型.</param>
		/// <returns>	</returns>
		ICryptogramService CreateService(CryptogramType type);

	}
}
