using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using C1.Data.InternalImpl;
using C1.Data.SchemaObjects;

namespace C1.Data
{
	/// <summary>
	/// The data of a schema's data set definition: one table per table view, kept in a
	/// System.Data.DataSet, filled from the database and written back to it.
	/// </summary>
	public partial class C1DataSet : Component, ISupportInitialize, IListSource
	{
		private string componentKey;
		private IComponent owner;
		private C1SchemaDef schemaDef;
		private string dataSetDefName = "";
		private DataSet data = new DataSet("C1DataSet");
		private C1DataTableCollection tables = new C1DataTableCollection();
		private string structureKey;
		private BindingContext bindingContext;
		private bool fillOnRequest = true;
		private bool appInfoEnabled;
		private bool changeInProgress;
		private bool initializing;
		private bool busy;
		private Stack executionModes = new Stack();
		private ArrayList deferredActions = new ArrayList();
		private DiagramSession session;

		protected C1DataSet(string componentKey, IComponent owner)
		{
			this.componentKey = componentKey;
			this.owner = owner;
			data.CaseSensitive = true;
		}

		public event FillEventHandler BeforeFill;
		public event FillEventHandler AfterFill;
		public event DataSetEventHandler UpdateError;
		public event DataSetEventHandler Error;
		public event CurrentRowChangedEventHandler CurrentRowChanged;

		/// <summary>
		/// Raised after the tables were rebuilt from a changed schema.
		/// </summary>
		internal event EventHandler StructureChanged;

		#region Properties

		protected object Owner {get {return owner;}}

		/// <summary>
		/// The schema definition, once it holds a schema.
		/// </summary>
		protected C1SchemaDef SchemaDefComp
		{
			get {return schemaDef != null && schemaDef.Schema != null ? schemaDef : null;}
		}

		protected bool WAppInfoEnabled {get {return appInfoEnabled;} set {appInfoEnabled = value;}}

		public C1SchemaDef SchemaDef {get {return schemaDef;} set {schemaDef = value;}}

		/// <summary>
		/// The name of the data set definition; the first one is used when none matches.
		/// </summary>
		public string DataSetDef {get {return dataSetDefName;} set {dataSetDefName = value == null ? "" : value;}}

		public BindingContext BindingContext {get {return bindingContext;} set {bindingContext = value;}}

		public C1DataTableCollection Tables
		{
			get
			{
				EnsureStructure();
				return tables;
			}
		}

		public bool FillOnRequest {get {return fillOnRequest;} set {fillOnRequest = value;}}
		public bool CaseSensitive {get {return data.CaseSensitive;} set {data.CaseSensitive = value;}}
		public CultureInfo Locale {get {return data.Locale;} set {data.Locale = value;}}

		public ExecutionModeEnum ExecutionMode
		{
			get {return executionModes.Count == 0 ? ExecutionModeEnum.Immediate : (ExecutionModeEnum)executionModes.Peek();}
		}

		public bool ChangeInProgress {get {return changeInProgress;} set {changeInProgress = value;}}

		private Schema Schema {get {return schemaDef == null ? null : schemaDef.Schema;}}

		internal DataSetDef Def
		{
			get
			{
				Schema schema = Schema;
				if (schema == null || schema.DataSetDefs.Count == 0)
					return null;
				DataSetDef def = schema.DataSetDefs[dataSetDefName];
				return def != null ? def : schema.DataSetDefs[0];
			}
		}

		private string DefName {get {DataSetDef def = Def; return def == null ? dataSetDefName : def.Name;}}

		internal DiagramSession Session
		{
			get
			{
				if (session == null)
					RefreshDiagramSession();
				return session;
			}
		}

		#endregion

		#region Schema and structure

		protected void SetSchema(Schema schema)
		{
			if (schemaDef == null)
				schemaDef = new C1SchemaDef(componentKey, owner);
			schemaDef.SetSchema(schema);
		}

		/// <summary>
		/// Takes the diagram session from the schema definition's pool, or starts a new one.
		/// </summary>
		public void RefreshDiagramSession()
		{
			DiagramSessionPools pool = schemaDef == null ? null : schemaDef.ObjectPool;
			session = pool != null ? pool.GetSession(this, DefName) : new DiagramSession(this, DefName);
		}

		/// <summary>
		/// Rebuilds the tables when the schema has changed since they were built.
		/// </summary>
		internal void EnsureStructure()
		{
			if (SchemaDefComp == null || StructureKey() != structureKey)
				RefreshStructure();
		}

