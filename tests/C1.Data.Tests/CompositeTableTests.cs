/*
 * Exercises a C1ExpressTable bound to a composite table that joins orders to their customers over
 * an OleDb connection. The constructor rebuilds the database with Db.Reset and imports customers
 * and orders into the table's design-time schema. It joins them on customers.id =
 * orders.customer_id through a relation shared by the composite's two views, then maps four fields
 * sorted by order. Each test reads rows through the table's IListSource list, maps more fields,
 * writes changes through the connection, or copies and moves the table. The assertions take the
 * reset data to hold three orders: the first two by Alice and the third by Bob for 99.99.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using C1.Data.Design;
using C1.Data.Express;
using C1.Data.Express.Designers;
using C1.Data.Express.InternalImpl;
using C1.Data.SchemaObjects;
using Xunit;

namespace C1.Data.Tests
{
	public class CompositeTableTests
	{
		C1ExpressTable table = new C1ExpressTable {ConnectionString = Db.OleDb, UpdateLeavingRow = false};

		/// <summary>
		/// Orders joined to their customers (views named after their tables), with fields mapped as a
		/// program maps them.
		/// </summary>
		public CompositeTableTests()
		{
			Db.Reset();
			Schema schema = C1ExpressDesignTimeHelper.Schema(table);
			SchemaImporter importer = new SchemaImporter(schema, ConnectionTypeEnum.OleDb);
			importer.Open(Db.OleDb, false, new ArrayList {"customers", "orders"});
			DbTable customers = C1ExpressServices.RefreshSimpleTable(schema, importer, "customers");
			DbTable orders = C1ExpressServices.RefreshSimpleTable(schema, importer, "orders");
			CompositeTable composite = new CompositeTable(schema) {Name = "orders_with_customers"};
			CompositeDefView o = new CompositeDefView(composite.CompositeTableDef, null) {Name = "orders"};
			CompositeDefView c = new CompositeDefView(composite.CompositeTableDef, null) {Name = "customers"};
			DesignTimeHelper.AttachTableViewToTable(o, orders);
			DesignTimeHelper.AttachTableViewToTable(c, customers);
			SimpleRelation relation = new SimpleRelation(schema) {Name = "customer_orders", Parent = customers, Child = orders};
			new JoinCondition(relation.Joins) {ParentField = customers.Fields["id"], ChildField = orders.Fields["customer_id"]};
			new CompositeDefRelation(composite.CompositeTableDef, null) {Name = "customer_orders", Relation = relation, Parent = c, Child = o};
			C1ExpressDesignTimeHelper.SetCompositeTable(table, composite);
			// A field name may differ from its column: orders.id is exposed as order and
			// customers.id as customer, so the row gets separate columns for the two id columns.
			Map("orders", "id", "order");
			Map("orders", "amount", "amount");
			Map("customers", "id", "customer");
			Map("customers", "name", "name");
			table.FillSort = "order";
		}

		/// <summary>
		/// The field is never added to the table explicitly. Constructing it with the table is what
		/// puts it into table.Fields, as the count of four in
		/// CompositeSurvivesSerializationAndMoving shows.
		/// </summary>
		C1ExpressField Map(string view, string column, string name)
		{
			C1ExpressField field = new C1ExpressField(table);
			field.DbTableName = view;
			field.DbFieldName = column;
			field.Name = name;
			return field;
		}

		static DataView List(C1ExpressTable t)
		{
			// The list is a DataView, so rows are read and edited by field name, in FillSort
			// order.
			return (DataView)((IListSource)t).GetList();
		}

		[Fact]
		public void FillsOneRowPerOrderWithItsCustomer()
		{
			Assert.True(C1ExpressDesignTimeHelper.IsComposite(table));
			// A composite table names no single database table.
			Assert.Equal("", table.DbTableName);
			DataView rows = List(table);
			Assert.Equal(3, rows.Count);
			Assert.Equal(new object[] {"Alice", "Alice", "Bob"}, new[] {rows[0]["name"], rows[1]["name"], rows[2]["name"]});
			Assert.Equal(99.99m, rows[2]["amount"]);
		}

		[Fact]
		public void FieldsMapToMemberColumnsOrAreRefused()
		{
			C1ExpressField field = Map("customers", "city", "ExpressField");
			Assert.Equal("customers", field.DbTableName);
			Assert.Equal("city", field.DbFieldName);
			Assert.Equal("Oslo", List(table)[0]["ExpressField"]);
			// Assert.Throws requires the exact type, so these setters throw a plain Exception.
			// Here x is not one of the composite's views.
			Assert.Equal("Invalid table name", Assert.Throws<Exception>(() => field.DbTableName = "x").Message);
			// A member view is accepted even though DbFieldName is still city. The setters below
			// then check field names against orders.
			field.DbTableName = "orders";
			Assert.Equal("Invalid field name", Assert.Throws<Exception>(() => field.DbFieldName = "nosuch").Message);
			// customer_id is a column of orders, the relation's child field, yet it is refused as
			// well.
			Assert.Equal("Invalid field name", Assert.Throws<Exception>(() => field.DbFieldName = "customer_id").Message);
		}

		[Fact]
		public void UpdateWritesEachMemberTable()
		{
			int events = 0, tableEvents = 0;
			table.ExpressConnection.BeforeUpdateRow += (s, e) => events++;
			table.BeforeUpdateRow += (s, e) => tableEvents++;
			DataView rows = List(table);
			// Row 2 is order 3, placed by customer 2 (Bob). The name change therefore goes to
			// customers and the amount change to orders, as the two queries below confirm.
			rows[2]["name"] = "Robert";
			rows[2]["amount"] = 100m;
			table.ExpressConnection.Update();
			// The connection raises two BeforeUpdateRow events, matching the two member tables
			// that each had a row changed.
			Assert.Equal(2, events);
			// The connection's only table, a composite one, gets each row event twice (by name, and
			// as such).
			Assert.Equal(4, tableEvents);
			Assert.Equal("Robert", Db.Scalar("SELECT name FROM customers WHERE id = 2"));
			Assert.Equal(100m, Db.Scalar("SELECT amount FROM orders WHERE id = 3"));
		}

		[Fact]
		public void CompositeSurvivesSerializationAndMoving()
		{
			// Db.Redesigned gets a lambda that changes nothing, so every assertion on the copy
			// checks what carries over unaided.
			C1ExpressTable copy = Db.Redesigned(table, t => {});
			Assert.True(C1ExpressDesignTimeHelper.IsComposite(copy));
			Assert.Equal(new[] {"order", "amount", "customer", "name"}, new[] {copy.Fields[0].Name, copy.Fields[1].Name, copy.Fields[2].Name, copy.Fields[3].Name});
			Assert.Equal(3, List(copy).Count);

			C1ExpressConnection other = new C1ExpressConnection {ConnectionString = Db.OleDb};
			// Moving the table to a new connection component must keep it composite, with its four
			// fields and their view mappings intact.
			table.ConnectionComponent = other;
			Assert.True(C1ExpressDesignTimeHelper.IsComposite(table));
			Assert.Equal(4, table.Fields.Count);
			Assert.Equal("customers", table.Fields["name"].DbTableName);
			Assert.Equal(3, List(table).Count);
		}
	}
}
