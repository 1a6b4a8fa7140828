// OLE DB stand-in over ODBC for non-Windows builds: Mono has no OLE DB, so the library is built
// with these System.Data.OleDb types off Windows. Here: OleDbConnection (wrapping an
// OdbcConnection built from the OLE DB string "Provider=MSDASQL;Driver={...};Server=...") and
// OleDbTransaction. The schema rowsets are in OleDbSchema.cs.
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Odbc;
using System.Globalization;
using System.Text;

namespace System.Data.OleDb
{
    /// <summary>A connection to an ODBC source given in OLE DB connection string form.</summary>
    public sealed partial class OleDbConnection : DbConnection
    {
        string _connectionString = "";
        string _database;          // set by ChangeDatabase; replaces the string's Database key
        OdbcConnection _odbc;
        internal OleDbTransaction CurrentTransaction;

        public OleDbConnection() { }
        public OleDbConnection(string connectionString) { ConnectionString = connectionString; }

        /// <summary>Any string is accepted; nothing is checked until Open.</summary>
        public override string ConnectionString
        {
            get { return _connectionString; }
            set
            {
                if (State != ConnectionState.Closed) throw new InvalidOperationException("The connection is open.");
                _connectionString = value ?? "";
                _database = null;
            }
        }
        public string Provider { get { return Key("Provider") ?? ""; } }
        public override string DataSource
        {
            get { return Key("Server") ?? Key("Data Source") ?? (IsOpen ? _odbc.DataSource : ""); }
        }
        public override string Database { get { return IsOpen ? _odbc.Database : _database ?? Key("Database") ?? ""; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return _odbc == null ? ConnectionState.Closed : _odbc.State; } }
        public override int ConnectionTimeout
        {
            get
            {
                int t;
                string s = Key("Connection Timeout") ?? Key("Connect Timeout");
                return s != null && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out t) && t >= 0 ? t : 15;
            }
        }

        public override void Open()
        {
            if (State == ConnectionState.Open) throw new InvalidOperationException("The connection is already open.");
            if (_connectionString.Trim().Length == 0) throw new InvalidOperationException("The ConnectionString property has not been initialized.");
            if (_odbc != null) _odbc.Dispose();
            _odbc = new OdbcConnection(OdbcConnectionString());
            _odbc.ConnectionTimeout = ConnectionTimeout;
            _odbc.Open();
            OnStateChange(new StateChangeEventArgs(ConnectionState.Closed, ConnectionState.Open));
        }

        public override void Close()
        {
            if (_odbc == null) return;
            ConnectionState was = _odbc.State;
            CurrentTransaction = null;
            _odbc.Close();
            if (was != ConnectionState.Closed) OnStateChange(new StateChangeEventArgs(was, ConnectionState.Closed));
        }

        /// <summary>PostgreSQL cannot switch databases in a session: the connection is reopened.</summary>
        public override void ChangeDatabase(string databaseName)
        {
            if (string.IsNullOrEmpty(databaseName)) throw new ArgumentException("Database name is empty.", "databaseName");
            bool wasOpen = IsOpen;
            if (wasOpen) Close();
            _database = databaseName;
            if (wasOpen) Open();
        }

