/*
 * Tests two C1ExpressTable components, customers and orders, that share one C1ExpressConnection.
 * It covers filling, master-detail relations, reloading serialized schema and relations into a new
 * connection, and moving or removing tables. The fields are the per-test fixture: xUnit makes a
 * new instance for each test, so every test starts with a new connection, both tables attached and
 * Db.Reset already called. Relate adds the customer_orders relation that several tests rely on,
 * and Reload plays the serialized state back the way a form's designer code does.
 */
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using C1.Data.Express;
using C1.Data.Express.Designers;
using C1.Data.Express.InternalImpl;
using C1.Data.SchemaObjects;
using Xunit;

namespace C1.Data.Tests
{
	public class RelationTests
	{
		C1ExpressConnection connection = new C1ExpressConnection {ConnectionString = Db.OleDb};
		/// <summary>
		/// UpdateLeavingRow is off so edits wait for an explicit Update, and sorting by id makes
		/// position 0 the lowest id.
		/// </summary>
		C1ExpressTable customers = new C1ExpressTable {UpdateLeavingRow = false, FillSort = "id"};
		C1ExpressTable orders = new C1ExpressTable {UpdateLeavingRow = false, FillSort = "id"};

		public RelationTests()
		{
			Db.Reset();
			customers.ConnectionComponent = connection;
			customers.DbTableName = "customers";
			orders.ConnectionComponent = connection;
			orders.DbTableName = "orders";
		}

		/// <summary>
		/// The schema relation customers.id = orders.customer_id, and an express relation over it.
		/// </summary>
		C1ExpressRelation Relate()
		{
			Schema schema = C1ExpressDesignTimeHelper.Schema(connection);
			SimpleRelation relation = new SimpleRelation(schema) {Name = "customer_orders",
				Parent = schema.Tables[customers.SchemaTableName], Child = schema.Tables[orders.SchemaTableName]};
			// Passing relation.Joins to the constructor is what adds the condition to the
			// relation, so the new object needs no variable.
			new JoinCondition(relation.Joins) {ParentField = relation.Parent.Fields["id"], ChildField = relation.Child.Fields["customer_id"]};
			return C1ExpressDesignTimeHelper.NewC1ExpressRelation(connection, relation.Name, customers.TableViewName, orders.TableViewName);
		}

		/// <summary>
		/// Loads the connection's SerializedSchemaXML and SerializedRelations into a new connection,
		/// as a form's designer code does, with a new table over the view of each given table.
		/// </summary>
		C1ExpressTable[] Reload(params C1ExpressTable[] tables)
		{
			C1ExpressConnection copy = new C1ExpressConnection();
			C1ExpressTable[] copies = new C1ExpressTable[tables.Length];
			// BeginInit holds off setup while properties arrive. The connection ends
			// initialization before any table does, so the deserialized schema and relations are
			// in place when each table completes.
			copy.BeginInit();
			copy.ConnectionString = Db.OleDb;
			copy.SerializedSchemaXML = connection.SerializedSchemaXML;
			copy.SerializedRelations = connection.SerializedRelations;
			for (int i = 0; i < tables.Length; i++)
			{
				copies[i] = new C1ExpressTable {FillSort = "id"};
				copies[i].BeginInit();
				copies[i].ConnectionComponent = copy;
				copies[i].SchemaTableName = tables[i].SchemaTableName;
				copies[i].TableViewName = tables[i].TableViewName;
			}
			copy.EndInit();
			foreach (C1ExpressTable t in copies)
				t.EndInit();
			return copies;
		}

		[Fact]
		public void SharedConnectionFillsBothTables()
		{
			C1ExpressTable undescribed = new C1ExpressTable {ConnectionComponent = connection};
			connection.Fill();
			connection.Update();
			// ExpressTables lists the tables in the order they joined the connection. The table
			// without a DbTableName is listed but adds no entry to DbTables, and Fill and Update
			// still run.
			Assert.Equal(new object[] {customers, orders, undescribed}, new ArrayList(connection.ExpressTables).ToArray());
			Assert.Equal(new[] {"customers", "orders"}, new[] {connection.DbTables[0].Name, connection.DbTables[1].Name});
			Assert.Equal(3, ((DataView)((IListSource)orders).GetList()).Count);
		}

		[Fact]
		public void RelationGivesChildRowsThatFollowTheMaster()
		{
			Relate();
			using (Form form = new Form())
			{
				DataGridView master = new DataGridView {DataSource = customers};
				DataGridView detail = new DataGridView {DataSource = customers, DataMember = "customer_orders"};
				form.Controls.Add(master);
				form.Controls.Add(detail);
				form.Show();
				// The detail list goes through the relation named customer_orders from the
				// customers list. At position 0 it holds the first customer's two orders; at
				// position 1 it holds the single order of 99.99.
				CurrencyManager details = (CurrencyManager)form.BindingContext[customers, "customer_orders"];
				Assert.Equal(2, details.Count);
				form.BindingContext[customers].Position = 1;
				Assert.Equal(1, details.Count);
				Assert.Equal(99.99m, ((DataRowView)details.Current)["amount"]);

				// A GetChildRows handler can replace the child list. Keeping only its first entry
				// leaves one detail row for the first customer, who has two.
				connection.GetChildRows += (s, e) => e.List = new ArrayList {e.List[0]};
				form.BindingContext[customers].Position = 0;
				Assert.Equal(1, details.Count);
			}
		}

