using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace C1.Data.SchemaObjects
{
	/// <summary>
	/// The schema: connections, tables, relations and data set definitions.
	/// </summary>
	public class Schema
	{
		private ConnectionCollection connections = new ConnectionCollection();
		private DataSetDefCollection dataSetDefs = new DataSetDefCollection();
		private TableCollection tables = new TableCollection();
		private RelationCollection relations = new RelationCollection();
		private bool isExpress;

		public ConnectionCollection Connections {get {return connections;}}
		public DataSetDefCollection DataSetDefs {get {return dataSetDefs;}}
		public TableCollection Tables {get {return tables;}}
		public RelationCollection Relations {get {return relations;}}
		public bool IsExpress {get {return isExpress;} set {isExpress = value;}}

		/// <summary>
		/// Writes the schema as XML.
		/// </summary>
		public void Save(Stream stream)
		{
			SchemaXml.Save(this, stream);
		}

		/// <summary>
		/// Reads a schema written by Save. Zero bytes after the XML are ignored.
		/// </summary>
		public static Schema Load(Stream stream)
		{
			return SchemaXml.Load(stream);
		}

		public static string GetUniqueName(IList list, string prefix, string baseName)
		{
			return GetUniqueName(list, prefix, baseName, null);
		}

		/// <summary>
		/// Returns baseName when no item of the list but skip bears it (ignoring case), else the
		/// first free name of prefix followed by 1, 2, ...
		/// </summary>
		public static string GetUniqueName(IList list, string prefix, string baseName, object skip)
		{
			if (!IsNameTaken(list, baseName, skip))
				return baseName;
			for (int i = 1; ; i++)
			{
				string name = prefix + i.ToString(CultureInfo.InvariantCulture);
				if (!IsNameTaken(list, name, skip))
					return name;
			}
		}

		private static bool IsNameTaken(IList list, string name, object skip)
		{
			foreach (object item in list)
				if (item != skip && string.Compare(NameOf(item), name, true, CultureInfo.InvariantCulture) == 0)
					return true;
			return false;
		}

		internal static string NameOf(object item)
		{
			PropertyInfo p = item == null ? null : item.GetType().GetProperty("Name", BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
			object name = p == null ? null : p.GetValue(item, null);
			return name == null ? "" : name.ToString();
		}

		/// <summary>
		/// The public read/write properties of simple types that are copied and saved with an
		/// object; [XmlIgnore] ones are left out.
		/// </summary>
		internal static PropertyInfo[] SimpleProperties(Type type)
		{
			ArrayList list = new ArrayList();
			foreach (PropertyInfo p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				Type t = p.PropertyType;
				if (p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && !p.IsDefined(typeof(XmlIgnoreAttribute), true)
					&& (t.IsPrimitive || t.IsEnum || t == typeof(string)))
					list.Add(p);
			}
			return (PropertyInfo[])list.ToArray(typeof(PropertyInfo));
		}

		/// <summary>
		/// Copies the simple properties that both objects have from src to dest.
		/// </summary>
		internal static void CopySimpleProperties(object src, object dest)
		{
			foreach (PropertyInfo p in SimpleProperties(src.GetType()))
			{
				PropertyInfo q = dest.GetType().GetProperty(p.Name, p.PropertyType);
				if (q != null && q.CanWrite && !q.IsDefined(typeof(XmlIgnoreAttribute), true))
					q.SetValue(dest, p.GetValue(src, null), null);
			}
		}
	}

	/// <summary>
	/// Base of the schema collections: items add themselves, and are found by index or by name.
	/// </summary>
	public class SchemaCollection : CollectionBase
	{
		internal void AddItem(object item)
		{
			List.Add(item);
		}

		internal void RemoveItem(object item)
		{
			List.Remove(item);
		}

		/// <summary>
		/// The index of the item with this exact name, or -1.
		/// </summary>
		public int IndexOf(string name)
		{
			for (int i = 0; i < Count; i++)
				if (Schema.NameOf(List[i]) == name)
					return i;
			return -1;
		}

		protected object ItemAt(int index)
		{
			return List[index];
		}

		protected object ItemNamed(string name)
		{
			int index = IndexOf(name);
			return index < 0 ? null : List[index];
		}

		protected int IndexOfItem(object item)
		{
			return List.IndexOf(item);
		}
	}

	public class ConnectionCollection : SchemaCollection
	{
		public Connection this[int index] {get {return (Connection)ItemAt(index);}}
		public Connection this[string name] {get {return (Connection)ItemNamed(name);}}
		public int IndexOf(Connection connection) {return IndexOfItem(connection);}
	}

	public class DataSetDefCollection : SchemaCollection
	{
		public DataSetDef this[int index] {get {return (DataSetDef)ItemAt(index);}}
		public DataSetDef this[string name] {get {return (DataSetDef)ItemNamed(name);}}
	}

	public class TableCollection : SchemaCollection
	{
		public Table this[int index] {get {return (Table)ItemAt(index);}}
		public Table this[string name] {get {return (Table)ItemNamed(name);}}

		/// <summary>
		/// A removed table is no longer the parent or child of its schema's relations.
		/// </summary>
		protected override void OnRemoveComplete(int index, object value)
		{
			foreach (Relation relation in ((Table)value).Schema.Relations)
			{
				if (relation.Parent == value)
					relation.Parent = null;
				if (relation.Child == value)
					relation.Child = null;
			}
		}
	}

	public class RelationCollection : SchemaCollection
	{
		public Relation this[int index] {get {return (Relation)ItemAt(index);}}
		public Relation this[string name] {get {return (Relation)ItemNamed(name);}}
		public int IndexOf(Relation relation) {return IndexOfItem(relation);}
	}

	public class TableViewCollection : SchemaCollection
	{
		public TableView this[int index] {get {return (TableView)ItemAt(index);}}
		public TableView this[string name] {get {return (TableView)ItemNamed(name);}}
		public int IndexOf(TableView view) {return IndexOfItem(view);}
	}

	public class ViewRelationCollection : SchemaCollection
	{
		public ViewRelation this[int index] {get {return (ViewRelation)ItemAt(index);}}
	}

	public class TableFieldCollection : SchemaCollection
	{
		public TableField this[int index] {get {return (TableField)ItemAt(index);}}
		public TableField this[string name] {get {return (TableField)ItemNamed(name);}}
	}

	public class TableViewFieldCollection : SchemaCollection
	{
		public TableViewField this[int index] {get {return (TableViewField)ItemAt(index);}}
		public TableViewField this[string name] {get {return (TableViewField)ItemNamed(name);}}
		public int IndexOf(TableViewField field) {return IndexOfItem(field);}
	}

	public class JoinConditionCollection : SchemaCollection
	{
		public JoinCondition this[int index] {get {return (JoinCondition)ItemAt(index);}}
	}
}
