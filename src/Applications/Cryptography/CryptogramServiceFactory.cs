/*
 * Returns the ICryptogramService registered under the enum value's name, so CryptogramType.Aes
 * resolves the service named "Aes"; each enum member needs a matching named registration.
 */
using Allevik.Framework;
using Allevik.Framework.WebApp.Interface;

namespace Allevik.Applications.Cryptography
{
    public class CryptogramServiceFactory : ICryptogramServiceFactory
    {
        private readonly IWorkContext _workContext;

        public CryptogramServiceFactory(IWorkContext workContext) {
            _workContext = workContext;
        }

        public ICryptogramService CreateService(CryptogramType type)
        {
            return _workContext.ResolveByName<ICryptogramService>(type.ToString());
        }
    }
}
