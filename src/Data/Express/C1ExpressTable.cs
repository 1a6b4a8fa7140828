/*
 * Binds one table view of a schema to the data set of a C1ExpressConnection, so data-bound
 * controls can fill, browse and update a single table. Each instance creates and owns a default
 * connection in Init; ConnectionComponent can move it to a shared connection by copying its schema
 * table and view into the target schema. The table's source comes from DbTableName (an imported
 * database table), SelectCommandText (an SQL table) or a composite table. Each of these paths
 * refreshes the table view, renames it through UpdateTableName, rebuilds Fields through
 * RefreshFields and then prunes unused schema elements. Property values such as the read-only
 * flags, sort and filter are cached here and only copied onto the table view in OnBeforeFill.
 * BeginInit and EndInit bracket designer loading: while `initialized` is false some checks and all
 * schema copying are skipped.
 */
using System;
using System.Data;
using System.Collections;
using System.Reflection;

using C1.Data.SchemaObjects;
using C1.Data.Express.InternalImpl;
using System.ComponentModel;
using System.ComponentModel.Design;

using System.Drawing.Design;
using System.Drawing;

using System.Windows.Forms;


using System.Runtime.CompilerServices;

namespace C1.Data.Express
{
	/// <summary>
	/// Implements C1ExpressTable version 2.0.
	/// </summary>
	[System.ComponentModel.Design.Serialization.DesignerSerializer("C1.Data.Design.SchemaDefCodeDomSerializer, C1.Data.Design", typeof(System.ComponentModel.Design.Serialization.CodeDomSerializer))]
	[System.Drawing.ToolboxBitmap(typeof(C1ExpressTable))]
	[Designer("C1.Data.Express.Designers.C1ExpressTableComponentDesigner, C1.Data.Design")]
	[LicenseProvider(typeof(C1.Win.ProviderInfo))]
	public class C1ExpressTable : BaseDataTableSource, ISupportInitialize, Design.IExpressTable, C1.Win.IAssemblyProvider, C1.Win.ITextProvider
	{
		/// <summary>
		/// Tables that have been given a FullComponentName; both the FullComponentName setter and
		/// Dispose change it while holding a lock on the type object.
		/// </summary>
		internal static ArrayList LiveTables;
		/// <summary>
		/// Returned by ITextProvider.GetText; only the design-time constructor sets it to something
		/// other than "none".
		/// </summary>
		private string LICENSEI = "none";

		/// <summary>
		/// Obtained from LicenseManager.Validate in both constructors and disposed in Dispose.
		/// </summary>
		private License License;
		
		/// <summary>
		/// The connection currently in use: the default connection or a shared one. The
		/// ConnectionComponent setter falls back to the default one when given null, so this is set
		/// from Init onwards.
		/// </summary>
		private C1ExpressConnection expressConnection;
		/// <summary>
		/// Created in Init and owned by this table. ConnectionString, ConnectionType and
		/// FillOnRequest only write through when expressConnection is this object, and
		/// SerializedSchemaXML always uses it.
		/// </summary>
		private C1ExpressConnection defaultExpressConnection;
		
		/// <summary>
		/// These settings are only stored here; OnBeforeFill copies them onto the table view, so a
		/// change takes effect at the next fill.
		/// </summary>
		private DataAccessModeEnum dataAccessMode = DataAccessModeEnum.StaticFill;
		private bool readOnly = false;
		private bool userReadOnly;
		private string componentName = "";

		/// <summary>
		/// Cleared and rebuilt by RefreshFields whenever the table source changes.
		/// </summary>
		private C1ExpressFieldCollection fields;
		/// <summary>
		/// Key into Schema.Tables for the table this component shows; empty means no table is
		/// chosen, and most lookups then yield null.
		/// </summary>
		private string lastSchemaTableName = "";
		/// <summary>
		/// Set once TableName is assigned a non-blank value; while it is true, UpdateTableName
		/// leaves the view name alone.
		/// </summary>
		private bool tableNameChanged = false;
		private CommandTypeEnum selectCommandType = CommandTypeEnum.Text;
		private bool allowAddNew = true;
		private bool allowDelete = true;
		private string fillFilter = "";
		private string fillSort = "";
		
		/// <summary>
		/// Optional adapter; RefreshFields updates its table mappings and RefreshTable keeps its
		/// SelectCommand in step with the SQL text.
		/// </summary>
		private IDbDataAdapter dbAdapter;

		/// <summary>
		/// Handed out by DummyImage for designer resource serialization.
		/// </summary>
		private Bitmap imgDummy = new Bitmap(1, 1);
		/// <summary>
		/// False between BeginInit and EndInit. While it is false, TableName skips its uniqueness
		/// check, DataAdapter skips its SQL-table check, and ConnectionComponent only swaps
		/// connections.
		/// </summary>
		private bool initialized = true;

		/// <summary>
		/// Field initializers run inside the constructor, so this records the assembly of the code
		/// that constructs the component; IAssemblyProvider.GetAssembly returns it.
		/// </summary>
		private Assembly asm = System.Reflection.Assembly.GetCallingAssembly();
		
		/// <summary>
		/// Creates a new instance of the C1ExpressTable component.
		/// </summary>
		public C1ExpressTable()
		{
			// LicenseManager.Validate throws a LicenseException when no valid license is granted,
			// so Init and its connection are never created for an unlicensed instance.
			License = LicenseManager.Validate(typeof(C1ExpressTable), this);
			Init(null);
		}

		/// <summary>
		/// The order matters. The connection must exist before the field collection and the schema
		/// can be reached through it. The table registers with the connection before taking its
		/// DataSet. Assigning ExpressDataSet subscribes to CurrentRowChanged. connectionString is
		/// null when the public constructor calls this.
		/// </summary>
		private void Init(string connectionString)
		{
			expressConnection      = new C1ExpressConnection(connectionString, this);
			this.defaultExpressConnection = this.expressConnection;
			
			fields                 = new C1ExpressFieldCollection(this);
			base.DiagramEntityName = ExpressMessages.ExpressTableName;

			this.expressConnection.AddTable(this);

			ExpressDataSet = expressConnection.DataSet;
			ExpressDataSet.RefreshDiagramSession();
		}

		/// <summary>
		/// Constructs a design time object.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		protected C1ExpressTable(string info)
		{
			// Kept for GetText and also passed to Init, where it becomes the initial connection
			// string of the default connection.
			LICENSEI = info;

			License = LicenseManager.Validate(typeof(C1ExpressTable), this);
			Init(info);
		}

		string C1.Win.ITextProvider.GetText()
		{
			return LICENSEI;
		}

