/*
 * Describes schema fields. Field holds the settings every field has, and a field bound through
 * RefField to another Field reads those settings from it and writes them through to it. Table
 * fields add themselves to their table's Fields when constructed, and view fields to their view's
 * Fields. A composite table field points at a view field, which points at a table field, so a
 * setting read at the start of such a chain comes from its last field. DbTableField adds the
 * update and column settings of a database column. FieldTypes lists the .NET type names a DataType
 * may hold and maps OLE DB types to .NET types.
 */
using System;
using System.Data.OleDb;
using System.Xml.Serialization;

namespace C1.Data.SchemaObjects
{
	public enum AutoIncrementEnum
	{
		No,
		OnInsert
	}

	/// <summary>
	/// When UPDATE sets a field: never, or when its value was modified.
	/// </summary>
	public enum FieldUpdateSetModeEnum
	{
		No,
		IfModified
	}

	/// <summary>
	/// Field settings. A field that refers to another field (RefField) reads the settings of that
	/// field and passes what is set on to it.
	/// </summary>
	public class Field
	{
		/// <summary>
		/// Typed object. Ref delegates only when it holds a Field, but Bound is true for any
		/// non-null value.
		/// </summary>
		private object refField;
		/// <summary>
		/// Stays false unless a subclass sets it. CompositeTableField and TableViewField enable it
		/// in their constructors, and DbTableField never does, so setting RefField on a
		/// DbTableField throws.
		/// </summary>
		private bool allowSetRefField;
		private string dataType = "";
		private bool primaryKey, readOnly, readOnlyUnlessNew, userReadOnly, unique;
		private AutoIncrementEnum autoIncrement = AutoIncrementEnum.No;
		private long autoIncrementSeed, autoIncrementStep = 1;
		private string autoIncrementSequenceName = "";
		/// <summary>
		/// NativeDbType starts at -1, while MaxLength, Precision and Scale start at 0.
		/// </summary>
		private int maxLength, nativeDbType = -1;
		private byte precision, scale;

		protected bool AllowSetRefField {get {return allowSetRefField;} set {allowSetRefField = value;}}

		[XmlIgnore]
		protected object RefField
		{
			get {return refField;}
			set
			{
				// Setting RefField while AllowSetRefField is false throws
				// InvalidOperationException, even when the value is null.
				if (!allowSetRefField)
					throw new InvalidOperationException();
				refField = value;
			}
		}

		private Field Ref {get {return refField as Field;}}

		[XmlIgnore]
		public virtual bool Bound {get {return refField != null;}}

		/// <summary>
		/// Every setting reads the referenced field when there is one and otherwise the local
		/// value. A setter writes both copies. For example, setting MaxLength to 50 on a view field
		/// stores 50 locally and on its table field. A change made directly on the table field does
		/// not touch the local copies of fields that refer to it; those copies become visible again
		/// only if the reference is removed. DataType stores null as an empty string.
		/// </summary>
		public string DataType {get {return Ref != null ? Ref.DataType : dataType;} set {dataType = value == null ? "" : value; if (Ref != null) Ref.DataType = value;}}
		public virtual bool PrimaryKey {get {return Ref != null ? Ref.PrimaryKey : primaryKey;} set {primaryKey = value; if (Ref != null) Ref.PrimaryKey = value;}}
		public virtual bool ReadOnly {get {return Ref != null ? Ref.ReadOnly : readOnly;} set {readOnly = value; if (Ref != null) Ref.ReadOnly = value;}}
		public virtual bool ReadOnlyUnlessNew {get {return Ref != null ? Ref.ReadOnlyUnlessNew : readOnlyUnlessNew;} set {readOnlyUnlessNew = value; if (Ref != null) Ref.ReadOnlyUnlessNew = value;}}
		public virtual bool UserReadOnly {get {return Ref != null ? Ref.UserReadOnly : userReadOnly;} set {userReadOnly = value; if (Ref != null) Ref.UserReadOnly = value;}}
		public virtual AutoIncrementEnum AutoIncrement {get {return Ref != null ? Ref.AutoIncrement : autoIncrement;} set {autoIncrement = value; if (Ref != null) Ref.AutoIncrement = value;}}
		public virtual long AutoIncrementSeed {get {return Ref != null ? Ref.AutoIncrementSeed : autoIncrementSeed;} set {autoIncrementSeed = value; if (Ref != null) Ref.AutoIncrementSeed = value;}}
		public virtual string AutoIncrementSequenceName {get {return Ref != null ? Ref.AutoIncrementSequenceName : autoIncrementSequenceName;} set {autoIncrementSequenceName = value; if (Ref != null) Ref.AutoIncrementSequenceName = value;}}
		public virtual long AutoIncrementStep {get {return Ref != null ? Ref.AutoIncrementStep : autoIncrementStep;} set {autoIncrementStep = value; if (Ref != null) Ref.AutoIncrementStep = value;}}
		public virtual bool Unique {get {return Ref != null ? Ref.Unique : unique;} set {unique = value; if (Ref != null) Ref.Unique = value;}}
		public virtual int MaxLength {get {return Ref != null ? Ref.MaxLength : maxLength;} set {maxLength = value; if (Ref != null) Ref.MaxLength = value;}}
		public virtual byte Precision {get {return Ref != null ? Ref.Precision : precision;} set {precision = value; if (Ref != null) Ref.Precision = value;}}
		public virtual byte Scale {get {return Ref != null ? Ref.Scale : scale;} set {scale = value; if (Ref != null) Ref.Scale = value;}}
		public virtual int NativeDbType {get {return Ref != null ? Ref.NativeDbType : nativeDbType;} set {nativeDbType = value; if (Ref != null) Ref.NativeDbType = value;}}

