using System;
using System.Data.Odbc;
using System.Drawing;
using System.Windows.Forms;
using C1.Data.Express;
using C1.Data.Express.Designers;
using C1.Data.SchemaObjects;

namespace MasterDetail
{
	/// <summary>
	/// Customers and each one's orders (the tables of demo.sql) in two grids bound master-detail;
	/// Save writes the edits back. Arguments: --screenshot file.png saves a picture of the filled
	/// form and exits; --selftest edits an order's note, saves it and reads it back through ODBC.
	/// </summary>
	static class Program
	{
		[STAThread]
		static int Main(string[] args)
		{
			string odbc = Environment.GetEnvironmentVariable("BACKEND_ODBC");
			if (string.IsNullOrEmpty(odbc))
				odbc = "Driver={PostgreSQL Unicode};Server=localhost;Port=5432;Database=backend;Uid=backend;Pwd=backend";

			C1ExpressConnection connection = new C1ExpressConnection();
			connection.ConnectionString = "Provider=MSDASQL;" + odbc;
			C1ExpressTable customers = new C1ExpressTable {ConnectionComponent = connection, DbTableName = "demo_customers"};
			C1ExpressTable orders = new C1ExpressTable {ConnectionComponent = connection, DbTableName = "demo_orders"};

			// A schema relation joining demo_customers.id to demo_orders.customer_id, and the
			// express relation between the two tables through it (a designer would make these).
			Schema schema = C1ExpressDesignTimeHelper.Schema(connection);
			SimpleRelation rel = new SimpleRelation(schema) {Name = "customer_orders", Parent = schema.Tables[customers.SchemaTableName], Child = schema.Tables[orders.SchemaTableName]};
			new JoinCondition(rel.Joins) {ParentField = rel.Parent.Fields["id"], ChildField = rel.Child.Fields["customer_id"]};
			C1ExpressDesignTimeHelper.NewC1ExpressRelation(connection, rel.Name, customers.TableViewName, orders.TableViewName);

			Form form = new Form {Text = "Customers and their orders", ClientSize = new Size(560, 400)};
			DataGridView master = new DataGridView {Dock = DockStyle.Top, Height = 150, DataSource = customers};
			DataGridView detail = new DataGridView {Dock = DockStyle.Fill, DataSource = customers, DataMember = rel.Name};
			Button save = new Button {Text = "Save", Dock = DockStyle.Bottom};
			save.Click += delegate {connection.Update();};
			form.Controls.Add(detail);
			form.Controls.Add(new Splitter {Dock = DockStyle.Top});
			form.Controls.Add(master);
			form.Controls.Add(save);

			int result = 0;
			if (args.Length > 0)
				form.Shown += delegate
				{
					try
					{
						Application.DoEvents();
						if (args[0] == "--selftest")
							result = SelfTest(odbc, master, detail, save);
						else if (args[0] == "--screenshot" && args.Length > 1)
							using (Bitmap bitmap = new Bitmap(form.ClientSize.Width, form.ClientSize.Height))
							{
								using (Graphics g = Graphics.FromImage(bitmap))
									g.CopyFromScreen(form.PointToScreen(Point.Empty), Point.Empty, form.ClientSize);
								bitmap.Save(args[1]);
							}
					}
					catch (Exception ex)
					{
						Console.WriteLine(ex);
						result = 1;
					}
					form.Close();
				};
			Application.Run(form);
			return result;
		}

		/// <summary>
		/// Checks that each customer shows as many orders as the database has, then edits the
		/// first order of the second customer in its grid, clicks Save and reads the note back.
		/// </summary>
		static int SelfTest(string odbc, DataGridView master, DataGridView detail, Button save)
		{
			using (OdbcConnection db = new OdbcConnection(odbc))
			{
				db.Open();
				int failures = 0;
				foreach (DataGridViewRow row in master.Rows)
				{
					if (row.IsNewRow)
						continue;
					master.CurrentCell = row.Cells[0];
					int shown = detail.Rows.Count - (detail.NewRowIndex >= 0 ? 1 : 0);
					object count = Query(db, "SELECT count(*) FROM demo_orders WHERE customer_id = ?", row.Cells["id"].Value);
					Console.WriteLine("customer {0}: {1} orders shown, {2} in the database", row.Cells["name"].Value, shown, count);
					if (shown != Convert.ToInt32(count))
						failures++;
				}
				master.CurrentCell = master.Rows[1].Cells[0];
				string note = "saved " + DateTime.Now.ToString("HH:mm:ss");
				detail.CurrentCell = detail.Rows[0].Cells["note"];
				if (!detail.BeginEdit(true))
				{
					Console.WriteLine("the note cell cannot be edited");
					return 1;
				}
				detail.EditingControl.Text = note;
				detail.EndEdit(); // as leaving the grid for the button does
				save.PerformClick();
				object saved = Query(db, "SELECT note FROM demo_orders WHERE id = ?", detail.Rows[0].Cells["id"].Value);
				Console.WriteLine("note written: {0}; in the database: {1}", note, saved);
				return failures == 0 && note.Equals(saved) ? 0 : 1;
			}
		}

		static object Query(OdbcConnection db, string sql, object value)
		{
			OdbcCommand cmd = new OdbcCommand(sql, db);
			cmd.Parameters.AddWithValue("p1", value);
			return cmd.ExecuteScalar();
		}
	}
}
