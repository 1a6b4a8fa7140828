using System;
using System.Data;
using System.Xml.Serialization;
using C1.Data.Design;

namespace C1.Data.SchemaObjects
{
	/// <summary>
	/// How a database table gets its rows: connected to a database table, or from SQL text
	/// (SqlBased and SqlStatement are one value).
	/// </summary>
	public enum DataModeEnum
	{
		Connected,
		SqlBased,
		SqlStatement = SqlBased
	}

	public enum DataAccessModeEnum
	{
		StaticFill
	}

	/// <summary>
	/// Default field settings of a data set definition.
	/// </summary>
	public class FieldDefaults
	{
	}

	/// <summary>
	/// Anything that holds rows under a name.
	/// </summary>
	public abstract class BaseTable
	{
		private string name = "";
		public string Name {get {return name;} set {name = value == null ? "" : value;}}
	}

	/// <summary>
	/// A table of the schema with its fields.
	/// </summary>
	public abstract class Table : BaseTable
	{
		private Schema schema;
		private TableFieldCollection fields = new TableFieldCollection();
		private bool readOnly;

		protected Table(Schema schema)
		{
			this.schema = schema;
			schema.Tables.AddItem(this);
		}

		public TableFieldCollection Fields {get {return fields;}}
		public Schema Schema {get {return schema;}}
		public bool ReadOnly {get {return readOnly;} set {readOnly = value;}}
	}

	/// <summary>
	/// A database table, or SQL text run on a connection.
	/// </summary>
	public class DbTable : Table
	{
		private string dbTableName = "";
		private Connection connection;
		private DataModeEnum dataMode = DataModeEnum.Connected;
		private string selectCommandText = "";
		private CommandTypeEnum selectCommandType = CommandTypeEnum.Text;
		private IDbDataAdapter dataAdapter;

		public DbTable(Schema schema) : base(schema)
		{
		}

		/// <summary>
		/// The row argument is accepted for a table built from a schema row; none is kept.
		/// </summary>
		public DbTable(Schema schema, C1DataRow row) : this(schema)
		{
		}

		public string DbTableName {get {return dbTableName;} set {dbTableName = value == null ? "" : value;}}
		[XmlIgnore]
		public Connection Connection {get {return connection;} set {connection = value;}}
		public DataModeEnum DataMode {get {return dataMode;} set {dataMode = value;}}
		public string SelectCommandText {get {return selectCommandText;} set {selectCommandText = value == null ? "" : value;}}
		public CommandTypeEnum SelectCommandType {get {return selectCommandType;} set {selectCommandType = value;}}

		/// <summary>
		/// The adapter that fills and updates a SQL table at run time, if one is set.
		/// </summary>
		[XmlIgnore]
		public IDbDataAdapter DataAdapter {get {return dataAdapter;} set {dataAdapter = value;}}
	}

	/// <summary>
	/// A table made of the joined table views of its definition.
	/// </summary>
	public class CompositeTable : Table
	{
		private CompositeTableDef compositeTableDef;

		public CompositeTable(Schema schema) : base(schema)
		{
			compositeTableDef = new CompositeTableDef(this);
		}

		public CompositeTableDef CompositeTableDef {get {return compositeTableDef;}}
	}

	/// <summary>
	/// A diagram of table views and the view relations between them.
	/// </summary>
	public class Diagram
	{
		private string name = "";
		private TableViewCollection tableViews = new TableViewCollection();
		private ViewRelationCollection viewRelations = new ViewRelationCollection();
		private Schema schema;

		protected Diagram(Schema schema)
		{
			this.schema = schema;
		}

		public string Name {get {return name;} set {name = value == null ? "" : value;}}
		public TableViewCollection TableViews {get {return tableViews;}}
		public ViewRelationCollection ViewRelations {get {return viewRelations;}}
		public Schema Schema {get {return schema;}}
	}

	/// <summary>
	/// The diagram that a data set is built from.
	/// </summary>
	public class DataSetDef : Diagram
	{
		private FieldDefaults fieldDefaults = new FieldDefaults();

		public DataSetDef(Schema schema) : base(schema)
		{
			schema.DataSetDefs.AddItem(this);
		}

		public FieldDefaults FieldDefaults {get {return fieldDefaults;} set {fieldDefaults = value;}}
	}

	/// <summary>
	/// The diagram of a composite table.
	/// </summary>
	public class CompositeTableDef : Diagram
	{
		private CompositeTable table;

		internal CompositeTableDef(CompositeTable table) : base(table.Schema)
		{
			this.table = table;
		}

		public CompositeTable Table {get {return table;}}
	}

	/// <summary>
	/// A view of a table in a diagram, with its fields and fill settings.
	/// </summary>
	public class TableView
	{
		private Diagram diagram;
		private Table table;
		private string name = "";
		private TableViewFieldCollection fields = new TableViewFieldCollection();
		private DataAccessModeEnum dataAccessMode = DataAccessModeEnum.StaticFill;
		private bool readOnly;
		private bool userReadOnly;
		private bool allowAddNew = true;
		private bool allowDelete = true;
		private string fillSort = "";

		public TableView(Diagram diagram, Table table)
		{
			this.diagram = diagram;
			this.table = table;
			diagram.TableViews.AddItem(this);
		}

		public string Name {get {return name;} set {name = value == null ? "" : value;}}
		public string TableName {get {return table == null ? "" : table.Name;}}
		[XmlIgnore]
		public Table Table {get {return table;} set {table = value;}}
		public TableViewFieldCollection Fields {get {return fields;}}
		public Diagram Diagram {get {return diagram;}}
		public DataAccessModeEnum DataAccessMode {get {return dataAccessMode;} set {dataAccessMode = value;}}
		public bool ReadOnly {get {return readOnly;} set {readOnly = value;}}
		public bool UserReadOnly {get {return userReadOnly;} set {userReadOnly = value;}}
		public bool AllowAddNew {get {return allowAddNew;} set {allowAddNew = value;}}
		public bool AllowDelete {get {return allowDelete;} set {allowDelete = value;}}
		public string FillSort {get {return fillSort;} set {fillSort = value == null ? "" : value;}}

		/// <summary>
		/// Reads the table's fields from the database (a connected table through the importer, a
		/// SQL table from its query) and gives every table field a view field.
		/// </summary>
		public void RetrieveFields()
		{
			DbTable dbTable = table as DbTable;
			if (dbTable != null)
				C1.Data.Design.SchemaImporter.RetrieveFields(dbTable, false);
			DesignTimeHelper.AddMissingViewFields(this);
		}
	}

	/// <summary>
	/// A table view inside a composite table's definition.
	/// </summary>
	public class CompositeDefView : TableView
	{
		public CompositeDefView(CompositeTableDef def, Table table) : base(def, table)
		{
		}
	}
}
