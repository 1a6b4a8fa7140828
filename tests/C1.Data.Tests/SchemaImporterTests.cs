/*
 * Tests SchemaImporter against the database. It covers listing tables and importing their
 * structure, fields and the customers-orders relation into a Schema, reading columns from SQL text
 * and from a stored procedure, and saving and reloading a schema. ImportBoth is the shared setup:
 * it opens an importer, selects both tables and imports them into a new Schema. The constructor
 * calls Db.Reset before each test.
 */
using System.Collections;
using System.IO;
using C1.Data.Design;
using C1.Data.SchemaObjects;
using Xunit;

namespace C1.Data.Tests
{
	public class SchemaImporterTests
	{
		public SchemaImporterTests()
		{
			Db.Reset();
		}

		static Schema ImportBoth()
		{
			Schema schema = new Schema();
			SchemaImporter importer = new SchemaImporter(schema, ConnectionTypeEnum.OleDb);
			importer.Connection = new C1OleDbConnection(schema) {ConnectionString = Db.OleDb};
			// Open fills Tables and ImportedTablesInfo with one entry per database table. Nothing
			// is imported until names are added to SelectedTables and Import runs.
			importer.Open(Db.OleDb);
			Assert.True(importer.Tables.Contains("customers"));
			Assert.True(importer.Tables.Contains("orders"));
			Assert.Equal(importer.Tables.Count, importer.ImportedTablesInfo.Count);
			importer.SelectedTables.Add("customers");
			importer.SelectedTables.Add("orders");
			importer.Import(true);
			return schema;
		}

		[Fact]
		public void ImportsTablesFieldsAndRelation()
		{
			Schema schema = ImportBoth();
			DbTableField name = (DbTableField)schema.Tables["customers"].Fields["name"];
			Assert.Equal("System.String", name.DataType);
			Assert.Equal(50, name.MaxLength);
			Assert.False(name.AllowDbNull);
			Assert.True(schema.Tables["customers"].Fields["id"].PrimaryKey);
			DbTableField id = (DbTableField)schema.Tables["orders"].Fields["id"];
			// The imported orders.id is read-only at the source, auto-incremented on insert and
			// excluded from UPDATE SET lists.
			Assert.True(id.DataSourceReadOnly);
			Assert.Equal(AutoIncrementEnum.OnInsert, id.AutoIncrement);
			Assert.Equal(FieldUpdateSetModeEnum.No, id.UpdateSet);
			DbTableField amount = (DbTableField)schema.Tables["orders"].Fields["amount"];
			Assert.Equal("System.Decimal", amount.DataType);
			Assert.Equal(10, amount.Precision);
			Assert.Equal(2, amount.Scale);

			SimpleRelation relation = (SimpleRelation)schema.Relations[0];
			Assert.True(schema.Relations.Count == 1);
			Assert.Same(schema.Tables["customers"], relation.Parent);
			// The join pairs orders.customer_id as the child field with customers.id as the parent
			// field.
			Assert.Same(schema.Tables["orders"].Fields["customer_id"], relation.Joins[0].ChildField);
			Assert.Same(schema.Tables["customers"].Fields["id"], relation.Joins[0].ParentField);
		}

		[Fact]
		public void OneTableStructureAndRetrievedFields()
		{
			Schema schema = new Schema();
			C1OleDbConnection conn = new C1OleDbConnection(schema) {ConnectionString = Db.OleDb};
			SchemaImporter importer = new SchemaImporter(schema, ConnectionTypeEnum.OleDb);
			// Passing a table list limits Tables to just those names.
			importer.Open(Db.OleDb, false, new ArrayList {"customers"});
			Assert.Equal(new[] {"customers"}, new ArrayList(importer.Tables).ToArray());
			DbTable table = new DbTable(schema) {Name = "customers", DbTableName = "customers", Connection = conn};
			importer.ImportTableStructure(table, "customers");
			Assert.Equal(3, table.Fields.Count);

			table.Fields.Clear();
			// RetrieveFields rebuilds the cleared field list from the database in column order,
			// which puts city third.
			SchemaImporter.RetrieveFields(table, true);
			Assert.Equal("city", table.Fields[2].Name);

			DbTable sqlTable = new DbTable(schema) {Connection = conn, DataMode = DataModeEnum.SqlBased};
			// For a SQL-based table the columns and their types come from the query's result, here
			// a join that yields name and the Decimal amount.
			SchemaImporter.RetrieveSqlFields(sqlTable, "SELECT name, amount FROM customers JOIN orders ON customers.id = customer_id", CommandTypeEnum.Text);
			Assert.Equal(new[] {"name", "amount"}, new[] {sqlTable.Fields[0].Name, sqlTable.Fields[1].Name});
			Assert.Equal("System.Decimal", sqlTable.Fields[1].DataType);
		}