		/// <summary>
		/// These explicit IExpressTable members forward to the internal connection string, the
		/// current connection type and SelectCommandType.
		/// </summary>
		string C1.Data.Design.IExpressTable.InternalConnectionString
		{
			get
			{
				return InternalConnectionString;
			}
		}

		SchemaObjects.ConnectionTypeEnum C1.Data.Design.IExpressTable.ConnectionType
		{
			get
			{
				return ConnectionType;
			}
		}

		CommandTypeEnum C1.Data.Design.IExpressTable.CommandType
		{
			get
			{
				return SelectCommandType;
			}
		}
	    
		/// <summary>
		/// Displays the About box.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void ShowAboutBox()
		{
			Win.ProviderInfo.ShowAboutBox(this);
		}

		/// <summary>
		/// Releases the resources used by the control.
		/// </summary>
		/// <param name="disposing">If true, releases managed resources.</param>
		protected override void Dispose(bool disposing)
		{
			// Managed cleanup happens only when disposing is true; base.Dispose runs in both
			// cases.
			if (disposing)
			{
				// Takes the same type-object lock as the FullComponentName setter, so removal from
				// LiveTables cannot interleave with registration.
				lock (typeof (C1ExpressTable))
				{
					if (LiveTables != null && LiveTables.Contains(this))
						LiveTables.Remove(this);

					// At design time, any design view still pointing at this table is detached
					// with SetTable(null).
					if (DesignMode && C1ExpressView.DesignViews != null)
						foreach (C1ExpressView expressView in C1ExpressView.DesignViews)
							if (expressView.ExpressTable == this)
								expressView.SetTable(null);
				}

				// The table always disposes its own default connection, even when it is currently
				// attached to a shared ConnectionComponent, which it does not dispose but leaves,
				// with the shared data set's events.
				expressConnection.RemoveTable(this);
				// Assigning null unsubscribes OnCurrentRowChangedInternal from the old data set
				// before it is released.
				ExpressDataSet = null;
				defaultExpressConnection.Dispose();

				// The license is released at most once, because the field is cleared right
				// afterwards.
				if (License != null)
					License.Dispose();
				License = null;
			}

			base.Dispose(disposing);
		}


		/// <summary>
		/// Refreshes the connection's data set first, so the renaming and the field rebuild that
		/// follow see the current schema before the base class refreshes.
		/// </summary>
		protected override void RefreshStructure()
		{
			if (expressConnection != null)
				expressConnection.RefreshDataSet();

			UpdateTableName();
			RefreshFields();
			
			base.RefreshStructure();
		}

		/// <summary>
		/// Relations are handled by the connection, so child-row and parent-row lookups go through
		/// it; they return nothing when no connection is set.
		/// </summary>
		protected override void OnGetChildRows(C1DataRow row, ref ArrayList list, string relationName)
		{
			if (expressConnection != null)
				expressConnection.RaiseGetChildRows(row, ref list, relationName);
		}

		protected override C1DataRow OnGetParentRow(C1DataRow row, string relationName)
		{
			if (expressConnection != null)
				return expressConnection.GetParentRow(row, relationName);
			else
				return null;
		}
        
		/// <summary>
		/// Fills the navigation and source names from the current table view; both stay empty when
		/// no view resolves under DiagramEntityName.
		/// </summary>
		protected override CurrentRowChangedEventArgs GetCurrentRowChangedEventArgs(bool forPosChanged, 
			System.ComponentModel.ListChangedType changeType, int changeRowNo, string dataMember)
		{
			string sourceName = "";
			string navTableName = "";

			TableView tableView = TableView;
			if (tableView != null)
			{
				navTableName = tableView.Name;
				sourceName = tableView.TableName;
			}
			return GetCurrentRowChangedEventArgs(forPosChanged, changeType, 
				changeRowNo, CurrencyManager, sourceName, navTableName, dataMember);
		}
		Assembly C1.Win.IAssemblyProvider.GetAssembly()
		{
			return asm;
		}

		#region Design-time Fill
		/// <summary>
		/// Returns the contents of stream that contains schema definitions.
		/// </summary>
		/// <param name="resources">ResourceManager that will be used to load schema resources.</param>
		/// <param name="schemaDefName">Resource identifier.</param>
		/// <param name="container">Container for this instance of SchemaDef component.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public virtual string GetSchemaFromResources(System.Resources.ResourceManager resources, 
			string schemaDefName, object container)
		{
			// The resource key is the schema definition name plus ".SerializedSchemaXML"; for
			// "table1" it reads "table1.SerializedSchemaXML". A missing key gives null.
			return (string)resources.GetObject(schemaDefName + ".SerializedSchemaXML");
		}

		/// <summary>
		/// Begins the init.
		/// </summary>
		public void BeginInit()
		{
			// Only the table's own connection is put into init mode; a shared connection is left
			// to manage its own initialization.
			InitBegin();

			initialized = false;

			if (expressConnection == defaultExpressConnection)
				expressConnection.BeginInit();
		}

	    /// <summary>
		/// Completes the init.
		/// </summary>
		public void EndInit()
		{
            // The connection finishes initializing before the base InitEnd, so the schema is
            // complete when the base class needs it.
            if (expressConnection == defaultExpressConnection)
				expressConnection.EndInit();

			InitEnd();

			// Relations are loaded once the number of tables attached to the connection equals the
			// number of table views in the first data set definition. With three views, the third
			// table to finish EndInit triggers this, and RelationsLoaded stops later calls from
			// repeating it.
			if (expressConnection.ExpressTablesArray.Count == Schema.DataSetDefs[0].TableViews.Count &&
				!expressConnection.RelationsLoaded) 
				expressConnection.LoadRelations();

			initialized = true;
		}

		/// <summary>
		/// Points the table view at the composite table, records its name, re-derives the view name
		/// and fields from it, then drops schema elements no longer used.
		/// </summary>
		internal void RefreshCompositeTable(CompositeTable table)
		{
			C1ExpressServices.RefreshTableView(this, table);

			if (TableView.Table != table)
				TableView.Table = table;

		    // Must be set before UpdateTableName and RefreshFields, since both look up the schema
		    // table by this name.
		    lastSchemaTableName = table.Name;

			UpdateTableName();
			RefreshFields();
			
			C1ExpressServices.RemoveUnusedSchemaElements(ExpressConnection);
		}

		internal void SetDiagramEntityName(string name)
		{
			base.DiagramEntityName = name;
		}


