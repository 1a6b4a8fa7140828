/*
 * Tests C1ExpressTable when its rows come from SQL text, a stored procedure or a supplied
 * DataAdapter instead of a named database table. It also covers an ODBC connection, the
 * C1ExpressView wrapper and the rules on C1ExpressField. List reads the DataView that a component
 * exposes to binding. SqlTable builds a table that creates its own connection and runs a given
 * SELECT statement.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Odbc;
using C1.Data.Express;
using C1.Data.Express.Designers;
using C1.Data.SchemaObjects;
using Xunit;

namespace C1.Data.Tests
{
	public class SqlTableAndViewTests
	{
		public SqlTableAndViewTests()
		{
			Db.Reset();
		}

		static DataView List(object source)
		{
			return (DataView)((IListSource)source).GetList();
		}

		static C1ExpressTable SqlTable(string connectionString, string sql)
		{
			C1ExpressTable table = new C1ExpressTable();
			table.ConnectionString = connectionString;
			table.SelectCommandText = sql;
			return table;
		}

		[Fact]
		public void SqlTableFillsWithTheQueryOrProcedureRows()
		{
			C1ExpressTable table = SqlTable(Db.OleDb, "SELECT id, name FROM customers WHERE city IS NOT NULL ORDER BY id");
			// Setting SelectCommandText makes the table SQL-based: DbTableName stays empty and the
			// fields are the query's columns, id and name. The WHERE clause leaves two rows.
			Assert.True(C1ExpressDesignTimeHelper.IsSqlBased(table));
			Assert.Equal("", table.DbTableName);
			Assert.Equal(new[] {"id", "name"}, new[] {table.Fields[0].Name, table.Fields[1].Name});
			Assert.Equal(2, List(table).Count);
			int moves = 0;
			table.CurrentRowChanged += delegate {moves++;};
			// A bare BindingContext is enough for a position change to raise CurrentRowChanged.
			new System.Windows.Forms.BindingContext()[table].Position = 1;
			Assert.Equal(1, moves);

			C1ExpressTable procedure = new C1ExpressTable {ConnectionString = Db.OleDb, SelectCommandType = CommandTypeEnum.StoredProcedure};
			procedure.SelectCommandText = "big_orders";
			DataView rows = List(procedure);
			Assert.Equal(1, rows.Count);
			Assert.Equal(99.99m, rows[0]["amount"]);
		}

		[Fact]
		public void DataAdapterFillsASqlTableAndIsRefusedElsewhere()
		{
			C1ExpressTable designed = SqlTable(Db.OleDb, "SELECT id, name FROM customers");
			C1ExpressTable table = Db.Redesigned(designed,
				t => t.DataAdapter = new OdbcDataAdapter("SELECT id, name FROM customers WHERE id = 2", new OdbcConnection(Db.Odbc)));
			DataView rows = List(table);
			Assert.Equal(1, rows.Count);
			Assert.Equal("Bob", rows[0]["name"]);

			// Only types derived from DbDataAdapter are accepted, and a table described by
			// DbTableName refuses any adapter. Both cases raise C1DataException.
			Exception ex = Assert.Throws<C1DataException>(() => table.DataAdapter = new NotADbDataAdapter());
			Assert.Equal("C1ExpressTable.DataAdapter must inherit from System.Data.Common.DbDataAdapter.", ex.Message);
			C1ExpressTable plain = new C1ExpressTable {ConnectionString = Db.OleDb, DbTableName = "customers"};
			ex = Assert.Throws<C1DataException>(() => plain.DataAdapter = new OdbcDataAdapter());
			Assert.StartsWith("C1ExpressTable.DataAdapter property can be specified only", ex.Message);
		}

		[Fact]
		public void OdbcConnectionFillsASqlTable()
		{
			C1ExpressConnection connection = new C1ExpressConnection();
			connection.ConnectionType = ConnectionTypeEnum.Odbc;
			connection.ConnectionString = Db.Odbc;
			// OwnDBConnection exposes the underlying OdbcConnection. The connection's Database
			// mirrors it, and DataSource comes back empty.
			OdbcConnection odbc = (OdbcConnection)C1ExpressDesignTimeHelper.OwnDBConnection(connection);
			Assert.Equal(Db.Odbc, odbc.ConnectionString);
			Assert.Equal(odbc.Database, connection.Database);
			Assert.Equal("", connection.DataSource);
			C1ExpressTable table = new C1ExpressTable();
			table.ConnectionComponent = connection;
			table.SelectCommandText = "SELECT name, city FROM customers ORDER BY name";
			connection.Fill();
			DataView rows = List(table);
			Assert.Equal(3, rows.Count);
			// Ordered by name, the first row is Alice's, whose city is Oslo.
			Assert.Equal("Oslo", rows[0]["city"]);
			Assert.IsType<C1CustomConnection>(connection.Connection);
		}

		[Fact]
		public void ExpressViewServesTheTableRows()
		{
			C1ExpressTable table = new C1ExpressTable {ConnectionString = Db.OleDb, DbTableName = "customers"};
			C1ExpressView view = new C1ExpressView();
			view.ExpressTable = table;
			Assert.Equal(3, List(view).Count);
			view.ExpressTable = null;
			// Once ExpressTable is cleared, the view offers no list at all: null, not an empty
			// view.
			Assert.Null(List(view));

			table.FullComponentName = "Form1.customers";
			C1ExpressView designed = new C1ExpressView();
			((ISupportInitialize)designed).BeginInit();
			// During initialization FullTableName is only a name. EndInit resolves it to the table
			// with the matching FullComponentName, and the view then takes that table's name and
			// rows.
			designed.FullTableName = "Form1.customers";
			((ISupportInitialize)designed).EndInit();
			Assert.Same(table, designed.ExpressTable);
			Assert.Equal("customers", designed.TableName);
			Assert.Equal(3, List(designed).Count);
		}

		[Fact]
		public void FieldsRenameMapAndGuardTheKey()
		{
			C1ExpressTable table = new C1ExpressTable {ConnectionString = Db.OleDb, DbTableName = "customers", FillSort = "id"};
			C1ExpressField city = table.Fields["city"];
			city.Name = "Town";
			Assert.Equal("Town", table.Fields[2].Name);
			// The uniqueness check ignores case, so NAME clashes with name. A blank name is
			// refused.
			Assert.Equal("Field name is not unique", Assert.Throws<Exception>(() => city.Name = "NAME").Message);
			Assert.Equal("Please specify non-empty field name", Assert.Throws<Exception>(() => city.Name = " ").Message);

			// A field created with only its table gets the name ExpressField. An unknown
			// DbFieldName is refused and the previous one is kept.
			C1ExpressField extra = new C1ExpressField(table);
			Assert.Equal("ExpressField", extra.Name);
			extra.DbFieldName = "name";
			Assert.Equal("Invalid field name", Assert.Throws<Exception>(() => extra.DbFieldName = "nosuch").Message);
			Assert.Equal("name", extra.DbFieldName);
			// Index 0 is id, the primary key, so removing it throws.
			Assert.Equal("Deleting a PrimaryKey field is not allowed.", Assert.Throws<Exception>(() => table.Fields.RemoveAt(0)).Message);

			city.ReadOnly = true;
			city.MaxLength = 10;
			// ReadOnly and MaxLength pass through to the schema field and to the filled
			// DataColumn. The extra field, mapped to name, reads Alice in the first row by id.
			Assert.True(((DbTableField)table.TableView.Fields["Town"].TableField).ReadOnly);
			DataView rows = List(table);
			Assert.True(rows.Table.Columns["Town"].ReadOnly);
			Assert.Equal(10, rows.Table.Columns["Town"].MaxLength);
			Assert.Equal("Alice", rows[0]["ExpressField"]);
		}

		/// <summary>
		/// An adapter that is no DbDataAdapter.
		/// </summary>
		class NotADbDataAdapter : IDbDataAdapter
		{
			public IDbCommand SelectCommand {get; set;}
			public IDbCommand InsertCommand {get; set;}
			public IDbCommand UpdateCommand {get; set;}
			public IDbCommand DeleteCommand {get; set;}
			public MissingMappingAction MissingMappingAction {get; set;}
			public MissingSchemaAction MissingSchemaAction {get; set;}
			public ITableMappingCollection TableMappings {get {return null;}}
			public DataTable[] FillSchema(DataSet dataSet, SchemaType schemaType) {throw new NotSupportedException();}
			public int Fill(DataSet dataSet) {throw new NotSupportedException();}
			public IDataParameter[] GetFillParameters() {throw new NotSupportedException();}
			public int Update(DataSet dataSet) {throw new NotSupportedException();}
		}
	}
}
