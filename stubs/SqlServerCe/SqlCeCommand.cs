// Stands in for SQL Server Compact (System.Data.SqlServerCe): commands, their positional ?
// parameters and the data adapter, run on SQLite through Mono.Data.Sqlite.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Each execution builds a new SqliteCommand on the connection's SQLite connection. Unlike SQL
    /// Server Compact, CommandTimeout and Transaction are stored but never handed to SQLite, and
    /// Prepare does nothing.
    /// </summary>
    public sealed class SqlCeCommand : DbCommand
    {
        SqlCeConnection connection;
        readonly SqlCeParameterCollection parameters = new SqlCeParameterCollection();

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            CommandText = commandText;
            this.connection = connection;
        }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbTransaction DbTransaction { get; set; }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set { connection = (SqlCeConnection)value; }
        }

        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }

        protected override DbParameter CreateDbParameter()
        {
            return new SqlCeParameter(null, SqlDbType.NVarChar, 0, null);
        }

        // The parameters are bound in order to the ? marks of the text, as SQL Server Compact does.
        SqliteCommand ToSqlite()
        {
            SqliteCommand cmd = new SqliteCommand(CommandText, connection.Inner);
            foreach (SqlCeParameter p in parameters)
                cmd.Parameters.Add(new SqliteParameter(p.DbType, p.Value ?? DBNull.Value));
            return cmd;
        }

        public override int ExecuteNonQuery()
        {
            return SqlCeException.Run(() => ToSqlite().ExecuteNonQuery());
        }

        public override object ExecuteScalar()
        {
            return SqlCeException.Run(() => ToSqlite().ExecuteScalar());
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return SqlCeException.Run(() => ToSqlite().ExecuteReader(behavior));
        }

        public override void Prepare() { }
        public override void Cancel() { }
    }

    public sealed class SqlCeParameter : DbParameter
    {
        public SqlCeParameter(string parameterName, SqlDbType dbType, int size, string sourceColumn)
        {
            ParameterName = parameterName;
            // Every SqlDbType other than Int becomes DbType.String here, whereas SQL Server
            // Compact maps each type to its own DbType, such as DateTime to DbType.DateTime.
            DbType = dbType == SqlDbType.Int ? DbType.Int32 : DbType.String;
            Size = size;
            SourceColumn = sourceColumn;
            SourceVersion = DataRowVersion.Current;
        }

        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() { DbType = DbType.String; }
    }

    public sealed class SqlCeParameterCollection : DbParameterCollection
    {
        readonly List<SqlCeParameter> items = new List<SqlCeParameter>();

        public override int Count { get { return items.Count; } }
        public override object SyncRoot { get { return items; } }
        public override int Add(object value) { items.Add((SqlCeParameter)value); return items.Count - 1; }
        public override void AddRange(Array values) { foreach (object v in values) Add(v); }
        public override void Clear() { items.Clear(); }
        public override bool Contains(object value) { return items.Contains(value as SqlCeParameter); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return items.GetEnumerator(); }
        public override int IndexOf(object value) { return items.IndexOf(value as SqlCeParameter); }
        public override int IndexOf(string parameterName) { return items.FindIndex(p => p.ParameterName == parameterName); }
        public override void Insert(int index, object value) { items.Insert(index, (SqlCeParameter)value); }
        public override void Remove(object value) { items.Remove(value as SqlCeParameter); }
        public override void RemoveAt(int index) { items.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { items.RemoveAt(IndexOf(parameterName)); }
        protected override DbParameter GetParameter(int index) { return items[index]; }
        protected override DbParameter GetParameter(string parameterName) { return items[IndexOf(parameterName)]; }
        protected override void SetParameter(int index, DbParameter value) { items[index] = (SqlCeParameter)value; }
        protected override void SetParameter(string parameterName, DbParameter value) { items[IndexOf(parameterName)] = (SqlCeParameter)value; }
    }

    /// <summary>Fills and updates through DbDataAdapter's own work with the commands above.</summary>
    public sealed class SqlCeDataAdapter : DbDataAdapter
    {
        public SqlCeDataAdapter(string selectCommandText, SqlCeConnection connection)
        {
            SelectCommand = new SqlCeCommand(selectCommandText, connection);
        }
    }
}
