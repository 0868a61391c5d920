// Stands in for SQL Server Compact (System.Data.SqlServerCe): the engine and the connection,
// with the work handed to SQLite through Mono.Data.Sqlite.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeEngine : IDisposable
    {
        readonly string connectionString;

        public SqlCeEngine(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>Makes the empty database file that "Data Source = path" names.</summary>
        public void CreateDatabase()
        {
            SqlCeException.Run(() => { SqliteConnection.CreateFile(SqlCeConnection.DataSourceOf(connectionString)); return 0; });
        }

        public void Dispose() { }
    }

    public sealed class SqlCeConnection : DbConnection
    {
        internal readonly SqliteConnection Inner;
        string connectionString;

        public SqlCeConnection(string connectionString)
        {
            this.connectionString = connectionString;
            // As with SQL Server Compact, opening a file that is not there fails.
            Inner = new SqliteConnection("Data Source=" + DataSourceOf(connectionString) + ";FailIfMissing=True");
        }

        // A Windows path such as \Program\Datos.sdf names the same file here.
        internal static string DataSourceOf(string connectionString)
        {
            string path = (string)new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"];
            return path.Replace('\\', IO.Path.DirectorySeparatorChar);
        }

        public override string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value; }
        }

        public override string Database { get { return ""; } }
        public override string DataSource { get { return DataSourceOf(connectionString); } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }

        public override void Open()
        {
            SqlCeException.Run(() => { Inner.Open(); return 0; });
        }

        public override void Close()
        {
            Inner.Close();
        }

        public new SqlCeCommand CreateCommand()
        {
            return new SqlCeCommand(null, this);
        }

        protected override DbCommand CreateDbCommand()
        {
            return CreateCommand();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            throw new NotSupportedException();
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException();
        }
    }
}
