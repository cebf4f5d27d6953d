using Microsoft.EntityFrameworkCore;

namespace Allevik.FrameWorkCore.EFEx
{
    /// <summary>
    /// The context of a factory, typed as T.
    /// </summary>
    public class UnitOfWork<T> where T : DbContext
    {
        private readonly IDbContextFactory _factory;

        public UnitOfWork(IDbContextFactory factory)
        {
            _factory = factory;
        }

        public T DataContext => _factory.GetDBContext() as T;
    }
}
