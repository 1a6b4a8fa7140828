// OLE DB stand-in over ODBC for non-Windows builds: Mono has no OLE DB, so the library is built
// with these System.Data.OleDb types off Windows. Here: OleDbCommand (run through an OdbcCommand;
// readers are Mono's OdbcDataReader) and OleDbDataAdapter.
using System.ComponentModel;
using System.Data.Common;
using System.Data.Odbc;
using System.Text;

namespace System.Data.OleDb
{
    /// <summary>A command with '?' parameter markers, run over the connection's ODBC connection.</summary>
    public sealed class OleDbCommand : DbCommand
    {
        string _commandText = "";
        int _commandTimeout = 30;
        CommandType _commandType = CommandType.Text;
        OleDbConnection _connection;
        OleDbTransaction _transaction;
        readonly OleDbParameterCollection _parameters = new OleDbParameterCollection();
        OdbcCommand _odbc;

        public OleDbCommand() { UpdatedRowSource = UpdateRowSource.Both; DesignTimeVisible = true; }
        public OleDbCommand(string commandText) : this() { CommandText = commandText; }
        public OleDbCommand(string commandText, OleDbConnection connection) : this(commandText) { _connection = connection; }
        public OleDbCommand(string commandText, OleDbConnection connection, OleDbTransaction transaction)
            : this(commandText, connection) { _transaction = transaction; }

        public override string CommandText { get { return _commandText; } set { _commandText = value ?? ""; } }
        public override int CommandTimeout
        {
            get { return _commandTimeout; }
            set { if (value < 0) throw new ArgumentException("CommandTimeout must not be negative."); _commandTimeout = value; }
        }
        public override CommandType CommandType { get { return _commandType; } set { _commandType = value; } }
        public new OleDbConnection Connection { get { return _connection; } set { _connection = value; } }
        protected override DbConnection DbConnection
        {
            get { return _connection; }
            set { _connection = (OleDbConnection)value; }
        }
        public new OleDbParameterCollection Parameters { get { return _parameters; } }
        protected override DbParameterCollection DbParameterCollection { get { return _parameters; } }
        public new OleDbTransaction Transaction { get { return _transaction; } set { _transaction = value; } }
        protected override DbTransaction DbTransaction
        {
            get { return _transaction; }
            set { _transaction = (OleDbTransaction)value; }
        }
        [DefaultValue(true), DesignOnly(true), Browsable(false)]
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }

        public new OleDbParameter CreateParameter() { return new OleDbParameter(); }
        protected override DbParameter CreateDbParameter() { return CreateParameter(); }

        public override void Cancel() { if (_odbc != null) _odbc.Cancel(); }
        /// <summary>
        /// Prepare does nothing in this stub. In System.Data.OleDb, Prepare prepares the command on
        /// the provider.
        /// </summary>
        public override void Prepare() { }

        public override int ExecuteNonQuery()
        {
            OdbcCommand c = Bind();
            int n = c.ExecuteNonQuery();
            CopyOutputs(c);
            return n;
        }

        public override object ExecuteScalar()
        {
            OdbcCommand c = Bind();
            object v = c.ExecuteScalar();
            CopyOutputs(c);
            return v;
        }

        // The reader is Mono's OdbcDataReader. SchemaOnly describes the statement without
        // running it; KeyInfo is added to it so that GetSchemaTable fills IsKey.
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            if ((behavior & CommandBehavior.SchemaOnly) != 0) behavior |= CommandBehavior.KeyInfo;
            return Bind().ExecuteReader(behavior);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _odbc != null) { _odbc.Dispose(); _odbc = null; }
            base.Dispose(disposing);
        }

        // Prepares the ODBC command: SQL text, timeout, transaction and the parameters in order.
        // A stored procedure (a PostgreSQL function) runs as SELECT * FROM name(?,...) with one
        // marker per input or input/output parameter; TableDirect as SELECT * FROM name; SELECT @@IDENTITY
        // as SELECT lastval().
        OdbcCommand Bind()
        {
            if (_connection == null) throw new InvalidOperationException("The Connection property has not been initialized.");
            _odbc = _connection.NewOdbcCommand(_odbc, _transaction);
            _odbc.CommandTimeout = _commandTimeout;
            _odbc.CommandType = CommandType.Text;
            _odbc.Parameters.Clear();
            string text = _commandText;
            if (_commandType == CommandType.StoredProcedure)
            {
                var sql = new StringBuilder("SELECT * FROM ").Append(text.Trim()).Append('(');
                foreach (OleDbParameter p in _parameters)
                {
                    // Only input and input/output parameters are sent to the function. CopyOutputs
                    // also returns early for stored procedures, so every output or return-value
                    // parameter keeps the Value it had before. The library's OleDbCommand binds
                    // those parameters and fills them after the call.
                    if (p.Direction != ParameterDirection.Input && p.Direction != ParameterDirection.InputOutput) continue;
                    if (_odbc.Parameters.Count > 0) sql.Append(',');
                    sql.Append('?');
                    _odbc.Parameters.Add(p.ToOdbc()).Direction = ParameterDirection.Input;
                }
                text = sql.Append(')').ToString();
            }
            else
            {
                if (_commandType == CommandType.TableDirect) text = "SELECT * FROM " + text;
                // The provider's last identity value is PostgreSQL's last sequence value.
                if (string.Equals(text.Trim(), "SELECT @@IDENTITY", StringComparison.OrdinalIgnoreCase)) text = "SELECT lastval()";
                foreach (OleDbParameter p in _parameters) _odbc.Parameters.Add(p.ToOdbc());
            }
            _odbc.CommandText = text;
            return _odbc;
        }

        void CopyOutputs(OdbcCommand c)
        {
            if (_commandType == CommandType.StoredProcedure) return;
            for (int i = 0; i < _parameters.Count && i < c.Parameters.Count; i++)
                if (_parameters[i].Direction != ParameterDirection.Input) _parameters[i].Value = c.Parameters[i].Value;
        }
    }

    /// <summary>Fills and updates DataSets with OleDbCommands.</summary>
    public sealed class OleDbDataAdapter : DbDataAdapter, IDbDataAdapter
    {
        OleDbCommand _select, _insert, _update, _delete;

        public OleDbDataAdapter() { }
        public OleDbDataAdapter(OleDbCommand selectCommand) { _select = selectCommand; }
        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            _select = new OleDbCommand(selectCommandText, selectConnection);
        }

        public new OleDbCommand SelectCommand { get { return _select; } set { _select = value; } }
        public new OleDbCommand InsertCommand { get { return _insert; } set { _insert = value; } }
        public new OleDbCommand UpdateCommand { get { return _update; } set { _update = value; } }
        public new OleDbCommand DeleteCommand { get { return _delete; } set { _delete = value; } }
        IDbCommand IDbDataAdapter.SelectCommand { get { return _select; } set { _select = (OleDbCommand)value; } }
        IDbCommand IDbDataAdapter.InsertCommand { get { return _insert; } set { _insert = (OleDbCommand)value; } }
        IDbCommand IDbDataAdapter.UpdateCommand { get { return _update; } set { _update = (OleDbCommand)value; } }
        IDbCommand IDbDataAdapter.DeleteCommand { get { return _delete; } set { _delete = (OleDbCommand)value; } }
    }
}