		/// <summary>
		/// Always empties Fields first. If the recorded schema table no longer exists, the view's
		/// fields are cleared as well and Fields stays empty. Otherwise one C1ExpressField is
		/// created and bound for each field of the refreshed view.
		/// </summary>
		internal void RefreshFields()
		{
			Fields.Clear();
			SchemaObjects.Table table = Schema.Tables[lastSchemaTableName];
			TableView tableView = TableView;
			if (table == null)
			{
				if (tableView != null)
					tableView.Fields.Clear();
				return;
			}

			C1ExpressServices.RefreshTableView(this, null);
			
			for (int i = 0; i < tableView.Fields.Count; i++)
			{
				C1ExpressField newField = new C1ExpressField(this);
				newField.BindViewField(tableView.Fields[i]);
			}

			// The adapter's table mappings follow the DbTable at all times, but the adapter is
			// attached to the table only outside design mode.
			if (this.dbAdapter != null)
			{
				DbTable dbTable = table as DbTable; 
				if (dbTable != null)
				{
					Design.DesignTimeHelper.UpdateAdapterTableMappings(this.dbAdapter, dbTable);
					if (!base.DesignMode)
						dbTable.DataAdapter = this.dbAdapter;
				}
			}
		}

		/// <summary>
		/// Does nothing once the user has named the table. Otherwise it suggests "SqlTable",
		/// "CompositeTable" or an identifier built from DbTableName. It makes the suggestion unique
		/// among the diagram's table views and writes it to both the view and DiagramEntityName.
		/// </summary>
		internal void UpdateTableName()
		{
			if (tableNameChanged)
				return;

			string suggestedName = "";
			if (IsSqlTable)
				suggestedName = "SqlTable";
			else if (IsCompositeTable)
				suggestedName = "CompositeTable";
			else
			{
				suggestedName = IdentifierHelper.ToIdentifier(DbTableName);
			}

			TableView tableView = TableView;
			if (tableView != null)
			{
                suggestedName = Schema.GetUniqueName(tableView.Diagram.TableViews,
					suggestedName + "_", suggestedName, tableView);
				
				tableView.Name = suggestedName;
				base.DiagramEntityName = suggestedName;
			}
		}