        public new OleDbTransaction BeginTransaction() { return (OleDbTransaction)BeginDbTransaction(IsolationLevel.Unspecified); }
        public new OleDbTransaction BeginTransaction(IsolationLevel isolationLevel) { return (OleDbTransaction)BeginDbTransaction(isolationLevel); }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            if (CurrentTransaction != null) throw new InvalidOperationException("The connection already has a pending transaction.");
            OdbcTransaction tx = isolationLevel == IsolationLevel.Unspecified ? Inner.BeginTransaction() : Inner.BeginTransaction(isolationLevel);
            return CurrentTransaction = new OleDbTransaction(this, tx);
        }

        public new OleDbCommand CreateCommand() { return new OleDbCommand(null, this); }
        protected override DbCommand CreateDbCommand() { return CreateCommand(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _odbc != null) { Close(); _odbc.Dispose(); _odbc = null; }
            base.Dispose(disposing);
        }

        bool IsOpen { get { return _odbc != null && _odbc.State == ConnectionState.Open; } }

        internal OdbcConnection Inner
        {
            get
            {
                if (!IsOpen) throw new InvalidOperationException("The connection is not open.");
                return _odbc;
            }
        }

        // An ODBC command on this connection, enlisted in the pending transaction (Mono's ODBC
        // refuses to run a command without it while one is pending).
        internal OdbcCommand NewOdbcCommand(OdbcCommand reuse, OleDbTransaction transaction)
        {
            OdbcCommand c = reuse ?? new OdbcCommand();
            c.Connection = Inner;
            OleDbTransaction tx = transaction ?? CurrentTransaction;
            c.Transaction = tx != null && tx.Connection == this ? tx.Inner : null;
            return c;
        }

        // The string as ODBC takes it: Provider and the OLE DB timeout keys are dropped, User ID and
        // Password become UID and PWD, a
        // ChangeDatabase name replaces Database, booleans come back as bool (BoolsAsChar=0) unless
        // the string says otherwise; everything else is passed on unchanged.
        string OdbcConnectionString()
        {
            var sb = new StringBuilder();
            bool hasBools = false;
            foreach (KeyValuePair<string, string> part in Parts(_connectionString))
            {
                string k = part.Key.ToLowerInvariant();
                if (k == "provider" || k == "connection timeout" || k == "connect timeout" || (k == "database" && _database != null)) continue;
                if (k == "boolsaschar") hasBools = true;
                // OLE DB's names for the login keys become ODBC's.
                if (k == "user id" || k == "password")
                    sb.Append(k == "user id" ? "UID" : "PWD").Append(part.Value.Substring(part.Value.IndexOf('='))).Append(';');
                else
                    sb.Append(part.Value).Append(';');
            }
            if (_database != null) sb.Append("Database=").Append(_database).Append(';');
            if (!hasBools) sb.Append("BoolsAsChar=0;");
            return sb.ToString();
        }

        // The value of a key (case-insensitive, last one wins), without {} or quotes; null if absent.
        string Key(string name)
        {
            string found = null;
            foreach (KeyValuePair<string, string> part in Parts(_connectionString))
            {
                if (!string.Equals(part.Key, name, StringComparison.OrdinalIgnoreCase)) continue;
                string v = part.Value.Substring(part.Value.IndexOf('=') + 1).Trim();
                if (v.Length >= 2 && (v[0] == '{' && v[v.Length - 1] == '}' || v[0] == '"' && v[v.Length - 1] == '"' || v[0] == '\'' && v[v.Length - 1] == '\''))
                    v = v.Substring(1, v.Length - 2);
                found = v;
            }
            return found;
        }

        // Splits "k=v;k={a;b};k='x'" into (trimmed key, raw "k=v" text). A value opening with
        // {, " or ' runs to the matching closing mark, so it may hold ';'.
        static IEnumerable<KeyValuePair<string, string>> Parts(string s)
        {
            for (int i = 0; i < s.Length; i++)
            {
                int start = i, eq = -1;
                for (; i < s.Length && s[i] != ';'; i++)
                {
                    char c = s[i];
                    if (eq < 0) { if (c == '=') eq = i; }
                    else if ((c == '{' || c == '"' || c == '\'') && s.Substring(eq + 1, i - eq - 1).Trim().Length == 0)
                    {
                        int end = s.IndexOf(c == '{' ? '}' : c, i + 1);
                        i = end < 0 ? s.Length - 1 : end;
                    }
                }
                string key = eq < 0 ? "" : s.Substring(start, eq - start).Trim();
                if (key.Length > 0) yield return new KeyValuePair<string, string>(key, s.Substring(start, i - start).Trim());
            }
        }
    }

    /// <summary>A local transaction; wraps the ODBC transaction of the connection.</summary>
    public sealed class OleDbTransaction : DbTransaction
    {
        OleDbConnection _connection;
        internal readonly OdbcTransaction Inner;
        readonly IsolationLevel _isolationLevel;

        internal OleDbTransaction(OleDbConnection connection, OdbcTransaction inner)
        {
            _connection = connection; Inner = inner; _isolationLevel = inner.IsolationLevel;
        }
        public new OleDbConnection Connection { get { return _connection; } }
        protected override DbConnection DbConnection { get { return _connection; } }
        public override IsolationLevel IsolationLevel { get { return _isolationLevel; } }
        public override void Commit() { Inner.Commit(); Done(); }
        public override void Rollback() { Inner.Rollback(); Done(); }
        protected override void Dispose(bool disposing)
        {
            if (disposing && _connection != null) { Inner.Dispose(); Done(); }
            base.Dispose(disposing);
        }
        void Done()
        {
            if (_connection != null && _connection.CurrentTransaction == this) _connection.CurrentTransaction = null;
            _connection = null;
        }
    }
}
