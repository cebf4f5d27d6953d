// Stand-in for the Kdbndp ADO.NET provider (Kingbase database driver; no registry serves it).
// It only lets code recognise a Kingbase connection; it cannot reach a server.
using System;
using System.Data;
using System.Data.Common;

namespace Kdbndp
{
    /// <summary>
    /// Keeps a connection string and reads Database and Server (else Host) from it, but, unlike the
    /// real Kdbndp provider, Open, commands and transactions throw and State is always Closed.
    /// </summary>
    public class KdbndpConnection : DbConnection
    {
        private const string NoDriver = "The Kingbase driver (Kdbndp) is not available in this build; a KdbndpConnection cannot be opened.";
        private readonly DbConnectionStringBuilder settings = new DbConnectionStringBuilder();

        public KdbndpConnection()
        {
        }

        public KdbndpConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString
        {
            get => settings.ConnectionString;
            set => settings.ConnectionString = value ?? "";
        }

        public override string Database => Setting("Database");

        public override string DataSource => Setting("Server") ?? Setting("Host");

        public override string ServerVersion => throw new InvalidOperationException(NoDriver);

        public override ConnectionState State => ConnectionState.Closed;

        private string Setting(string key) => settings.TryGetValue(key, out var value) ? value?.ToString() : null;

        public override void Open() => throw new NotSupportedException(NoDriver);

        public override void Close()
        {
        }

        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException(NoDriver);

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw new NotSupportedException(NoDriver);

        protected override DbCommand CreateDbCommand() => throw new NotSupportedException(NoDriver);
    }
}