		/// <summary>
		/// Builds one table per table view and one relation per view relation. Tables that keep
		/// their columns keep their rows.
		/// </summary>
		protected virtual void RefreshStructure()
		{
			DataSetDef def = Def;
			Hashtable oldTables = new Hashtable();
			foreach (C1DataTable t in tables)
				oldTables[t.DataTable] = t;
			ArrayList list = new ArrayList();
			data.Relations.Clear();
			if (def != null)
			{
				foreach (TableView view in def.TableViews)
				{
					DataTable dt = data.Tables.Contains(view.Name) ? data.Tables[view.Name] : data.Tables.Add(view.Name);
					C1DataTable table = (C1DataTable)oldTables[dt];
					if (table == null)
						table = new C1DataTable(this, view, dt);
					table.SetTableView(view);
					if (SyncColumns(dt, view))
					{
						table.Filled = false;
						dt.Clear();
					}
					list.Add(table);
				}
			}
			for (int i = data.Tables.Count - 1; i >= 0; i--)
				if (def == null || def.TableViews[data.Tables[i].TableName] == null)
				{
					data.Tables[i].Constraints.Clear();
					data.Tables.RemoveAt(i);
				}
			if (def != null)
				foreach (ViewRelation vr in def.ViewRelations)
					AddRelation(vr);
			tables.Set(list);
			structureKey = StructureKey();
			if (StructureChanged != null)
				StructureChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Makes the table's columns those of the view's fields; true when any column changed.
		/// </summary>
		private static bool SyncColumns(DataTable dt, TableView view)
		{
			bool changed = false;
			for (int i = dt.Columns.Count - 1; i >= 0; i--)
			{
				TableViewField f = view.Fields[dt.Columns[i].ColumnName];
				if (f == null || f.ClrType != dt.Columns[i].DataType)
				{
					dt.Constraints.Clear();
					dt.Columns.RemoveAt(i);
					changed = true;
				}
			}
			for (int i = 0; i < view.Fields.Count; i++)
			{
				TableViewField f = view.Fields[i];
				DataColumn c = dt.Columns[f.Name];
				if (c == null)
				{
					c = dt.Columns.Add(f.Name, f.ClrType);
					changed = true;
				}
				c.SetOrdinal(i);
				c.ReadOnly = f.ReadOnly;
				c.MaxLength = c.DataType == typeof(string) && f.MaxLength > 0 ? f.MaxLength : -1;
				bool autoIncrement = f.AutoIncrement == AutoIncrementEnum.OnInsert && (c.DataType == typeof(int) || c.DataType == typeof(long) || c.DataType == typeof(short));
				if (autoIncrement != c.AutoIncrement)
				{
					c.AutoIncrement = autoIncrement;
					c.AutoIncrementSeed = -1;
					c.AutoIncrementStep = -1;
				}
			}
			return changed;
		}

		private void AddRelation(ViewRelation vr)
		{
			if (vr.Parent == null || vr.Child == null || vr.Name.Length == 0 || data.Relations.Contains(vr.Name))
				return;
			DataTable parent = data.Tables[vr.Parent.Name];
			DataTable child = data.Tables[vr.Child.Name];
			JoinConditionCollection joins = vr.Joins;
			if (parent == null || child == null || joins.Count == 0)
				return;
			DataColumn[] parentColumns = new DataColumn[joins.Count];
			DataColumn[] childColumns = new DataColumn[joins.Count];
			for (int i = 0; i < joins.Count; i++)
			{
				parentColumns[i] = ColumnOf(parent, vr.Parent, joins[i].ParentField);
				childColumns[i] = ColumnOf(child, vr.Child, joins[i].ChildField);
				if (parentColumns[i] == null || childColumns[i] == null || parentColumns[i].DataType != childColumns[i].DataType)
					return;
			}
			data.Relations.Add(new DataRelation(vr.Name, parentColumns, childColumns, false));
		}

		private static DataColumn ColumnOf(DataTable dt, TableView view, TableField field)
		{
			foreach (TableViewField f in view.Fields)
				if (f.TableField == field && field != null)
					return dt.Columns[f.Name];
			return null;
		}

		/// <summary>
		/// A text that changes whenever the schema changes what the tables look like.
		/// </summary>
		private string StructureKey()
		{
			DataSetDef def = Def;
			if (def == null)
				return "";
			StringBuilder sb = new StringBuilder(def.Name);
			foreach (TableView view in def.TableViews)
			{
				sb.Append('|').Append(view.Name).Append('=').Append(view.TableName);
				foreach (TableViewField f in view.Fields)
					sb.Append(',').Append(f.Name).Append(':').Append(f.DataType).Append(':').Append(f.TableField == null ? "" : f.TableField.Name)
						.Append(f.ReadOnly).Append(f.MaxLength).Append(f.AutoIncrement);
			}
			foreach (ViewRelation vr in def.ViewRelations)
			{
				sb.Append('|').Append(vr.Name).Append(vr.Parent == null ? "" : vr.Parent.Name).Append('>').Append(vr.Child == null ? "" : vr.Child.Name);
				foreach (JoinCondition j in vr.Joins)
					sb.Append(',').Append(j.ParentField == null ? "" : j.ParentField.Name).Append('=').Append(j.ChildField == null ? "" : j.ChildField.Name);
			}
			return sb.ToString();
		}

		#endregion

		#region Binding

		bool IListSource.ContainsListCollection {get {return true;}}

		/// <summary>
		/// The list of the data set's tables for binding, filled first when FillOnRequest is on;
		/// null while the data set is initializing.
		/// </summary>
		public IList GetList()
		{
			if (initializing)
				return null;
			EnsureStructure();
			if (FillOnRequest && !DesignMode)
				foreach (C1DataTable t in tables)
					if (!t.Filled)
					{
						Fill();
						break;
					}
			return ((IListSource)data).GetList();
		}

		/// <summary>
		/// The rows of a table view for binding, filled first when FillOnRequest is on; null when
		/// there is no such table view.
		/// </summary>
		internal DataView GetTableList(string tableViewName)
		{
			EnsureStructure();
			C1DataTable t = tables[tableViewName];
			if (t == null)
				return null;
			if (FillOnRequest && !t.Filled && !DesignMode)
				Fill();
			TableView view = t.TableView;
			DataView list = new DataView(t.DataTable);
			list.AllowNew = view.AllowAddNew && !view.ReadOnly;
			list.AllowDelete = view.AllowDelete && !view.ReadOnly;
			list.AllowEdit = !view.ReadOnly && !view.UserReadOnly;
			return list;
		}

		internal C1DataTable TableOf(DataTable dataTable)
		{
			foreach (C1DataTable t in tables)
				if (t.DataTable == dataTable)
					return t;
			return null;
		}

		internal void RaiseCurrentRowChanged(CurrentRowChangedEventArgs e)
		{
			if (CurrentRowChanged != null)
				CurrentRowChanged(this, e);
		}

		#endregion

		#region Changes, XML and export

		public void AcceptChanges()
		{
			data.AcceptChanges();
		}

		public void RejectChanges()
		{
			data.RejectChanges();
		}

		public bool HasChanges()
		{
			return data.HasChanges();
		}

		public bool HasChanges(DataRowStateEnum rowState)
		{
			return data.HasChanges((DataRowState)rowState);
		}

		public void WriteXml(string fileName)
		{
			EnsureStructure();
			data.WriteXml(fileName, XmlWriteMode.IgnoreSchema);
		}

		public void WriteXml(Stream stream)
		{
			EnsureStructure();
			data.WriteXml(stream, XmlWriteMode.IgnoreSchema);
		}

		public void WriteXml(XmlTextWriter writer)
		{
			EnsureStructure();
			data.WriteXml(writer, XmlWriteMode.IgnoreSchema);
		}

		public void ReadXml(string fileName)
		{
			using (XmlTextReader reader = new XmlTextReader(fileName))
				ReadXml(reader);
		}

		public void ReadXml(Stream stream)
		{
			ReadXml(new XmlTextReader(stream));
		}

		/// <summary>
		/// Reads rows written by WriteXml into the tables, which then count as filled.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			EnsureStructure();
			data.ReadXml(reader, XmlReadMode.IgnoreSchema);
			foreach (C1DataTable t in tables)
				t.Filled = true;
		}