		[Fact]
		public void UnknownTableGetsNoFields()
		{
			Schema schema = new Schema();
			C1OleDbConnection conn = new C1OleDbConnection(schema) {ConnectionString = Db.OleDb};
			DbTable table = new DbTable(schema) {Name = "nosuch", DbTableName = "nosuch", Connection = conn};
			// An unknown table yields an empty field list rather than an exception.
			SchemaImporter.RetrieveFields(table, true);
			Assert.True(table.Fields.Count == 0);
		}

		[Fact]
		public void StoredProcedureListedAndItsColumnsRetrieved()
		{
			Assert.True(SchemaImporter.GetStoredProcedures(ConnectionTypeEnum.OleDb, Db.OleDb).Contains("big_orders"));
			// An empty connection string yields an empty list rather than an exception.
			Assert.True(SchemaImporter.GetStoredProcedures(ConnectionTypeEnum.OleDb, "").Count == 0);

			Schema schema = new Schema();
			DbTable table = new DbTable(schema) {Connection = new C1OleDbConnection(schema) {ConnectionString = Db.OleDb},
				DataMode = DataModeEnum.SqlBased, SelectCommandType = CommandTypeEnum.StoredProcedure, SelectCommandText = "big_orders"};
			// Called without arguments, RetrieveSqlFields uses the table's own SelectCommandType
			// and SelectCommandText, here the stored procedure.
			SchemaImporter.RetrieveSqlFields(table);
			Assert.Equal(new[] {"id", "amount"}, new[] {table.Fields[0].Name, table.Fields[1].Name});
		}

		[Fact]
		public void OpenAppendsUserMaskedPasswordAndTimeout()
		{
			SchemaImporter importer = new SchemaImporter(new Schema(), ConnectionTypeEnum.OleDb) {UserId = "backend", Password = "backend"};
			// The user and password pair is cut from the shared connection string and supplied
			// through UserId and Password instead.
			string odbc = Db.OleDb.Replace("Uid=backend;Pwd=backend", "").TrimEnd(';');
			string connStr = odbc;
			importer.Open(ref connStr, 20);
			// Open rewrites the caller's string by appending User ID, the password masked with
			// asterisks, and Connection Timeout=20. The table list shows it still connected.
			Assert.Equal(odbc + ";User ID=backend;Password=*******;Connection Timeout=20", connStr);
			Assert.True(importer.Tables.Contains("customers"));
		}

		[Fact]
		public void SchemaSurvivesSaveAndLoad()
		{
			Schema schema = ImportBoth();
			DataSetDef def = new DataSetDef(schema) {Name = "Def"};
			TableView customers = new TableView(def, schema.Tables["customers"]) {Name = "c", FillSort = "name"};
			TableView orders = new TableView(def, schema.Tables["orders"]) {Name = "o"};
			customers.RetrieveFields();
			orders.RetrieveFields();
			new ViewRelation(def, schema.Relations[0]) {Name = "co", Parent = customers, Child = orders};
			string xml = Save(schema);

			// Two NUL characters are appended after the XML, and Load must ignore them.
			Schema loaded = Schema.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml + "\0\0")));
			// Saving the loaded schema must reproduce the XML exactly. Loading also resolves
			// references to the same objects, such as the view field's TableField and the view
			// relation's Relation.
			Assert.Equal(xml, Save(loaded));
			TableView o = loaded.DataSetDefs["Def"].TableViews["o"];
			Assert.Same(loaded.Tables["orders"].Fields["amount"], o.Fields["amount"].TableField);
			Assert.Equal(2, o.Fields["amount"].Scale);
			Assert.Same(loaded.Relations[0], loaded.DataSetDefs["Def"].ViewRelations[0].Relation);
			Assert.Equal(Db.OleDb, ((DbTable)loaded.Tables["orders"]).Connection.ConnectionString);
		}

		static string Save(Schema schema)
		{
			MemoryStream stream = new MemoryStream();
			// ToArray returns everything written, whatever the stream's position, so no rewind is
			// needed.
			schema.Save(stream);
			return System.Text.Encoding.UTF8.GetString(stream.ToArray());
		}
	}
}
