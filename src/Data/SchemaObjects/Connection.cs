using System;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Reflection;

namespace C1.Data.SchemaObjects
{
	/// <summary>
	/// The kinds of connection. Names of one provider share one value: the Express components
	/// use the first spelling, the schema importer the second.
	/// </summary>
	public enum ConnectionTypeEnum
	{
		OleDb = 0,
		ADO = OleDb,
		OleDBConnection = OleDb,
		SqlClient = 1,
		SQLConnection = SqlClient,
		OracleClient = 2,
		MSOracleConnection = OracleClient,
		Odbc = 3,
		CustomConnection = Odbc,
		OracleConnection = 4,
		BorDPConnection = 5
	}

	public enum CommandTypeEnum
	{
		Text,
		StoredProcedure
	}

	/// <summary>
	/// How names are quoted in generated SQL.
	/// </summary>
	public class SqlInfo
	{
		private bool alwaysEscapeNames = true;
		private string left = "\"";
		private string right = "\"";

		public bool AlwaysEscapeNames {get {return alwaysEscapeNames;} set {alwaysEscapeNames = value;}}
		public string LeftNameQuotationMark {get {return left;}}
		public string RightNameQuotationMark {get {return right;}}

		internal void SetQuotationMarks(string leftMark, string rightMark)
		{
			left = leftMark;
			right = rightMark;
		}
	}

	/// <summary>
	/// A database connection of the schema; each kind creates its provider's objects.
	/// </summary>
	public abstract class Connection : IDisposable
	{
		private Schema schema;
		private string name = "";
		private string connectionString = "";
		private SqlInfo sqlInfo = new SqlInfo();
		private IDbConnection dbConnection;

		protected Connection() : this(null)
		{
		}

		protected Connection(Schema schema)
		{
			this.schema = schema;
			if (schema != null)
				schema.Connections.AddItem(this);
			SetDefaultSqlSettings();
		}

		/// <summary>
		/// Creates a connection of the given kind in the schema.
		/// </summary>
		public static Connection CreateConnection(Schema schema, ConnectionTypeEnum connectionType)
		{
			switch (connectionType)
			{
				case ConnectionTypeEnum.SqlClient: return new C1SqlServerConnection(schema);
				case ConnectionTypeEnum.OracleClient: return new C1MSOracleConnection(schema);
				case ConnectionTypeEnum.Odbc: return new C1CustomConnection(schema);
				case ConnectionTypeEnum.OracleConnection: return new C1OracleConnection(schema);
				case ConnectionTypeEnum.BorDPConnection: return new C1BorlandDPConnection(schema);
				default: return new C1OleDbConnection(schema);
			}
		}

		public Schema Schema {get {return schema;}}
		public string Name {get {return name;} set {name = value;}}
		public string ConnectionString {get {return connectionString;} set {connectionString = value == null ? "" : value;}}
		public SqlInfo SqlInfo {get {return sqlInfo;}}
		public abstract ConnectionTypeEnum ConnectionType {get;}

		/// <summary>
		/// The provider's enum of native parameter types.
		/// </summary>
		public abstract Type NativeDBTypeEnum {get;}

		/// <summary>
		/// The name of the provider parameter's property that takes a NativeDBTypeEnum value.
		/// </summary>
		protected abstract string NativeTypePropertyName {get;}

		/// <summary>
		/// Creates a new provider connection with this connection string.
		/// </summary>
		public IDbConnection CreateDBConnection()
		{
			IDbConnection conn = NewDbConnection();
			if (connectionString.Length != 0)
				conn.ConnectionString = connectionString;
			return conn;
		}

		protected abstract IDbConnection NewDbConnection();

		/// <summary>
		/// The provider connection that Open, Close and CreateCommand work on.
		/// </summary>
		public IDbConnection DbConnection
		{
			get
			{
				if (dbConnection == null)
					dbConnection = NewDbConnection();
				return dbConnection;
			}
		}

		/// <summary>
		/// Sets the provider's quotation marks for names.
		/// </summary>
		public virtual void SetDefaultSqlSettings()
		{
			sqlInfo.SetQuotationMarks("\"", "\"");
		}

		public void Open()
		{
			IDbConnection conn = DbConnection;
			if (conn.State != ConnectionState.Closed)
				return;
			if (conn.ConnectionString != connectionString)
				conn.ConnectionString = connectionString;
			conn.Open();
		}

