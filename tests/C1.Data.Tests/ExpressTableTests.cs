/*
 * Tests a single C1ExpressTable that builds its own connection from ConnectionString and
 * DbTableName. It covers describing a database table's fields, filling with a filter, sort and SQL
 * events, binding to a grid, and rebuilding from designer state. xUnit creates a new instance for
 * every test, so the constructor's Db.Reset call runs before each one. Rows reaches the filled
 * data through the IListSource view that the table exposes to binding.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using C1.Data.Express;
using C1.Data.SchemaObjects;
using Xunit;

namespace C1.Data.Tests
{
	public class ExpressTableTests
	{
		public ExpressTableTests()
		{
			Db.Reset();
		}

		static C1ExpressTable Table(string dbTableName)
		{
			C1ExpressTable table = new C1ExpressTable();
			table.ConnectionString = Db.OleDb;
			table.DbTableName = dbTableName;
			return table;
		}

		static DataTable Rows(C1ExpressTable table)
		{
			// GetList yields a DataView, and its Table is the underlying DataTable holding every
			// filled row.
			return ((DataView)((System.ComponentModel.IListSource)table).GetList()).Table;
		}

		[Fact]
		public void ComponentsConstructUnlicensed()
		{
			C1ExpressConnection connection = new C1ExpressConnection();
			Assert.True(((ExpressDataSet)connection.DataSet).AppInfoEnabled);
			C1ExpressTable table = new C1ExpressTable();
			Assert.True(((ExpressDataSet)table.ExpressConnection.DataSet).AppInfoEnabled);
		}

		[Fact]
		public void DbTableNameDescribesTheTable()
		{
			C1ExpressTable table = Table("customers");
			Assert.Equal("customers", table.TableName);
			Assert.Equal(new[] {"id", "name", "city"}, new[] {table.Fields[0].Name, table.Fields[1].Name, table.Fields[2].Name});
			Assert.True(table.Fields["id"].PrimaryKey);
			Assert.Equal("System.String", table.Fields["name"].DataType);
			Assert.Equal(50, table.Fields["name"].MaxLength);

			// An unknown name throws a plain Exception, and the setter keeps the previous name and
			// its three fields.
			Exception ex = Assert.Throws<Exception>(() => table.DbTableName = "nosuch");
			Assert.Equal("Invalid database table name", ex.Message);
			Assert.Equal("customers", table.DbTableName);
			Assert.Equal(3, table.Fields.Count);
		}

		[Fact]
		public void IdentifierHelperMakesNamesAndReadsGroups()
		{
			// A name that starts with a digit gets a leading underscore.
			Assert.Equal("_2019orders", IdentifierHelper.ToIdentifier("2019orders"));
			int i = 2;
			// Starting at index 2, the opening parenthesis, the reader returns "(b, (c)": the
			// group with its opening parenthesis but without its matching closing one. It leaves i
			// at 9, the index of that closing parenthesis.
			Assert.Equal("(b, (c)", IdentifierHelper.ReadParenthesizedGroup("a (b, (c))", ref i));
			Assert.Equal(9, i);
		}

		[Fact]
		public void FillAppliesFilterSortAndSqlEvents()
		{
			C1ExpressTable table = Table("customers");
			table.FillOnRequest = false;
			table.FillFilter = "city IS NOT NULL";
			table.FillSort = "name DESC";
			List<string> seen = new List<string>();
			table.BeforeFill += delegate {seen.Add("table before");};
			table.AfterFill += delegate {seen.Add("table after");};
			table.ExpressConnection.BeforeFill += delegate {seen.Add("connection before");};
			table.BeforeGenerateSql += (s, e) => Assert.Null(e.Sql);
			table.AfterGenerateSql += (s, e) =>
			{
				seen.Add(e.Sql);
				// Rewriting DESC to ASC is why the rows below come out Alice then Bob although
				// FillSort says name DESC. The filter keeps only the two customers that have a
				// city.
				e.Sql = e.Sql.Replace("DESC", "ASC");
			};
			table.ExpressConnection.Fill();

			// The expected order is table BeforeFill, then connection BeforeFill, then the
			// generated SQL, then table AfterFill.
			Assert.Equal("table before", seen[0]);
			Assert.Equal("connection before", seen[1]);
			Assert.Equal("SELECT \"id\", \"name\", \"city\" FROM \"customers\" WHERE (city IS NOT NULL) ORDER BY \"name\" DESC", seen[2]);
			Assert.Equal("table after", seen[3]);
			DataTable rows = table.ExpressConnection.DbTables[0].DataSet.GetExportDataSet().Tables[0];
			Assert.Equal(new object[] {"Alice", "Bob"}, new[] {rows.Rows[0]["name"], rows.Rows[1]["name"]});

			// A table still initializing has no table view yet; its BeforeFill handler runs all the same.
			C1ExpressTable pending = new C1ExpressTable();
			pending.BeginInit();
			pending.ConnectionComponent = table.ExpressConnection;
			pending.BeforeFill += delegate {seen.Add("pending before");};
			table.ExpressConnection.Fill();
			Assert.Contains("pending before", seen);
		}

		[Fact]
		public void BindingFillsOnRequestAndTracksTheCurrentRow()
		{
			C1ExpressTable table = Table("customers");
			table.FillSort = "id";
			using (Form form = new Form())
			{
				DataGridView grid = new DataGridView();
				form.Controls.Add(grid);
				grid.DataSource = table;
				form.Show();
				// With AllowUserToAddRows on, the grid shows an extra empty row for new entries,
				// so that row is subtracted. Three real rows show that binding alone filled the
				// table.
				Assert.Equal(3, grid.Rows.Count - (grid.AllowUserToAddRows ? 1 : 0));
				List<string> names = new List<string>();
				table.CurrentRowChanged += (s, e) => names.Add(e.TableName);
				form.BindingContext[table].Position = 2;
				Assert.Equal(new[] {"customers"}, names.ToArray());
				Assert.Equal("Carol", ((DataRowView)form.BindingContext[table].Current)["name"]);
			}
		}

		[Fact]
		public void DesignerStateRebuildsTheTable()
		{
			C1ExpressTable source = Table("customers");
			source.FullComponentName = "Form1.source";
			// Only the table returned by Db.Redesigned is checked: it must carry the source's
			// DbTableName, three fields and three rows.
			C1ExpressTable table = Db.Redesigned(source, t => t.FullComponentName = "Form1.table");
			Assert.Equal("customers", table.DbTableName);
			Assert.Equal(3, table.Fields.Count);
			Assert.Equal(3, Rows(table).Rows.Count);

			// The table's schema is saved to an XML string, loaded back through its connection and
			// attached. The table then reports exactly the loaded schema and still has three
			// fields.
			string xml = C1.Data.Express.Designers.C1ExpressDesignTimeHelper.SaveExpressSchemaToString(
				C1.Data.Express.Designers.C1ExpressDesignTimeHelper.Schema(table));
			Schema loaded = C1.Data.Express.Designers.C1ExpressDesignTimeHelper.LoadSchemaFromString(table.ExpressConnection, xml);
			C1.Data.Express.Designers.C1ExpressDesignTimeHelper.AttachToSchema(table.ExpressConnection, loaded);
			Assert.Same(loaded, C1.Data.Express.Designers.C1ExpressDesignTimeHelper.Schema(table));
			Assert.Equal(3, table.Fields.Count);
		}
	}
}