		/// <summary>
		/// The .NET type named by DataType, or string when it names none.
		/// </summary>
		internal Type ClrType
		{
			get
			{
				// Type.GetType returns null for a name it cannot resolve. A bare name like
				// "System.Int32" resolves to int, but a type outside mscorlib or this assembly
				// needs an assembly-qualified name. An unresolved or empty DataType gives string.
				Type t = DataType.Length == 0 ? null : Type.GetType(DataType);
				return t == null ? typeof(string) : t;
			}
		}
	}

	/// <summary>
	/// A field of a schema table.
	/// </summary>
	public abstract class TableField : Field
	{
		private string name = "";
		private Table table;

		protected TableField(Table table)
		{
			this.table = table;
			// The field joins table.Fields before any property is set, so its Name is still empty
			// when it is added. A null table throws NullReferenceException here.
			table.Fields.AddItem(this);
		}

		public string Name {get {return name;} set {name = value == null ? "" : value;}}
		[XmlIgnore]
		public Table Table {get {return table;}}

		/// <summary>
		/// The connection of the database table this field comes from.
		/// </summary>
		[XmlIgnore]
		public virtual Connection Connection
		{
			// Only a field of a DbTable has a connection of its own. Fields of any other table
			// give null unless a subclass overrides this property.
			get {DbTable t = table as DbTable; return t == null ? null : t.Connection;}
		}
	}

	/// <summary>
	/// A column of a database table (or of a SQL table's result).
	/// </summary>
	public class DbTableField : TableField
	{
		private bool dataSourceReadOnly, updateIgnore, updateRefresh, allowDbNull = true;
		private bool updateLocate = true;
		private FieldUpdateSetModeEnum updateSet = FieldUpdateSetModeEnum.IfModified;
		private string dbFieldName = "";
		private string defaultValueString = "";

		public DbTableField(DbTable table) : base(table)
		{
		}

		public bool DataSourceReadOnly {get {return dataSourceReadOnly;} set {dataSourceReadOnly = value;}}
		public bool UpdateIgnore {get {return updateIgnore;} set {updateIgnore = value;}}
		public bool UpdateLocate {get {return updateLocate;} set {updateLocate = value;}}
		public bool UpdateRefresh {get {return updateRefresh;} set {updateRefresh = value;}}
		public FieldUpdateSetModeEnum UpdateSet {get {return updateSet;} set {updateSet = value;}}
		public string DbFieldName {get {return dbFieldName;} set {dbFieldName = value == null ? "" : value;}}
		public bool AllowDbNull {get {return allowDbNull;} set {allowDbNull = value;}}
		public string DefaultValueString {get {return defaultValueString;} set {defaultValueString = value == null ? "" : value;}}

		/// <summary>
		/// The column's .NET type, kept in DataType by name.
		/// </summary>
		[XmlIgnore]
		public Type Type {get {return ClrType;} set {DataType = value == null ? "" : value.FullName;}}
	}

	/// <summary>
	/// A field of a composite table: one view field of the composite's definition.
	/// </summary>
	public class CompositeTableField : TableField
	{
		public CompositeTableField(CompositeTable table) : base(table)
		{
			// Enabled before any reference exists so that TableViewField can be assigned. The
			// getter's cast expects RefField to hold a TableViewField or null.
			AllowSetRefField = true;
		}

		[XmlIgnore]
		public TableViewField TableViewField {get {return (TableViewField)RefField;} set {RefField = value;}}

		[XmlIgnore]
		public override Connection Connection
		{
			// Follows this field to its view field, then to that view field's table field, and
			// returns the table field's connection. A missing link at either step gives null. If
			// the table field is itself a CompositeTableField, its own override continues the
			// walk.
			get {TableViewField f = TableViewField; return f == null || f.TableField == null ? null : f.TableField.Connection;}
		}
	}