		[Fact]
		public void SerializedRelationsRoundTripSwapAndRemove()
		{
			Relate();
			Schema schema = C1ExpressDesignTimeHelper.Schema(connection);
			SimpleRelation second = new SimpleRelation(schema) {Name = "second", Parent = schema.Tables[customers.SchemaTableName], Child = schema.Tables[orders.SchemaTableName]};
			new JoinCondition(second.Joins) {ParentField = second.Parent.Fields["id"], ChildField = second.Child.Fields["id"]};
			C1ExpressDesignTimeHelper.NewC1ExpressRelation(connection, "second", customers.TableViewName, orders.TableViewName);
			string relations = connection.SerializedRelations;

			C1ExpressTable c = Reload(customers, orders)[0];
			C1ExpressConnection copy = c.ExpressConnection;
			Assert.Equal(relations, copy.SerializedRelations);
			BindingContext context = new BindingContext();
			context[c].Position = 1;
			Assert.Equal(99.99m, ((DataRowView)context[c, "customer_orders"].Current)["amount"]);

			// Swap puts second first. Removing it also drops its view relation from the
			// DataSetDef, which leaves one.
			copy.Relations.Swap(0, 1);
			Assert.Equal("second", copy.Relations[0].SchemaRelationName);
			copy.Relations.RemoveAt(0);
			Assert.Equal(1, copy.Relations.Count);
			Assert.Equal(1, C1ExpressDesignTimeHelper.Schema(copy).DataSetDefs[0].ViewRelations.Count);

			// Clearing the schema relation's Child leaves its express relation unused, and
			// RemoveUnusedRelations then deletes it.
			C1ExpressDesignTimeHelper.Schema(copy).Relations[0].Child = null;
			C1ExpressServices.RemoveUnusedRelations(copy);
			Assert.Equal(0, copy.Relations.Count);
		}

		[Fact]
		public void MovingATableCarriesItsDesignAndPrunesTheOldConnection()
		{
			Relate();
			// Moving orders away removes the relation from the old connection at both the express
			// and the schema level. The old connection's serialized state still describes
			// customers, so a reloaded copy fills three rows.
			orders.ConnectionComponent = new C1ExpressConnection {ConnectionString = Db.OleDb};
			Assert.Equal(0, connection.Relations.Count);
			Assert.Equal(0, C1ExpressDesignTimeHelper.Schema(connection).Relations.Count);
			Assert.Equal(3, ((DataView)((IListSource)Reload(customers)[0]).GetList()).Count);

			// The renamed field and the new sort travel with the table. After the move Town is
			// still field 2, and rows sorted by name descending put Carol first. The old schema no
			// longer holds customers.
			customers.Fields["city"].Name = "Town";
			customers.FillSort = "name DESC";
			C1ExpressConnection other = new C1ExpressConnection {ConnectionString = Db.OleDb};
			customers.ConnectionComponent = other;
			Assert.Same(other, customers.ExpressConnection);
			Assert.Equal("Town", customers.Fields[2].Name);
			Assert.Null(C1ExpressDesignTimeHelper.Schema(connection).Tables["customers"]);
			Assert.Equal("Carol", ((DataView)((IListSource)customers).GetList())[0]["name"]);

			// Detaching keeps the table's DbTableName and fields, but the former connection's
			// DataSetDef is left with no table views.
			customers.ConnectionComponent = null;
			Assert.Null(customers.ConnectionComponent);
			Assert.Equal("customers", customers.DbTableName);
			Assert.Equal(3, customers.Fields.Count);
			Assert.Equal(0, C1ExpressDesignTimeHelper.Schema(other).DataSetDefs[0].TableViews.Count);
		}

		[Fact]
		public void RemovedTableLeavesNoTableView()
		{
			orders.ConnectionComponent = null;
			TableViewCollection views = C1ExpressDesignTimeHelper.Schema(connection).DataSetDefs[0].TableViews;
			Assert.Equal(customers.TableViewName, views[0].Name);
			Assert.Equal(1, views.Count);
			int moves = 0;
			customers.CurrentRowChanged += delegate {moves++;};
			// Disposing removes both the table's view and the table itself from the connection.
			customers.Dispose();
			Assert.Equal(0, views.Count);
			Assert.Equal(0, connection.ExpressTables.Count);

			// A new table over the freed view name moves; the disposed one hears nothing.
			new BindingContext()[new C1ExpressTable {ConnectionComponent = connection, DbTableName = "customers"}].Position = 1;
			Assert.Equal(0, moves);
		}
	}
}