		/// <summary>
		/// Called when SelectCommandText or SelectCommandType changes. It rebuilds the SQL table
		/// with the new text and re-points the view at it. Empty text skips field retrieval. At
		/// design time with a connection string, the user is asked whether to fetch fields, and a
		/// failure only shows a warning. At design time without a connection string, nothing is
		/// fetched. At run time, fields are always fetched and errors propagate.
		/// </summary>
		private void RefreshTable(string sqlString)
		{
			DbTable sqlTable = C1ExpressServices.RefreshSqlTable(this, sqlString, false);

			sqlTable.SelectCommandText = sqlString;
			C1ExpressServices.RefreshTableView(this, sqlTable);
			
			if (sqlString.Length != 0)
			{
				if (HasConnectionString && DesignMode)
				{
					DialogResult result = MessageBox.Show(ExpressMessages.RetrieveFieldsConfirmMessage, 
						ExpressMessages.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question);

					if (result == DialogResult.Yes)
					{
						try
						{
							C1ExpressServices.RefreshSqlTable(this, null, true);
							C1ExpressServices.RetrieveFields(this);
						}
						catch 
						{
							MessageBox.Show(ExpressMessages.RetrieveFieldsFailedMessage, 
								ExpressMessages.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
						}
					}
				}
				else if (!DesignMode)
				{
					C1ExpressServices.RefreshSqlTable(this, null, true);
					C1ExpressServices.RetrieveFields(this);
				}
			}

			// Naming, field rebuild and pruning run in every case, even when field retrieval was
			// skipped or failed.
			UpdateTableName();
			RefreshFields();

			C1ExpressServices.RemoveUnusedSchemaElements(expressConnection);

			// Keeps an attached adapter's select command in step with the table, so the adapter
			// and the schema run the same query.
			if (this.dbAdapter != null && this.dbAdapter.SelectCommand != null)
			{
				this.dbAdapter.SelectCommand.CommandText = sqlString;
				// Only StoredProcedure maps to CommandType.StoredProcedure; every other value
				// becomes CommandType.Text.
				this.dbAdapter.SelectCommand.CommandType = 
					selectCommandType == CommandTypeEnum.StoredProcedure ? CommandType.StoredProcedure : CommandType.Text;
			}
		}
		#endregion


		#region Events & methods
		#region Events

		/// <summary>
		/// Backing delegates for the events below; their add and remove accessors are Synchronized,
		/// which locks on this instance for each change.
		/// </summary>
		private FillEventHandler onBeforeFill;
		private FillEventHandler onAfterFill;
		private ExpressGenerateSqlEventHandler onBeforeGenerateSqlText;
		private ExpressGenerateSqlEventHandler onAfterGenerateSqlText;
		private RowUpdateEventHandler onBeforeUpdateRow;
		private RowUpdateEventHandler onAfterUpdateRow;

		/// <summary>
		/// Fired before the table is filled with data.
		/// </summary>
		[C1.Util.Localization.C1Description("C1ExpressTable.BeforeFill", 
			"Fired before the table is filled with data.")]
		[C1.Util.Localization.C1Category("Fill")]
		public event FillEventHandler BeforeFill
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				onBeforeFill += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				onBeforeFill -= value;
			}
		}

		/// <summary>
		/// Fired after the table has been filled with data.
		/// </summary>
		[C1.Util.Localization.C1Description("C1ExpressTable.AfterFill", 
			 "Fired after the table has been filled with data.")]
		[C1.Util.Localization.C1Category("Fill")]
		public event FillEventHandler AfterFill
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				onAfterFill += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				onAfterFill -= value;
			}
		}
		
		/// <summary>
		/// Fired when errors occur in an attempt to update the database
		/// when the end user leaves a modifies row.
		/// </summary>
		[C1.Util.Localization.C1Category("ErrorHandling")]
		[C1.Util.Localization.C1Description("C1ExpressTable.UpdateError", 
			"Fired when errors occur in an attempt to update the database when the end user leaves a modifies row.")]
		public event ErrorEventHandler UpdateError
		{
			// Handlers are stored in the base class's field, and HandleUpdateError raises them
			// through OnUpdateError; these accessors take no lock.
			add
			{
                base.UpdateErrorEventField += value;
            }
			remove
			{
				base.UpdateErrorEventField -= value;
            }
		}

		/// <summary>
		/// Fired before generating the SQL SELECT statement for fetching
		/// table data from the database.
		/// </summary>
		[C1.Util.Localization.C1Category("Fill")]
		[C1.Util.Localization.C1Description("C1ExpressTable.BeforeGenerateSql",
			 "Fired before generating the SQL SELECT statement for fetching table data from the database.")]
		public event ExpressGenerateSqlEventHandler BeforeGenerateSql
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				onBeforeGenerateSqlText += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				onBeforeGenerateSqlText -= value;
			}
		}

		/// <summary>
		/// Fired after generating the SQL SELECT statement for fetching table data
		/// from the database.
		/// </summary>
		[C1.Util.Localization.C1Category("Fill")]
		[C1.Util.Localization.C1Description("C1ExpressTable.AfterGenerateSql",
			"Fired after generating the SQL SELECT statement for fetching table data from the database.")]
		public event ExpressGenerateSqlEventHandler AfterGenerateSql
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				onAfterGenerateSqlText += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				onAfterGenerateSqlText -= value;
			}
		}

		/// <summary>
		/// Fired before modifications made to a row are commited to the database.
		/// </summary>
		[C1.Util.Localization.C1Category("Update")]
		[C1.Util.Localization.C1Description("C1ExpressTable.BeforeUpdateRow", 
			"Fired before modifications made to a row are commited to the database.")]
		public event RowUpdateEventHandler BeforeUpdateRow
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				onBeforeUpdateRow += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				onBeforeUpdateRow -= value;
			}
		}

		/// <summary>
		/// Fired after modifications made to a row are commited to the database.
		/// </summary>
		[C1.Util.Localization.C1Category("Update")]
		[C1.Util.Localization.C1Description("C1ExpressTable.AfterUpdateRow", 
			"Fired after modifications made to a row are commited to the database.")]
		public event RowUpdateEventHandler AfterUpdateRow
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				onAfterUpdateRow += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				onAfterUpdateRow -= value;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Copies the cached settings onto the table view and appends the fill filter to e.Filter.
		/// A BeforeFill handler may change FillFilter or FillSort. After the handler runs, the
		/// condition added earlier is removed by its index and the current filter is added again.
		/// For example, "A" added at index 2 is removed, then "B" is appended if the handler set
		/// FillFilter to "B".
		/// </summary>
		protected internal virtual void OnBeforeFill(FillEventArgs e)
		{
			TableView tableView = TableView;
			int addedConditionIndex = -1;
			if (tableView != null)
			{
				tableView.DataAccessMode = dataAccessMode;
				tableView.ReadOnly = readOnly;
				tableView.UserReadOnly = userReadOnly;
                				
				// The underlying table's ReadOnly flag is set only for SQL-statement tables; for
				// other tables only the view flag changes.
				if (tableView.Table != null && IsSqlTable)
					tableView.Table.ReadOnly = readOnly;
				
				tableView.AllowAddNew = allowAddNew;
				tableView.AllowDelete = allowDelete;

				tableView.FillSort = this.fillSort;

				// add filter property if it is filled
				addedConditionIndex = AddFillFilter(e.Filter);
			}

			if (onBeforeFill != null)
			{
				onBeforeFill(this, e);
				if (addedConditionIndex != -1)
					e.Filter.RemoveAt(addedConditionIndex);

				// user has possibly changed fillFilter value in the BeforeFill handler
				// add filter property if it is filled
				addedConditionIndex = AddFillFilter(e.Filter);
				if (tableView != null)
					tableView.FillSort = this.fillSort;
			}
		}
		
		/// <summary>
		/// Returns -1 when FillFilter is empty, or when e.Filter already holds a condition for this
		/// view with exactly the same text. Otherwise it appends a condition and returns its index,
		/// which equals the old count: with two conditions present, the new one is at 2.
		/// </summary>
		private int AddFillFilter(FilterConditions filterConditions)
		{
			if (this.fillFilter.Length == 0)
				return -1;

			TableView tableView = TableView;
			int addedItemIndex = -1;
			bool hasFilter = false;
			foreach (FilterCondition condition in filterConditions)
				if (condition.TableView == tableView &&
					condition.ConditionText == this.fillFilter)
				{
					hasFilter = true;
					break;
				}

			if (!hasFilter)
			{
				addedItemIndex = filterConditions.Count;
				filterConditions.Add(new FilterCondition(tableView, this.fillFilter));
			}

			return addedItemIndex;
		}
		
		/// <summary>
		/// These raise helpers are called from outside this class and do nothing when no handler is
		/// attached.
		/// </summary>
		internal void RaiseAfterFill(FillEventArgs e)
		{
			if (onAfterFill != null)
				onAfterFill(this, e);
		}

		/// <summary>
		/// Returns whatever the base class's OnUpdateError decides for the exception.
		/// </summary>
		internal bool HandleUpdateError(Exception ex)
		{
			return OnUpdateError(ex);
		}

		internal void RaiseBeforeGenerateSql(ExpressGenerateSqlEventArgs e)
		{
			if (onBeforeGenerateSqlText != null)
				onBeforeGenerateSqlText(this, e);
		}

		internal void RaiseAfterGenerateSql(ExpressGenerateSqlEventArgs e)
		{
			if (onAfterGenerateSqlText != null)
				onAfterGenerateSqlText(this, e);
		}

		internal void RaiseBeforeUpdateRow(RowUpdateEventArgs e)
		{
			if (onBeforeUpdateRow != null)
				onBeforeUpdateRow(this, e);
		}

		internal void RaiseAfterUpdateRow(RowUpdateEventArgs e)
		{
			if (onAfterUpdateRow != null)
				onAfterUpdateRow(this, e);
		}

		private void OnCurrentRowChangedInternal(object sender, CurrentRowChangedEventArgs e)
		{
			// The data set raises row changes for all its tables; only those whose table view name
			// matches this one, ignoring case, are forwarded.
			if (string.Compare(e.TableViewName, TableViewName, true) == 0)
				OnCurrentRowChanged(e);
		}

		#endregion
		#endregion

		#region Public properties

		#region 2.00

		/// <summary>
		/// Gets the C1ExpressionConnection component for this table.
		/// </summary>
		[C1.Util.Localization.C1Category("Data")]
		[C1.Util.Localization.C1Description("C1ExpressTable.ExpressConnection", 
			 "Gets the C1ExpressionConnection component for this table.")]
		[Browsable(false)]
		public C1ExpressConnection ExpressConnection
		{
			// Never null once constructed; unlike ConnectionComponent, it also returns the default
			// connection.
			get
			{
				return expressConnection;
			}
		}

		internal C1ExpressConnection OwnConnection
		{
			get
			{
				return defaultExpressConnection;
			}
		}

		/// <summary>
		/// Gets or sets the C1ExpressionConnection component this table is attached to.
		/// </summary>
		[C1.Util.Localization.C1Category("Data")]
		[C1.Util.Localization.C1Description("C1ExpressTable.ConnectionComponent",
			"Gets or sets the C1ExpressionConnection component this table is attached to.")]
		public C1ExpressConnection ConnectionComponent
		{
			// Returns null while the table uses its own connection, so only a shared connection is
			// visible here.
			get
			{
				if (expressConnection != defaultExpressConnection)
					return expressConnection;

				return null;
			}
			// Does nothing if the value is already in use; null means return to the default
			// connection with ADO. When initialized, it rebuilds the current schema table in the
			// target schema. A DbTable is re-imported by name from the shared connection, except
			// for SQL tables or a null target, which are copied. For a composite table, every
			// member view is re-imported first, and if any one fails, nothing is carried over. The
			// result goes into a temporary TableView before the connections are swapped.
			set
			{
				if (expressConnection == value)
					return;

				Table oldSchemaTable = Schema.Tables[lastSchemaTableName];
				C1ExpressConnection oldConnection = expressConnection;

				SchemaObjects.Schema targetSchema = 
					value == null ? defaultExpressConnection.Schema : value.Schema;

				SchemaObjects.ConnectionTypeEnum connType = value == null ? 
					SchemaObjects.ConnectionTypeEnum.ADO : value.ConnectionType;
				
				bool newSchemaObjectFetched = false; 
				TableView newView = null;
				Table newSchemaTable = null;

				if (initialized)
				{
					Design.SchemaImporter importer = new Design.SchemaImporter(targetSchema, connType);

					ArrayList tableNamesArray = new ArrayList();
					if (oldSchemaTable is DbTable)
					{
						if (value != null && !IsSqlTable)
						{
							tableNamesArray.Add(((DbTable)oldSchemaTable).Name);
							importer.Open(value.ConnectionString, false, tableNamesArray);

							newSchemaTable = C1ExpressServices
								.RefreshSimpleTable(targetSchema, importer, lastSchemaTableName);
						}
						else
							newSchemaTable = C1ExpressServices
								.CopyTable(oldSchemaTable, targetSchema);

						newSchemaObjectFetched = newSchemaTable != null;
					}
					else if (oldSchemaTable is CompositeTable)
					{
						CompositeTable oldCompositeTable = (CompositeTable)oldSchemaTable;
						newSchemaObjectFetched = true;

						if (value != null)
						{
							for (int i = 0; i < oldCompositeTable.CompositeTableDef.TableViews.Count; i++)
								tableNamesArray.Add(oldCompositeTable.CompositeTableDef.TableViews[i].Name);

							importer.Open(value.ConnectionString, false, tableNamesArray);
							
							SchemaObjects.Table importedTable;
							for (int i = 0; i < oldCompositeTable.CompositeTableDef.TableViews.Count; i++)
							{
								importedTable = null;

								string tableName = oldCompositeTable.CompositeTableDef.TableViews[i].Name;

								importedTable = C1ExpressServices
									.RefreshSimpleTable(targetSchema, importer, tableName);

								if (importedTable == null)
								{
									newSchemaObjectFetched = false;
									break;
								}
							}

							if (newSchemaObjectFetched)
								newSchemaTable = C1ExpressServices
									.CopyTable(oldSchemaTable, targetSchema);
						}
						else
							newSchemaTable = C1ExpressServices
								.CopyTable(oldSchemaTable, targetSchema);
					}

					if (newSchemaObjectFetched)
					{
						newView = new TableView(targetSchema.DataSetDefs[0], null);

						C1ExpressServices
							.CopyTableView(this.TableView, newView, newSchemaTable);
					}
				}
				
				// The table leaves the old connection before joining the new one, and the data set
				// is rebound afterwards; this resubscribes the row-change handler.
				if (expressConnection != null)
					expressConnection.RemoveTable(this);
				
				this.expressConnection = value;
				if (this.expressConnection == null)
					this.expressConnection = this.defaultExpressConnection;

				if (expressConnection != null)
					expressConnection.AddTable(this);
				
				ExpressDataSet = expressConnection.DataSet;
				
				// After the swap, TableView and Schema resolve through the new connection. The
				// temporary view's contents are copied into the current view, the temporary view
				// is removed, and the fields are rebuilt from the new table.
				if (newSchemaObjectFetched)
				{
					TableView curTableView = TableView;
					if (oldSchemaTable is DbTable)
						C1ExpressServices
							.CopyTableView(newView, curTableView);
					else
					{
						C1ExpressServices
							.CopyTableView(newView, curTableView);
						RefreshCompositeTable((CompositeTable)newSchemaTable);
					}

					int delViewIndex = targetSchema.DataSetDefs[0].TableViews.IndexOf(newView);
					if (delViewIndex > -1)
						newView.Diagram.TableViews.RemoveAt(delViewIndex);

					if (newSchemaTable != null)
						lastSchemaTableName = newSchemaTable.Name;

					RefreshFields();
				}
				else if (initialized) 
				{
					TableView.Fields.Clear();
					Fields.Clear();

					lastSchemaTableName = "";
				}

				// Removes from the old connection's schema the elements this table no longer uses.
				if (initialized)
					C1ExpressServices
						.RemoveUnusedSchemaElements(oldConnection);
			}
		}

		/// <summary>
		/// Gets or sets the name of the table as it appears to data bound controls.
		/// </summary>
		[C1.Util.Localization.C1Category("Data")]
		[C1.Util.Localization.C1Description("C1ExpressTable.TableName", 
			 "Gets or sets the name of the table as it appears to data bound controls.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string TableName
		{
			// The view name is returned only when a database table is chosen or the user has set a
			// name. At run time, an SQL or composite table without a user-set name gives "",
			// because DbTableName is empty then.
			get
			{
				if (DbTableName.Length != 0 || tableNameChanged)
					return base.DiagramEntityName;
                return "";
			}
			set
			{
				// The uniqueness check throws only when initialized, so designer loading can
				// assign names. A blank name at design time with a table chosen resets to the
				// automatic name; any other blank name throws.
				string uniqueName = Schema.GetUniqueName(Schema.DataSetDefs[0].TableViews, 
					value + "_", value, TableView);

				if (uniqueName != value && initialized)
					throw new Exception(ExpressMessages.TableNameNotUniqueMessage);

				if (value.Trim().Length == 0)
				{
					if (this.DesignMode && DbTableName.Length != 0)
					{
						tableNameChanged = false;
						UpdateTableName();
					}
					else
						throw new Exception(ExpressMessages.EmptyTableNameMessage);
				}
				else
				{
					TableView.Name = value;
					base.DiagramEntityName = value;
					tableNameChanged = true;
				}
			}
		}

		/// <summary>
		/// Gets the full component view name, used internally for identification.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public string FullComponentName
		{
			// At run time, or when not sited, this returns the stored name. At design time, it
			// prefixes the site name with the site name of the first Form in the designer
			// container: "Form1" and "table1" give "Form1.table1". Without a Form, it returns the
			// site name alone.
			get 
			{ 
				if (!DesignMode || Site == null)
					return componentName;

				string parentName = "";
				IDesignerHost host = Site.GetService(typeof(IDesignerHost)) as IDesignerHost;
				if (host != null)
				{
					IContainer container = host.Container;
					if (container != null)
						for (int i = 0; i < container.Components.Count; i++)
						{
							IComponent comp = container.Components[i];
							if (comp is Form && comp.Site != null)
							{
								parentName = comp.Site.Name;
								break;
							}
						}
				}
				string name = Site.Name;
				if (parentName.Length != 0)
					name = parentName + "." + name;

				return name;
			}
			// Stores the name and adds the table to LiveTables once, creating the list on first
			// use.
			set 
			{ 
				componentName = value;
				lock (typeof(C1ExpressTable))
				{
					if (LiveTables == null)
						LiveTables = new ArrayList();
					if (!LiveTables.Contains(this))
						LiveTables.Add(this);
				}
			}
		}

		/// <summary>
		/// Gets or sets a DataAccessModeEnum value specifying static (everything fetch into memory) or virtual 
		/// (fetch by segments, for a large data set) mode of operation.
		/// </summary>
		[C1.Util.Localization.C1Category("Data")]
		[DefaultValue(DataAccessModeEnum.StaticFill)]
		[C1.Util.Localization.C1Description("C1ExpressTable.DataAccessMode", 
			 "Gets or sets a DataAccessModeEnum value specifying static (everything fetch into memory) or virtual (fetch by segments, for a large data set) mode of operation.")]
		public DataAccessModeEnum DataAccessMode
		{
			get
			{
				return dataAccessMode;
			}
			set
			{
				dataAccessMode = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether changes to the rows of this table are allowed.
		/// </summary>
		[C1.Util.Localization.C1Category("Data")]
		[DefaultValue(false)]
		[C1.Util.Localization.C1Description("C1ExpressTable.ReadOnly", 
			 "Gets or sets a value indicating whether changes to the rows of this table are allowed.")]
		public bool ReadOnly
		{
			get
			{
				return readOnly;
			}
			// Besides the view flag, OnBeforeFill also applies this to the underlying table for
			// SQL-statement tables.
			set
			{
				readOnly = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether changes to the rows of this table using bound controls are allowed.
		/// </summary>
		[C1.Util.Localization.C1Category("Data")]
		[DefaultValue(false)]
		[C1.Util.Localization.C1Description("C1ExpressTable.UserReadOnly", 
			 "Gets or sets a value indicating whether changes to the rows of this table using bound controls are allowed.")]
		public bool UserReadOnly
		{
			get
			{
				return userReadOnly;
			}
			set
			{
				userReadOnly = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether adding new rows to this table is allowed.
		/// </summary>
		[C1.Util.Localization.C1Category("Data")]
		[DefaultValue(true)]
		[C1.Util.Localization.C1Description("C1ExpressTable.AllowAddNew", 
			 "Gets or sets a value indicating whether adding new rows to this table is allowed.")]
		public bool AllowAddNew
		{
			get
			{
				return allowAddNew;
			}
			set
			{
				allowAddNew = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether deleting rows from this table is allowed.
		/// </summary>
		[C1.Util.Localization.C1Category("Data")]
		[DefaultValue(true)]
		[C1.Util.Localization.C1Description("C1ExpressTable.AllowDelete", 
			 "Gets or sets a value indicating whether deleting rows from this table is allowed.")]
		public bool AllowDelete
		{
			get
			{
				return allowDelete;
			}
			set
			{
				allowDelete = value;
			}
		}

		/// <summary>
		/// Gets or sets the filter criteria for filling the table with data.
		/// </summary>
		[C1.Util.Localization.C1Category("Fill")]
		[DefaultValue("")]
		[C1.Util.Localization.C1Description("C1ExpressTable.FillFilter", 
			 "Gets or sets the filter criteria for filling the table with data.")]
		public string FillFilter
		{
			get
			{
				return fillFilter;
			}
			// Added as an extra filter condition for this view at each fill, unless e.Filter
			// already holds the same text for it.
			set
			{
				fillFilter = value;
			}
		}

		/// <summary>
		/// Gets or sets the sort field or fields, and sort order for filling the table with data.
		/// </summary>
		[C1.Util.Localization.C1Category("Fill")]
		[DefaultValue("")]
		[C1.Util.Localization.C1Description("C1ExpressTable.FillSort", 
			 "Gets or sets the sort field or fields, and sort order for filling the table with data.")]
		public string FillSort
		{
			get
			{
				return fillSort;
			}
			// Copied to the view's FillSort before the BeforeFill handlers run, and again after
			// them.
			set
			{
				fillSort = value;
			}
		}


		/// <summary>
		/// Gets or sets the name of the table.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public string SchemaTableName
		{
			get
			{
				return lastSchemaTableName;
			}
			// Sets the lookup key directly, without refreshing the view, the fields or the name.
			set
			{
				lastSchemaTableName = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the database table.
		/// </summary>
		[C1.Util.Localization.C1Category("Data")]
		[C1.Util.Localization.C1Description("C1ExpressTable.DbTableName", 
			 "Gets or sets the name of the database table.")]
		[Editor("C1.Data.Express.Designers.C1ExpressTableTableNameEditor, C1.Data.Design", typeof(UITypeEditor))]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string DbTableName
		{
			// For SQL and composite tables, this gives a display label at design time and "" at
			// run time. Otherwise it gives the name of the recorded schema table, or "" when none
			// exists.
			get
			{
				if (IsSqlTable)
				{
					if (this.DesignMode)
						return ExpressMessages.NoneLabel;
					return "";
				}
				else if (IsCompositeTable)
				{
					if (this.DesignMode)
						return ExpressMessages.CompositeTableLabel;
					return "";
				}

				Table schemaTable = Schema.Tables[lastSchemaTableName];
				if (schemaTable == null)
					return "";

				return schemaTable.Name;
			}
			// The composite label chosen in the designer and an unchanged name are ignored.
			// Otherwise the named table is imported through the current connection string. If it
			// is not found, the partly imported elements are pruned and an exception is thrown,
			// leaving the previous table in place. Field retrieval then follows RefreshTable's
			// design-time and run-time rules, but here errors are not caught.
			set
			{
				if (this.DesignMode && value == ExpressMessages.CompositeTableLabel)
					return;

				if (value == DbTableName)
					return;

				Design.SchemaImporter importer = 
					new Design.SchemaImporter(Schema, ConnectionType);

				ArrayList tableNames = new ArrayList();
				tableNames.Add(value);

				importer.Open(InternalConnectionString, false, tableNames);

				DbTable refreshedDbTable = 
					C1ExpressServices.RefreshSimpleTable(Schema, importer, value);

				if (refreshedDbTable == null)
				{
					C1ExpressServices
						.RemoveUnusedSchemaElements(expressConnection);

					throw new Exception(ExpressMessages.InvalidDatabaseTableNameMessage);
				}

				lastSchemaTableName = refreshedDbTable.Name;
				C1ExpressServices
					.RefreshTableView(this, refreshedDbTable);

				if (HasConnectionString && DesignMode)
				{
					DialogResult result = MessageBox.Show(ExpressMessages.RetrieveFieldsConfirmMessage, 
						ExpressMessages.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question);

					if (result == DialogResult.Yes)
					{
						C1ExpressServices.RetrieveFields(this);
					}
				}
				else if (!DesignMode)
				{
					C1ExpressServices.RetrieveFields(this);
				}

				UpdateTableName();
				RefreshFields();

				C1ExpressServices
					.RemoveUnusedSchemaElements(expressConnection);

			}
		}

		/// <summary>
		/// Gets or sets the name of the TableView.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public string TableViewName
		{
			// This is the same value as DiagramEntityName, which TableView uses as its lookup key;
			// setting it changes which view the table resolves to without renaming any view.
			get
			{
				return base.DiagramEntityName;
			}
			set
			{
				base.DiagramEntityName = value;
			}
		}

		/// <summary>
		/// The collection of C1ExpressTable fields.
		/// </summary>
		[C1.Util.Localization.C1Category("Data")]
		[C1.Util.Localization.C1Description("C1ExpressTable.Fields", 
			 "The collection of C1ExpressTable fields.")]
		[Editor("C1.Data.Express.Designers.C1ExpressFieldCollectionEditor, C1.Data.Design", typeof(UITypeEditor))]
		public C1ExpressFieldCollection Fields
		{
			get
			{
				return fields;
			}
		}

		/// <summary>
		/// Gets or sets a value determining the software (middleware or native) used to connect to the database.
		/// </summary>
		[C1.Util.Localization.C1Category("Data")]
		[Editor("C1.Data.Express.Designers.C1ExpressConnectionTypeEditor, C1.Data.Design", typeof(UITypeEditor))]
		[DefaultValue(SchemaObjects.ConnectionTypeEnum.ADO)]
		[C1.Util.Localization.C1Description("C1ExpressTable.ConnectionType", 
			 "Gets or sets a value determining the software (middleware or native) used to connect to the database.")]
		
		public SchemaObjects.ConnectionTypeEnum ConnectionType
		{
			// Reads from whichever connection is current, but writes only when the table uses its
			// own connection; on a shared connection, assignments are ignored.
			get
			{
				return expressConnection.ConnectionType;
			}
			set
			{
				if (expressConnection == defaultExpressConnection)
					expressConnection.ConnectionType = value;
			}
		}
		
		/// <summary>
		/// Gets or sets a value indicating the table will be automatically filled with data when a data bound control
		/// requests data from it.
		/// </summary>
		[C1.Util.Localization.C1Category("Data")]
		[DefaultValue(true)]
		[C1.Util.Localization.C1Description("C1ExpressTable.FillOnRequest",
			 "Gets or sets a value indicating the table will be automatically filled with data when a data bound control requests data from it.")]
		public bool FillOnRequest
		{
			get
			{
				return expressConnection.FillOnRequest;
			}
			set
			{
				if (expressConnection == defaultExpressConnection)
					expressConnection.FillOnRequest = value;
			}
		}

		/// <summary>
		/// Gets or sets the connection string used to connect to the database.
		/// </summary>
		[C1.Util.Localization.C1Category("Data")]
		[Editor("C1.Data.Express.Designers.C1ExpressConnectionStringEditor, C1.Data.Design", typeof(UITypeEditor))]
		[RecommendedAsConfigurable(true)]
		[C1.Util.Localization.C1Description("C1ExpressTable.ConnectionString",
			 "Gets or sets the connection string used to connect to the database.")]
		public string ConnectionString
		{
			get
			{
				// Returns "" while attached to a shared connection; code that needs the real
				// string uses InternalConnectionString.
				if (expressConnection == defaultExpressConnection)
					return expressConnection.ConnectionString;

				return "";
			}
			set
			{
				if (expressConnection == defaultExpressConnection)
					expressConnection.ConnectionString = value;
			}
		}

		/// <summary>
		/// Gets the time to wait while trying to establish a connection before terminating the attempt and generating an
		/// error.
		/// </summary>
		[C1.Util.Localization.C1Category("Misc")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[C1.Util.Localization.C1Description("C1ExpressTable.ConnectionTimeout",
			 "Gets the time to wait while trying to establish a connection before terminating the attempt and generating an error.")]
		public int ConnectionTimeout
		{
			get
			{
				// These read-only values come from the connection currently in use, shared or
				// default.
				return expressConnection.ConnectionTimeout;
			}
		}

		/// <summary>
		/// Gets the name of the current database or the database to be used once a connection is open.
		/// </summary>
		[C1.Util.Localization.C1Category("Misc")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[C1.Util.Localization.C1Description("C1ExpressTable.Database", 
			 "Gets the name of the current database or the database to be used once a connection is open.")]
		public string Database
		{
			get
			{
				return expressConnection.Database;
			}
		}

		/// <summary>
		/// Gets the location and file name of the data source.
		/// </summary>
		[C1.Util.Localization.C1Category("Misc")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[C1.Util.Localization.C1Description("C1ExpressTable.DataSource", 
			 "Gets the location and file name of the data source.")]
		public string DataSource
		{
			get
			{
				return expressConnection.DataSource;
			}
		}

		/// <summary>
		/// For an OLE DB connection, gets the name of the OLE DB provider.
		/// </summary>
		[C1.Util.Localization.C1Category("Misc")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[C1.Util.Localization.C1Description("C1ExpressTable.Provider", 
			 "For an OLE DB connection, gets the name of the OLE DB provider.")]
		public string Provider
		{
			get
			{
				return expressConnection.Provider;
			}
		}

		/// <summary>
		/// The current connection's string, shared or default, unlike the public ConnectionString.
		/// </summary>
		internal string InternalConnectionString
		{
			get
			{
				return expressConnection.ConnectionString;
			}
		}

		/// <summary>
		/// Checks the schema table under lastSchemaTableName, whereas IsSqlTable checks the table
		/// of the current view.
		/// </summary>
		internal bool IsCompositeTable
		{
			get
			{
				return Schema.Tables[lastSchemaTableName] is SchemaObjects.CompositeTable;
			}
		}

		internal string StoredComponentName
		{
			get
			{
				return componentName;
			}
		}

		
		/// <summary>
		/// Gets the internal data set object to which the table belongs.
		/// </summary>
		[C1.Util.Localization.C1Category("Misc")]
		[C1.Util.Localization.C1Description("C1ExpressTable.DataSet", 
			 "Gets the internal data set object to which the table belongs.")]
		internal C1DataSet ExpressDataSet
		{
			get
			{
				return base.DataSet;
			}
			// Moves the CurrentRowChanged subscription: it unsubscribes from the old data set
			// before base.DataSet changes and subscribes to the new one. Null simply detaches.
			set
			{
				if (ExpressDataSet != null)
					ExpressDataSet.CurrentRowChanged -= 
						new CurrentRowChangedEventHandler(OnCurrentRowChangedInternal);

				base.DataSet = value;
				
				if (ExpressDataSet != null)
					ExpressDataSet.CurrentRowChanged += 
						new CurrentRowChangedEventHandler(OnCurrentRowChangedInternal);
			}
		}

		/// <summary>
		/// Returns the TableView to which this object has been bound.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public TableView TableView
		{
			get
			{
				// Looked up in the first data set definition by DiagramEntityName; the result is
				// null when no view has that name, and callers check for it.
				return Schema.DataSetDefs[0].TableViews[base.DiagramEntityName];
			}
		}

		/// <summary>
		/// Gets or sets a value that is used for serializing schema definition.
		/// </summary>
		[SchemaDefProperty]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string SerializedSchemaXML
		{
			get
			{
				// Always the default connection's schema XML, even while a shared connection is in
				// use.
				return defaultExpressConnection.SerializedSchemaXML;
			}
			set
			{
				defaultExpressConnection.SerializedSchemaXML = value;
			}
		}

		/// <summary>
		/// Gets or sets a value that is used for serializing resources in designer.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public Bitmap DummyImage
		{
			get
			{
				// Returns the 1×1 bitmap created at construction; assigned values are discarded.
				return imgDummy;
			}
			set
			{
			}
		}

		internal Schema Schema
		{
			get
			{
				// Follows the current connection, so after ConnectionComponent changes, all schema
				// lookups here go to the new schema.
				return expressConnection.Schema;
			}
		}

		internal bool IsInitialized
		{
			get
			{
				return initialized;
			}
		}

		protected override bool TraceDataSetNavigation
		{
			get
			{
				return true;
			}
		}
		#endregion
		#endregion


		#region Internal properties

		#region 2.00

		/// <summary>
		/// Gets or sets a value indicating whether the table name has been changed or not.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DefaultValue(false)]
		[Browsable(false)]
		public bool TableNameChanged
		{
			// Setting this directly does not rename anything; it only decides whether
			// UpdateTableName may rename the view later.
			get
			{
				return tableNameChanged;
			}
			set
			{
				tableNameChanged = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[C1.Util.Localization.C1Category("Data")]
		[DefaultValue("")]
		[Editor("C1.Data.Design.SelectSqlEditor, C1.Data.Design", typeof(UITypeEditor))]
		[C1.Util.Localization.C1Description("C1ExpressTable.SelectCommandText", 
			 "Gets or sets the command text (SQL statement or stored procedure) for fetching data from the database.")]
		public string SelectCommandText
		{
			// Returns the select text of a DbTable view; if there is no view or the table is not a
			// DbTable, it returns "". Assigning runs RefreshTable, which rebuilds the table from
			// the new text.
			get
			{
				if (TableView == null)
					return "";
				
				Table table = TableView.Table;
				DbTable dbTable = table as DbTable;
				if (dbTable != null)
					return dbTable.SelectCommandText;

				return "";
			}
			set
			{
				RefreshTable(value);
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[C1.Util.Localization.C1Description("C1ExpressTable.SelectCommandType",
			 "How to interpret SelectCommandText.")]
		[DefaultValue(CommandTypeEnum.Text)]
		[C1.Util.Localization.C1Category("Data")]
		public CommandTypeEnum SelectCommandType 
		{
			get
			{
				return selectCommandType;
			}
			set
			{
				// RefreshTable runs again only when the type actually changes, reusing the current
				// text; this also updates the adapter's command type.
				bool needFillSchema = value != selectCommandType;
				selectCommandType = value;

				if (needFillSchema)
					RefreshTable(SelectCommandText);
			}
		}

		/// <summary>
		/// Determines whether this table is based on SQL statement.
		/// </summary>
		internal bool IsSqlTable
		{
			// True only when the view's table is a DbTable whose DataMode is SqlStatement; false
			// when there is no view.
			get
			{
				TableView tableView = TableView;
				if (tableView == null)
					return false;

				Table table = tableView.Table;
				if (table is DbTable)
				{
					DbTable dbTable = (DbTable)table;
					return dbTable.DataMode == DataModeEnum.SqlStatement;
				}

				return false;
			}
		}

		internal bool HasConnectionString
		{
			get
			{
				// Checks the current connection's string, so it also reflects a shared connection.
				return !DbValueHelper.IsNullOrEmpty(InternalConnectionString);
			}
		}

		/// <summary>
		/// Gets or sets the IDBDataAdapter via which the table will be filled with data.
		/// </summary>
		[C1.Util.Localization.C1Category("Data")]
		[C1.Util.Localization.C1Description("C1ExpressTable.DataAdapter", 
			 "Returns or sets the IDBDataAdapter component used to fill and update the table with non-empty SelectCommandText.")]
		[DefaultValue(null)]
		public IDbDataAdapter DataAdapter
		{
			get
			{
				return this.dbAdapter;
			}
			// Null is always accepted. Any other adapter must derive from DbDataAdapter, and once
			// initialized it is allowed only for SQL-statement tables. The value is stored here;
			// RefreshFields and RefreshTable later apply it.
			set
			{
				if (value != null)
				{
					if (!typeof(System.Data.Common.DbDataAdapter).IsAssignableFrom(value.GetType()))
						throw new C1DataException(ExpressMessages.DataAdapterTypeMessage);
					if (initialized && !IsSqlTable)
						throw new C1DataException(ExpressMessages.DataAdapterRequiresSelectMessage);
				}

				this.dbAdapter = value;
            }
			
		}

		#endregion
		#endregion
	}
}
