// Stands in for SQL Server Compact (System.Data.SqlServerCe): its exception and errors, made from
// the errors of SQLite, which does the work.
using System.Collections;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Each SqliteException from Run becomes a SqlCeException with one SqlCeError, coded only as
    /// DB_E_DUPLICATETABLEID or E_FAIL, with fixed blank error parameters, unlike SQL Server
    /// Compact's detailed errors.
    /// </summary>
    public sealed class SqlCeException : DbException
    {
        const int DB_E_DUPLICATETABLEID = unchecked((int)0x80040E3F);
        const int E_FAIL = unchecked((int)0x80004005);

        readonly SqlCeErrorCollection errors;

        SqlCeException(string message, int hresult, int nativeError) : base(message)
        {
            HResult = hresult;
            errors = new SqlCeErrorCollection(new SqlCeError(hresult, message, nativeError));
        }

        public SqlCeErrorCollection Errors { get { return errors; } }

        internal static T Run<T>(Func<T> work)
        {
            try
            {
                return work();
            }
            catch (SqliteException e)
            {
                int hresult = e.Message.Contains("already exists") ? DB_E_DUPLICATETABLEID : E_FAIL;
                throw new SqlCeException(e.Message, hresult, (int)e.ErrorCode);
            }
        }
    }

    public sealed class SqlCeErrorCollection : IEnumerable
    {
        readonly SqlCeError[] errors;

        internal SqlCeErrorCollection(params SqlCeError[] errors)
        {
            this.errors = errors;
        }

        public IEnumerator GetEnumerator() { return errors.GetEnumerator(); }
    }

    public sealed class SqlCeError
    {
        internal SqlCeError(int hresult, string message, int nativeError)
        {
            HResult = hresult;
            Message = message;
            NativeError = nativeError;
        }

        public int HResult { get; private set; }
        public string Message { get; private set; }
        public int NativeError { get; private set; }
        public string Source { get { return "SQLite"; } }
        public int[] NumericErrorParameters { get { return new int[3]; } }
        public string[] ErrorParameters { get { return new[] { "", "", "" }; } }
    }
}