	/// <summary>
	/// A field of a table view, showing one table field.
	/// </summary>
	public class TableViewField : Field
	{
		private string name = "";
		private TableView tableView;

		/// <summary>
		/// For the serializer, which copies view fields; SetTableView attaches the copy.
		/// </summary>
		public TableViewField()
		{
			// Both constructors, and the serializer's copy, need the reference enabled before
			// TableField can be set.
			AllowSetRefField = true;
		}

		public TableViewField(TableView tableView) : this()
		{
			SetTableView(tableView);
		}

		internal void SetTableView(TableView view)
		{
			// A second call adds the field to the new view's Fields without removing it from the
			// old view's Fields.
			tableView = view;
			view.Fields.AddItem(this);
		}

		public string Name {get {return name;} set {name = value == null ? "" : value;}}
		[XmlIgnore]
		public TableField TableField {get {return (TableField)RefField;} set {RefField = value;}}
		[XmlIgnore]
		public TableView TableView {get {return tableView;}}
	}

	/// <summary>
	/// A list of .NET field type names.
	/// </summary>
	public class FieldTypes
	{
		/// <summary>
		/// Built on the first read of DotNetFieldTypes and shared after that.
		/// </summary>
		private static FieldTypes dotNetFieldTypes;
		private string[] typeNames;

		private FieldTypes(Type[] types)
		{
			// Holds FullName values such as "System.Int32" or "System.Byte[]". DbTableField.Type
			// writes DataType in this same form, so GetIndexOf can find a field's DataType in the
			// list.
			typeNames = new string[types.Length];
			for (int i = 0; i < types.Length; i++)
				typeNames[i] = types[i].FullName;
		}

		/// <summary>
		/// The .NET types a field can hold.
		/// </summary>
		public static FieldTypes DotNetFieldTypes
		{
			get
			{
				if (dotNetFieldTypes == null)
					dotNetFieldTypes = new FieldTypes(new Type[] {typeof(bool), typeof(byte), typeof(byte[]), typeof(char), typeof(DateTime),
						typeof(decimal), typeof(double), typeof(Guid), typeof(short), typeof(int), typeof(long), typeof(sbyte), typeof(float),
						typeof(string), typeof(TimeSpan), typeof(ushort), typeof(uint), typeof(ulong), typeof(object)});
				return dotNetFieldTypes;
			}
		}

		public int Count {get {return typeNames.Length;}}

		public string GetTypeNameAt(int index)
		{
			// An index outside 0 to Count-1 throws IndexOutOfRangeException.
			return typeNames[index];
		}

		public int GetIndexOf(string typeName)
		{
			// Matches the name exactly and case-sensitively. A name that is not in the list gives
			// -1.
			return Array.IndexOf(typeNames, typeName);
		}

		/// <summary>
		/// The .NET type of an OLE DB type; object when there is none.
		/// </summary>
		public static Type OleDBTypeToStdType(OleDbType oleDbType)
		{
			// TinyInt maps to sbyte and UnsignedTinyInt to byte. Currency and all numeric kinds
			// map to decimal, and the date, timestamp and file-time kinds map to DateTime. DBTime
			// alone becomes TimeSpan, and any kind not listed, such as Variant, falls to object.
			switch (oleDbType)
			{
				case OleDbType.Boolean: return typeof(bool);
				case OleDbType.TinyInt: return typeof(sbyte);
				case OleDbType.UnsignedTinyInt: return typeof(byte);
				case OleDbType.SmallInt: return typeof(short);
				case OleDbType.UnsignedSmallInt: return typeof(ushort);
				case OleDbType.Integer: return typeof(int);
				case OleDbType.UnsignedInt: return typeof(uint);
				case OleDbType.BigInt: return typeof(long);
				case OleDbType.UnsignedBigInt: return typeof(ulong);
				case OleDbType.Single: return typeof(float);
				case OleDbType.Double: return typeof(double);
				case OleDbType.Currency:
				case OleDbType.Decimal:
				case OleDbType.Numeric:
				case OleDbType.VarNumeric: return typeof(decimal);
				case OleDbType.Date:
				case OleDbType.DBDate:
				case OleDbType.DBTimeStamp:
				case OleDbType.Filetime: return typeof(DateTime);
				case OleDbType.DBTime: return typeof(TimeSpan);
				case OleDbType.Guid: return typeof(Guid);
				case OleDbType.Binary:
				case OleDbType.VarBinary:
				case OleDbType.LongVarBinary: return typeof(byte[]);
				case OleDbType.BSTR:
				case OleDbType.Char:
				case OleDbType.VarChar:
				case OleDbType.LongVarChar:
				case OleDbType.WChar:
				case OleDbType.VarWChar:
				case OleDbType.LongVarWChar: return typeof(string);
				default: return typeof(object);
			}
		}
	}
}
