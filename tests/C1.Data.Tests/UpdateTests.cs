/*
 * Tests how edits made through a C1ExpressTable's bound DataView reach the database. It covers the
 * statements Update generates, row events that rewrite or skip a command, error reporting, reject
 * and accept, writes through a supplied DataAdapter, committing on leaving a row, and XML and
 * export round trips. Table gives each test its own connection with rows sorted by id and
 * UpdateLeavingRow off, so edits wait for an explicit Update. The constructor calls Db.Reset
 * before each test.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Windows.Forms;
using C1.Data.Express;
using Xunit;

namespace C1.Data.Tests
{
	public class UpdateTests
	{
		public UpdateTests()
		{
			Db.Reset();
		}

		static C1ExpressTable Table(string dbTableName)
		{
			return new C1ExpressTable {ConnectionString = Db.OleDb, DbTableName = dbTableName, UpdateLeavingRow = false, FillSort = "id"};
		}

		static DataView List(object source)
		{
			return (DataView)((IListSource)source).GetList();
		}

		[Fact]
		public void UpdateWritesInsertUpdateAndDelete()
		{
			C1ExpressTable orders = Table("orders");
			// Every generated statement leaves out note, and the WHERE clause leaves out
			// customer_id and amount, so rows are located by id alone.
			orders.Fields["note"].UpdateIgnore = true;
			orders.Fields["customer_id"].UpdateLocate = false;
			orders.Fields["amount"].UpdateLocate = false;
			List<string> sql = new List<string>();
			// Each row event carries only the command for its kind of change, and the chain picks
			// whichever one is set.
			orders.BeforeUpdateRow += (s, e) => sql.Add(((IDbCommand)(e.UpdateCommand ?? e.InsertCommand ?? e.DeleteCommand)).CommandText);
			DataView rows = List(orders);
			rows[0]["amount"] = 11m;
			rows[0]["note"] = "ignored";
			rows[2].Delete();
			DataRowView added = rows.AddNew();
			added["customer_id"] = 3;
			added["amount"] = 5m;
			added.EndEdit();
			Assert.True(orders.ExpressConnection.HasChanges());
			orders.ExpressConnection.Update();

			Assert.False(orders.ExpressConnection.HasChanges());
			// Deletes run first, then updates, then inserts. The INSERT lists neither the
			// auto-incremented id nor the ignored note.
			Assert.Equal(new[] {
				"DELETE FROM \"orders\" WHERE \"id\" = ?",
				"UPDATE \"orders\" SET \"amount\" = ? WHERE \"id\" = ?",
				"INSERT INTO \"orders\" (\"customer_id\", \"amount\") VALUES (?, ?)"}, sql.ToArray());
			// The new row receives id 4 from the database. Order 1 gets the new amount while its
			// note keeps its old value.
			Assert.Equal(4L, Convert.ToInt64(added["id"]));
			Assert.Equal("11.00 first", Db.Scalar("SELECT amount || ' ' || note FROM orders WHERE id = 1"));
			Assert.Equal(0L, Db.Scalar("SELECT count(*) FROM orders WHERE id = 3"));
			Assert.Equal(5m, Db.Scalar("SELECT amount FROM orders WHERE id = 4"));
		}

		[Fact]
		public void RowEventsSeeReplaceAndSkipCommands()
		{
			C1ExpressTable customers = Table("customers");
			C1ExpressConnection connection = customers.ExpressConnection;
			List<string> events = new List<string>();
			connection.BeforeUpdate += (s, e) => events.Add("before");
			connection.AfterUpdate += (s, e) => events.Add("after");
			connection.BeforeUpdateRow += (s, e) => events.Add("connection row");
			connection.AfterUpdateRow += (s, e) => events.Add("after row " + e.SqlStatus);
			customers.BeforeUpdateRow += (s, e) =>
			{
				C1DataRow row = e.Row;
				// Skipping row 2 leaves it unsent, while row 1 runs the replaced command text
				// instead of the generated one.
				if ((int)row["id"] == 2)
					e.Status = RowEventStatusEnum.Skip;
				else
					((IDbCommand)e.UpdateCommand).CommandText = "UPDATE customers SET name = 'Replaced' WHERE id = 1";
			};
			DataView rows = List(customers);
			rows[0]["name"] = "Alicia";
			rows[1]["name"] = "Bobby";
			connection.Update();

			// After-row status is Succeeded for the replaced row and NotExecuted for the skipped
			// one, and the skipped row stays Modified.
			Assert.Equal(new[] {"before", "connection row", "after row Succeeded", "connection row", "after row NotExecuted", "after"}, events.ToArray());
			Assert.Equal("Replaced", Db.Scalar("SELECT name FROM customers WHERE id = 1"));
			Assert.Equal("Bob", Db.Scalar("SELECT name FROM customers WHERE id = 2"));
			Assert.True(connection.HasChanges(DataRowStateEnum.Modified));
		}

		[Fact]
		public void RefusedUpdateRaisesUpdateErrorAndKeepsTheChange()
		{
			C1ExpressTable customers = Table("customers");
			DataSetEventArgs error = null;
			customers.ExpressConnection.UpdateError += (s, e) => error = e;
			DataView rows = List(customers);
			rows[0]["name"] = DBNull.Value;
			// The database rejects the null name. Update raises UpdateError instead of throwing,
			// the row stays Modified, and the stored name is unchanged.
			customers.ExpressConnection.Update();
			Assert.Contains("null value", error.Error.Message);
			Assert.Equal(DataRowState.Modified, rows[0].Row.RowState);
			Assert.Equal("Alice", Db.Scalar("SELECT name FROM customers WHERE id = 1"));
		}

		[Fact]
		public void RejectAndAcceptChanges()
		{
			C1ExpressTable customers = Table("customers");
			DataView rows = List(customers);
			rows[0]["name"] = "Changed";
			customers.ExpressConnection.RejectChanges();
			Assert.Equal("Alice", rows[0]["name"]);
			rows[0]["name"] = "Changed";
			// AcceptChanges marks the edit accepted without writing it, so the later Update sends
			// nothing and the database keeps Alice.
			customers.ExpressConnection.AcceptChanges();
			Assert.False(customers.ExpressConnection.HasChanges());
			customers.ExpressConnection.Update();
			Assert.Equal("Alice", Db.Scalar("SELECT name FROM customers WHERE id = 1"));
		}

		[Fact]
		public void SqlTableUpdatesThroughItsDataAdapter()
		{
			C1ExpressTable designed = new C1ExpressTable {ConnectionString = Db.OleDb, SelectCommandText = "SELECT id, name FROM customers"};
			OdbcDataAdapter adapter = new OdbcDataAdapter("SELECT id, name FROM customers", new OdbcConnection(Db.Odbc));
			// The ? placeholders are positional, so parameters are added in the same order, name
			// then id, each bound to its source column.
			adapter.UpdateCommand = new OdbcCommand("UPDATE customers SET name = ? WHERE id = ?", adapter.SelectCommand.Connection);
			adapter.UpdateCommand.Parameters.Add("name", OdbcType.VarChar, 50, "name");
			adapter.UpdateCommand.Parameters.Add("id", OdbcType.Int, 4, "id");
			C1ExpressTable table = Db.Redesigned(designed, t =>
			{
				t.DataAdapter = adapter;
				t.UpdateLeavingRow = false;
			});
			List(table)[2]["name"] = "Caroline";
			table.ExpressConnection.Update();
			Assert.Equal("Caroline", Db.Scalar("SELECT name FROM customers WHERE id = 3"));
		}

		[Fact]
		public void LeavingAModifiedRowCommitsIt()
		{
			C1ExpressTable customers = Table("customers");
			// With UpdateLeavingRow on, moving off an edited row writes it at once.
			customers.UpdateLeavingRow = true;
			ErrorEventArgs error = null;
			customers.UpdateError += (s, e) =>
			{
				error = e;
				// The failed commit on moving to position 2 arrives here and is marked handled;
				// the move completes and id 2 keeps Bob.
				e.Handled = true;
			};
			using (Form form = new Form())
			{
				DataGridView grid = new DataGridView {DataSource = customers};
				form.Controls.Add(grid);
				form.Show();
				CurrencyManager manager = (CurrencyManager)form.BindingContext[customers];
				((DataRowView)manager.Current)["name"] = "Alicia";
				manager.Position = 1;
				Assert.Equal("Alicia", Db.Scalar("SELECT name FROM customers WHERE id = 1"));

				((DataRowView)manager.Current)["name"] = DBNull.Value;
				manager.Position = 2;
				Assert.Contains("null value", error.Exception.Message);
				Assert.Equal("Bob", Db.Scalar("SELECT name FROM customers WHERE id = 2"));
			}
		}

		[Fact]
		public void XmlAndExport()
		{
			C1ExpressTable customers = Table("customers");
			customers.ExpressConnection.Fill();
			string file = Path.GetTempFileName();
			customers.ExpressConnection.WriteXml(file);
			MemoryStream stream = new MemoryStream();
			customers.ExpressConnection.WriteXml(stream);

			C1ExpressTable copy = Table("customers");
			// FillOnRequest is off, so the copy's rows come only from the XML.
			copy.FillOnRequest = false;
			copy.ExpressConnection.ReadXml(file);
			Assert.Equal(new object[] {"Alice", "Bob", "Carol"}, new[] {List(copy)[0]["name"], List(copy)[1]["name"], List(copy)[2]["name"]});
			C1ExpressTable fromStream = Table("customers");
			fromStream.FillOnRequest = false;
			// Writing left the stream at its end, so it is rewound before ReadXml.
			stream.Position = 0;
			fromStream.ExpressConnection.ReadXml(stream);
			Assert.Equal(3, List(fromStream).Count);
			File.Delete(file);

			DataSet export = customers.ExpressConnection.GetExportDataSet();
			Assert.Equal(3, export.Tables["customers"].Rows.Count);
			// Passing true returns only the structure: three columns and no rows.
			DataSet schemaOnly = customers.ExpressConnection.GetExportDataSet(true);
			Assert.Equal(3, schemaOnly.Tables["customers"].Columns.Count);
			Assert.Equal(0, schemaOnly.Tables["customers"].Rows.Count);
		}
	}
}
