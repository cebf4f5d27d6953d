/*
 * Creates one context of type T per factory instance, which is identified by a fresh GUID string.
 * When that context is an AllevikDbContext, it receives a connection taken lazily from a
 * connection manager and then cached. Disposing the factory disposes the context it created.
 */
using System;
using System.Data;
using System.Data.Common;
using Microsoft.EntityFrameworkCore;

namespace Allevik.FrameWorkCore.EFEx
{
    public class DbContextFactory<T> : Disposable, IDbContextFactory where T : DbContext, new()
    {
        DbContext _context;
        IDbConnection _dbConnection = null;
        readonly IDbConnectionManager _connectionManager;
        public string Id { get; }
        public DbContextFactory(IDbConnectionManager connectionManager = null)
        {
            Id = Guid.NewGuid().ToString();
            _connectionManager = connectionManager ?? new ConnectionManager();
        }
        public DbConnection DbConnection
        {
            get
            {
                // Once a connection is cached or set, later changes in the manager are not seen.
                // The as-cast yields null for an IDbConnection that is not a DbConnection.
                if (_dbConnection != null)
                {
                    return _dbConnection as DbConnection;
                }

                if (_connectionManager?.DbConnection != null)
                {
                    _dbConnection = _connectionManager.DbConnection;
                }

                return _dbConnection as DbConnection;
            }
            set => _dbConnection = value;
        }

        public DbContext GetDBContext()
        {
            if (_context == null)
            {
                _context = new T();
                // Only a AllevikDbContext gets the shared connection; any other DbContext type
                // keeps its own connection settings.
                if (_context is AllevikDbContext allevikDbContext)
                {
                    // Assigned only at creation, so setting DbConnection afterwards does not reach
                    // an already created context.
                    allevikDbContext.Connection = DbConnection;
                }
            }

            return _context;
        }

        protected override void DisposeCore()
        {
            this._context?.Dispose();
        }
    }
}