		public void Close()
		{
			if (dbConnection != null)
				dbConnection.Close();
		}

		public void Dispose()
		{
			if (dbConnection != null)
				dbConnection.Dispose();
			dbConnection = null;
		}

		/// <summary>
		/// Creates a command on DbConnection; prepare asks the provider to prepare it.
		/// </summary>
		public IDbCommand CreateCommand(CommandTypeEnum commandType, string commandText, bool prepare)
		{
			IDbCommand cmd = DbConnection.CreateCommand();
			cmd.CommandText = commandText;
			cmd.CommandType = commandType == CommandTypeEnum.StoredProcedure ? CommandType.StoredProcedure : CommandType.Text;
			if (prepare)
				cmd.Prepare();
			return cmd;
		}

		public IDbDataParameter CreateParameter()
		{
			using (IDbCommand cmd = DbConnection.CreateCommand())
				return cmd.CreateParameter();
		}

		/// <summary>
		/// The parameter marker for generated SQL: '?' for OLE DB and ODBC.
		/// </summary>
		internal virtual string ParameterMarker(string parameterName)
		{
			return "?";
		}

		/// <summary>
		/// The query that reads the value an auto-increment field got on the last insert.
		/// </summary>
		internal virtual string IdentitySql(DbTableField field)
		{
			return "SELECT @@IDENTITY";
		}

		/// <summary>
		/// Maps a database type name to a value of NativeDBTypeEnum, or -1 when none matches.
		/// </summary>
		public int GetNativeDBTypeFromInternalType(string typeName)
		{
			Type enumType = NativeDBTypeEnum;
			if (enumType == null || typeName == null)
				return -1;
			string name = typeName.Replace(" ", "").Replace("_", "");
			foreach (string enumName in Enum.GetNames(enumType))
				if (string.Compare(enumName, name, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
					return Convert.ToInt32(Enum.Parse(enumType, enumName), System.Globalization.CultureInfo.InvariantCulture);
			return -1;
		}

		/// <summary>
		/// Sets a parameter's native type; -1 sets the DbType that fits type instead.
		/// </summary>
		public void SetNativeDBType(IDbDataParameter parameter, int nativeDbType, Type type)
		{
			PropertyInfo p = parameter.GetType().GetProperty(NativeTypePropertyName);
			if (nativeDbType != -1 && p != null && NativeDBTypeEnum != null)
				p.SetValue(parameter, Enum.ToObject(NativeDBTypeEnum, nativeDbType), null);
			else if (type != null && type != typeof(object))
				parameter.DbType = DbTypeOf(type);
		}

		internal static DbType DbTypeOf(Type type)
		{
			if (type == typeof(byte[])) return DbType.Binary;
			if (type == typeof(Guid)) return DbType.Guid;
			if (type == typeof(TimeSpan)) return DbType.Time;
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Boolean: return DbType.Boolean;
				case TypeCode.Byte: return DbType.Byte;
				case TypeCode.SByte: return DbType.SByte;
				case TypeCode.Int16: return DbType.Int16;
				case TypeCode.UInt16: return DbType.UInt16;
				case TypeCode.Int32: return DbType.Int32;
				case TypeCode.UInt32: return DbType.UInt32;
				case TypeCode.Int64: return DbType.Int64;
				case TypeCode.UInt64: return DbType.UInt64;
				case TypeCode.Single: return DbType.Single;
				case TypeCode.Double: return DbType.Double;
				case TypeCode.Decimal: return DbType.Decimal;
				case TypeCode.DateTime: return DbType.DateTime;
				default: return DbType.String;
			}
		}
	}

	/// <summary>
	/// An OLE DB connection.
	/// </summary>
	public class C1OleDbConnection : Connection
	{
		public C1OleDbConnection() {}
		public C1OleDbConnection(Schema schema) : base(schema) {}
		public override ConnectionTypeEnum ConnectionType {get {return ConnectionTypeEnum.OleDb;}}
		public override Type NativeDBTypeEnum {get {return typeof(OleDbType);}}
		protected override string NativeTypePropertyName {get {return "OleDbType";}}
		protected override IDbConnection NewDbConnection() {return new OleDbConnection();}
	}

