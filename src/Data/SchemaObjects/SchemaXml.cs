/*
 * Writes a schema as XML and reads it back in two passes. Saving walks connections, then tables
 * with their composite definitions and fields, then relations, then data set definitions. Each
 * object's simple properties become attributes, and each reference is written as the name of its
 * target. Loading first builds every object from its element and queues each reference as a fixup.
 * The fixups run in queue order only after the last element is read, so a name may point to an
 * element that appears later in the file.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

namespace C1.Data.SchemaObjects
{
	/// <summary>
	/// Writes and reads a schema as XML. Every object is an element named by its class with its
	/// simple properties as attributes; references to other schema objects are written by name
	/// and resolved once everything is read.
	/// </summary>
	internal class SchemaXml
	{
		/// <summary>
		/// Filled by Defer during a single Read and run at its end. Load creates a new SchemaXml
		/// each time, so fixups from one load never reach another.
		/// </summary>
		private ArrayList fixups = new ArrayList();
		private delegate void Fixup();

		#region Save

		internal static void Save(Schema schema, Stream stream)
		{
			// Encodes UTF-8 without a byte order mark. The writer is flushed but not closed, so
			// the stream stays open and remains the caller's to manage.
			XmlTextWriter w = new XmlTextWriter(stream, new UTF8Encoding(false));
			w.Formatting = Formatting.Indented;
			w.WriteStartElement("Schema");
			w.WriteAttributeString("IsExpress", XmlConvert.ToString(schema.IsExpress));
			foreach (Connection c in schema.Connections)
			{
				Start(w, c);
				// Written as its own attribute because it lives on SqlInfo rather than on the
				// connection. ReadConnection reads it back the same way.
				w.WriteAttributeString("AlwaysEscapeNames", XmlConvert.ToString(c.SqlInfo.AlwaysEscapeNames));
				w.WriteEndElement();
			}
			foreach (Table t in schema.Tables)
			{
				Start(w, t);
				DbTable dt = t as DbTable;
				if (dt != null && dt.Connection != null)
					w.WriteAttributeString("ConnectionIndex", XmlConvert.ToString(schema.Connections.IndexOf(dt.Connection)));
				CompositeTable ct = t as CompositeTable;
				if (ct != null)
					WriteDiagram(w, ct.CompositeTableDef);
				foreach (TableField f in t.Fields)
				{
					Start(w, f);
					CompositeTableField cf = f as CompositeTableField;
					if (cf != null && cf.TableViewField != null)
					{
						// The view field is named by its view's name and its own name within the
						// composite definition, which WriteDiagram wrote just above the fields.
						w.WriteAttributeString("RefView", cf.TableViewField.TableView.Name);
						w.WriteAttributeString("RefField", cf.TableViewField.Name);
					}
					w.WriteEndElement();
				}
				w.WriteEndElement();
			}
			foreach (Relation r in schema.Relations)
			{
				Start(w, r);
				WriteRef(w, "ParentName", r.Parent);
				WriteRef(w, "ChildName", r.Child);
				CompositeRelation cr = r as CompositeRelation;
				if (cr != null)
				{
					WriteRef(w, "ParentViewName", cr.ParentTableView);
					WriteRef(w, "ChildViewName", cr.ChildTableView);
					WriteRef(w, "SimpleRelationName", cr.SimpleRelation);
				}
				SimpleRelation sr = r as SimpleRelation;
				if (sr != null)
					foreach (JoinCondition j in sr.Joins)
					{
						w.WriteStartElement("JoinCondition");
						WriteRef(w, "ParentField", j.ParentField);
						WriteRef(w, "ChildField", j.ChildField);
						w.WriteEndElement();
					}
				w.WriteEndElement();
			}
			foreach (DataSetDef d in schema.DataSetDefs)
				WriteDiagram(w, d);
			w.WriteEndElement();
			w.Flush();
		}

		private static void WriteDiagram(XmlWriter w, Diagram d)
		{
			Start(w, d);
			foreach (TableView v in d.TableViews)
			{
				Start(w, v);
				WriteRef(w, "TableName", v.Table);
				foreach (TableViewField f in v.Fields)
				{
					Start(w, f);
					WriteRef(w, "TableFieldName", f.TableField);
					w.WriteEndElement();
				}
				w.WriteEndElement();
			}
			foreach (ViewRelation r in d.ViewRelations)
			{
				Start(w, r);
				WriteRef(w, "ParentName", r.Parent);
				WriteRef(w, "ChildName", r.Child);
				WriteRef(w, "RelationName", r.Relation);
				w.WriteEndElement();
			}
			w.WriteEndElement();
		}

		private static void Start(XmlWriter w, object o)
		{
			// The element name is the runtime class name, such as DbTable or CompositeTableField.
			// Read and ReadTable switch on this name to decide which type to construct.
			w.WriteStartElement(o.GetType().Name);
			foreach (PropertyInfo p in Schema.SimpleProperties(o.GetType()))
			{
				object value = p.GetValue(o, null);
				// A null property writes no attribute, so on load it keeps its constructor
				// default. Values are formatted with the invariant culture to match the parsing in
				// SetProperties.
				if (value != null)
					w.WriteAttributeString(p.Name, Convert.ToString(value, CultureInfo.InvariantCulture));
			}
		}

		private static void WriteRef(XmlWriter w, string attribute, object o)
		{
			if (o != null)
				w.WriteAttributeString(attribute, Schema.NameOf(o));
		}

		#endregion

		#region Load

		internal static Schema Load(Stream stream)
		{
			// Reads the whole stream as UTF-8 and strips trailing NUL characters before parsing.
			// This lets a stream padded with zero bytes after the document still load.
			string text = new StreamReader(stream, Encoding.UTF8).ReadToEnd().TrimEnd('\0');
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(text);
			return new SchemaXml().Read(doc.DocumentElement);
		}

		private Schema Read(XmlElement root)
		{
			Schema schema = new Schema();
			schema.IsExpress = XmlConvert.ToBoolean(root.GetAttribute("IsExpress"));
			// Any element name not listed below is taken as a connection, whose element name must
			// be a Connection subclass.
			foreach (XmlElement e in root.ChildNodes.Elements())
			{
				switch (e.Name)
				{
					case "DataSetDef":
						ReadDiagram(e, new DataSetDef(schema));
						break;
					case "SimpleRelation":
					case "CompositeRelation":
						ReadRelation(e, schema);
						break;
					case "DbTable":
					case "CompositeTable":
						ReadTable(e, schema);
						break;
					default:
						ReadConnection(e, schema);
						break;
				}
			}
			// These run only after every top-level element exists, which is what lets a composite
			// relation name a simple relation written after it.
			foreach (Fixup fixup in fixups)
				fixup();
			return schema;
		}

		private void ReadConnection(XmlElement e, Schema schema)
		{
			// Resolves the element name to a type in Connection's assembly and namespace. An
			// unknown name throws TypeLoadException because throwOnError is true. The type also
			// needs a constructor that takes a Schema.
			Type type = typeof(Connection).Assembly.GetType(typeof(Connection).Namespace + "." + e.Name, true);
			Connection c = (Connection)Activator.CreateInstance(type, new object[] {schema});
			SetProperties(e, c);
			c.SqlInfo.AlwaysEscapeNames = XmlConvert.ToBoolean(e.GetAttribute("AlwaysEscapeNames"));
		}

		private void ReadTable(XmlElement e, Schema schema)
		{
			Table t;
			if (e.Name == "DbTable")
			{
				DbTable dt = new DbTable(schema);
				if (e.HasAttribute("ConnectionIndex"))
					dt.Connection = schema.Connections[XmlConvert.ToInt32(e.GetAttribute("ConnectionIndex"))];
				t = dt;
			}
			else
				t = new CompositeTable(schema);
			SetProperties(e, t);
			foreach (XmlElement fe in e.ChildNodes.Elements())
			{
				if (fe.Name == "CompositeTableDef")
				{
					ReadDiagram(fe, ((CompositeTable)t).CompositeTableDef);
					continue;
				}
				// Every child other than CompositeTableDef and DbTableField becomes a
				// CompositeTableField. Such a child under a DbTable makes the cast throw
				// InvalidCastException.
				TableField f = fe.Name == "DbTableField" ? (TableField)new DbTableField((DbTable)t) : new CompositeTableField((CompositeTable)t);
				SetProperties(fe, f);
				if (fe.HasAttribute("RefView"))
				{
					CompositeTableField cf = (CompositeTableField)f;
					CompositeTableDef def = ((CompositeTable)t).CompositeTableDef;
					// This fixup must run after the definition's own fixups, because view field
					// names are only set by the deferred SetProperties in ReadDiagram. The
					// definition's element comes before the fields, so its fixups were queued
					// earlier and run first.
					Defer(delegate {cf.TableViewField = def.TableViews[fe.GetAttribute("RefView")].Fields[fe.GetAttribute("RefField")];});
				}
			}
		}

		private void ReadRelation(XmlElement e, Schema schema)
		{
			// The tables, views and simple relation the relation names are all resolved in a
			// fixup. A composite relation may name a simple relation that appears later in the
			// file.
			Relation r = e.Name == "SimpleRelation" ? (Relation)new SimpleRelation(schema) : new CompositeRelation(schema);
			SetProperties(e, r);
			Defer(delegate
			{
				r.Parent = TableOf(schema, e, "ParentName");
				r.Child = TableOf(schema, e, "ChildName");
				CompositeRelation cr = r as CompositeRelation;
				if (cr != null)
				{
					cr.ParentTableView = ViewOf(cr.Parent, e.GetAttribute("ParentViewName"));
					cr.ChildTableView = ViewOf(cr.Child, e.GetAttribute("ChildViewName"));
					if (e.HasAttribute("SimpleRelationName"))
						cr.SimpleRelation = (SimpleRelation)schema.Relations[e.GetAttribute("SimpleRelationName")];
				}
			});
			foreach (XmlElement je in e.ChildNodes.Elements())
			{
				// Every child is read as a join condition, which requires r to be a
				// SimpleRelation. Its fields are looked up in a fixup queued after the relation's
				// own, so r.Parent and r.Child are already set when it runs.
				JoinCondition j = new JoinCondition(((SimpleRelation)r).Joins);
				Defer(delegate
				{
					j.ParentField = r.Parent.Fields[je.GetAttribute("ParentField")];
					j.ChildField = r.Child.Fields[je.GetAttribute("ChildField")];
				});
			}
		}

		private void ReadDiagram(XmlElement e, Diagram d)
		{
			Schema schema = d.Schema;
			SetProperties(e, d);
			foreach (XmlElement ve in e.ChildNodes.Elements())
			{
				if (ve.Name.EndsWith("Relation"))
				{
					ViewRelation r = d is CompositeTableDef ? new CompositeDefRelation((CompositeTableDef)d, null) : new ViewRelation(d, null);
					SetProperties(ve, r);
					Defer(delegate
					{
						r.Parent = ve.HasAttribute("ParentName") ? d.TableViews[ve.GetAttribute("ParentName")] : null;
						r.Child = ve.HasAttribute("ChildName") ? d.TableViews[ve.GetAttribute("ChildName")] : null;
						r.Relation = ve.HasAttribute("RelationName") ? schema.Relations[ve.GetAttribute("RelationName")] : null;
					});
					continue;
				}
				TableView v = d is CompositeTableDef ? new CompositeDefView((CompositeTableDef)d, null) : new TableView(d, null);
				SetProperties(ve, v);
				Defer(delegate {v.Table = TableOf(schema, ve, "TableName");});
				foreach (XmlElement fe in ve.ChildNodes.Elements())
				{
					// The field joins v.Fields at once, which keeps file order. Its properties are
					// set only after TableField is assigned, so each value read here is also
					// written through to the table field. The view's Table fixup was queued just
					// before this one, so v.Table is ready when it runs.
					TableViewField f = new TableViewField(v);
					Defer(delegate
					{
						if (fe.HasAttribute("TableFieldName") && v.Table != null)
							f.TableField = v.Table.Fields[fe.GetAttribute("TableFieldName")];
						SetProperties(fe, f);
					});
				}
			}
		}

		private static Table TableOf(Schema schema, XmlElement e, string attribute)
		{
			return e.HasAttribute(attribute) ? schema.Tables[e.GetAttribute(attribute)] : null;
		}

		private static TableView ViewOf(Table table, string name)
		{
			CompositeTable ct = table as CompositeTable;
			// A non-composite table or an empty view name gives null.
			return ct == null || name.Length == 0 ? null : ct.CompositeTableDef.TableViews[name];
		}

		private void Defer(Fixup fixup)
		{
			fixups.Add(fixup);
		}

		private static void SetProperties(XmlElement e, object o)
		{
			foreach (PropertyInfo p in Schema.SimpleProperties(o.GetType()))
			{
				if (!e.HasAttribute(p.Name))
					continue;
				string text = e.GetAttribute(p.Name);
				// Enums are parsed by member name, which is how Convert.ToString wrote them on
				// save. Other values go through Convert.ChangeType with the invariant culture, so
				// "True" becomes a bool and "50" an int. A property with no attribute keeps its
				// current value.
				object value = p.PropertyType.IsEnum ? Enum.Parse(p.PropertyType, text) : Convert.ChangeType(text, p.PropertyType, CultureInfo.InvariantCulture);
				p.SetValue(o, value, null);
			}
		}

		#endregion
	}

	internal static class XmlNodeListExtensions
	{
		/// <summary>
		/// The element nodes of the list.
		/// </summary>
		internal static IEnumerable Elements(this XmlNodeList nodes)
		{
			// Skips text, whitespace and comment nodes, so the readers above see only elements.
			foreach (XmlNode n in nodes)
				if (n is XmlElement)
					yield return n;
		}
	}
}