		public DataSet GetExportDataSet()
		{
			return GetExportDataSet(false);
		}

		/// <summary>
		/// A copy of the tables and relations, with the rows (filled first when FillOnRequest is
		/// on) unless schemaOnly.
		/// </summary>
		public DataSet GetExportDataSet(bool schemaOnly)
		{
			if (schemaOnly)
			{
				EnsureStructure();
				return data.Clone();
			}
			GetList();
			return data.Copy();
		}

		#endregion

		#region Execution mode and initialization

		public void PushExecutionMode(ExecutionModeEnum mode)
		{
			executionModes.Push(mode);
		}

		public void PopExecutionMode()
		{
			executionModes.Pop();
		}

		/// <summary>
		/// Runs a fill or an update. One asked for while another runs (from an event handler)
		/// runs at once in Immediate mode, and after the running one in Deferred mode.
		/// </summary>
		private void Run(ThreadStart action)
		{
			if (busy)
			{
				if (ExecutionMode == ExecutionModeEnum.Deferred)
					deferredActions.Add(action);
				else
					action();
				return;
			}
			busy = true;
			try
			{
				action();
				while (deferredActions.Count > 0)
				{
					ThreadStart next = (ThreadStart)deferredActions[0];
					deferredActions.RemoveAt(0);
					next();
				}
			}
			finally
			{
				busy = false;
				deferredActions.Clear();
			}
		}

		public void BeginInit()
		{
			initializing = true;
		}

		public void EndInit()
		{
			initializing = false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				data.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Raises Error; false when nobody handles it.
		/// </summary>
		private bool RaiseError(DataSetEventHandler handler, Exception ex)
		{
			if (handler == null)
				return false;
			handler(this, new DataSetEventArgs(this, DataSetEventStatusEnum.NotImplemented, ex));
			return true;
		}

		#endregion
	}
}