	/// <summary>
	/// A SQL Server connection (System.Data.SqlClient).
	/// </summary>
	public class C1SqlServerConnection : Connection
	{
		public C1SqlServerConnection() {}
		public C1SqlServerConnection(Schema schema) : base(schema) {}
		public override ConnectionTypeEnum ConnectionType {get {return ConnectionTypeEnum.SqlClient;}}
		public override Type NativeDBTypeEnum {get {return typeof(SqlDbType);}}
		protected override string NativeTypePropertyName {get {return "SqlDbType";}}
		protected override IDbConnection NewDbConnection() {return new SqlConnection();}
		public override void SetDefaultSqlSettings() {SqlInfo.SetQuotationMarks("[", "]");}
		internal override string ParameterMarker(string parameterName) {return "@" + parameterName;}
	}

	/// <summary>
	/// An Oracle connection through Oracle's own provider, loaded by name.
	/// </summary>
	public class C1OracleConnection : Connection
	{
		private const string ProviderAssembly = "Oracle.DataAccess";
		public C1OracleConnection() {}
		public C1OracleConnection(Schema schema) : base(schema) {}
		public override ConnectionTypeEnum ConnectionType {get {return ConnectionTypeEnum.OracleConnection;}}
		public override Type NativeDBTypeEnum {get {return Type.GetType("Oracle.DataAccess.Client.OracleDbType, " + ProviderAssembly);}}
		protected override string NativeTypePropertyName {get {return "OracleDbType";}}
		protected override IDbConnection NewDbConnection()
		{
			return (IDbConnection)Activator.CreateInstance(Type.GetType("Oracle.DataAccess.Client.OracleConnection, " + ProviderAssembly, true));
		}
		internal override string ParameterMarker(string parameterName) {return ":" + parameterName;}
		internal override string IdentitySql(DbTableField field) {return "SELECT " + field.AutoIncrementSequenceName + ".CURRVAL FROM DUAL";}
	}

	/// <summary>
	/// An Oracle connection through System.Data.OracleClient.
	/// </summary>
	public class C1MSOracleConnection : Connection
	{
		public C1MSOracleConnection() {}
		public C1MSOracleConnection(Schema schema) : base(schema) {}
		public override ConnectionTypeEnum ConnectionType {get {return ConnectionTypeEnum.OracleClient;}}
		public override Type NativeDBTypeEnum {get {return typeof(System.Data.OracleClient.OracleType);}}
		protected override string NativeTypePropertyName {get {return "OracleType";}}
		protected override IDbConnection NewDbConnection() {return new System.Data.OracleClient.OracleConnection();}
		internal override string ParameterMarker(string parameterName) {return ":" + parameterName;}
		internal override string IdentitySql(DbTableField field) {return "SELECT " + field.AutoIncrementSequenceName + ".CURRVAL FROM DUAL";}
	}

	/// <summary>
	/// A connection through the Borland Data Provider, loaded by BdpServices.
	/// </summary>
	public class C1BorlandDPConnection : Connection
	{
		public C1BorlandDPConnection() {}
		public C1BorlandDPConnection(Schema schema) : base(schema) {}
		public override ConnectionTypeEnum ConnectionType {get {return ConnectionTypeEnum.BorDPConnection;}}
		public override Type NativeDBTypeEnum
		{
			get {return BdpServices.CommonAssembly == null ? null : BdpServices.CommonAssembly.GetType("Borland.Data.Common.BdpType");}
		}
		protected override string NativeTypePropertyName {get {return "BdpType";}}
		protected override IDbConnection NewDbConnection() {return (IDbConnection)Activator.CreateInstance(BdpServices.BdpConnectionType);}
	}

	/// <summary>
	/// A connection through ODBC (System.Data.Odbc).
	/// </summary>
	public class C1CustomConnection : Connection
	{
		public C1CustomConnection() {}
		public C1CustomConnection(Schema schema) : base(schema) {}
		public override ConnectionTypeEnum ConnectionType {get {return ConnectionTypeEnum.Odbc;}}
		public override Type NativeDBTypeEnum {get {return typeof(OdbcType);}}
		protected override string NativeTypePropertyName {get {return "OdbcType";}}
		protected override IDbConnection NewDbConnection() {return new OdbcConnection();}
	}
}
