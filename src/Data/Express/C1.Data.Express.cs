/*
 * Wraps an internal C1DataSet and a schema object into one designer component that connects
 * attached C1ExpressTable components to a database. Data operations such as Fill, Update and the
 * XML methods go straight to the data set. Attached tables are kept in a list and mirrored as
 * table views in the schema's first DataSetDef. Data set events are fanned out to the matching
 * tables and then re-raised on this component. The _isReady flag, cleared by BeginInit and set by
 * EndInit, makes ConnectionString and the related settings wait until EndInit, which builds the
 * real connection and then loads relations once every table has registered.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Resources;
using System.Collections;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Reflection;
using System.Xml;
using C1.Data;
using C1.Data.Express.InternalImpl;
using C1.Data.InternalImpl;
using C1.Data.SchemaObjects;
using C1.Util;
using C1.Util.Xml.Serialization;
using C1.Util.Localization;

namespace C1.Data.Express
{

    /// <summary>
    /// The schema is reached only through GetSchema, which creates it on demand or parses it from
    /// designer text. Its first Connection and first DataSetDef are the only ones this class reads
    /// or writes, and EnsureSchemaObject makes sure both exist.
    /// </summary>
    [System.ComponentModel.DesignerAttribute("C1.Data.Express.Designers.C1ExpressConnectionComponentDesigner, C1.Data.Design")]
    [System.ComponentModel.Design.Serialization.DesignerSerializerAttribute("C1.Data.Design.SchemaDefCodeDomSerializer, C1.Data.Design", typeof(System.ComponentModel.Design.Serialization.CodeDomSerializer))]
    [System.ComponentModel.LicenseProviderAttribute(typeof(C1.Win.ProviderInfo))]
    [System.Drawing.ToolboxBitmap(typeof(C1ExpressConnection))]
    public class C1ExpressConnection : BaseFormAwareComponent, ISupportInitialize, IListSource, C1.Win.IAssemblyProvider, C1.Win.ITextProvider
    {
        #region fields

        /// <summary>
        /// The data set that does the real work. It is created once in Construct, and its fill and
        /// error events are routed through the handlers below.
        /// </summary>
        private C1DataSet fController;
        /// <summary>
        /// Cached schema. GetSchema, SetSchema and the SerializedSchemaXML setter replace it, and
        /// GetSchema rebuilds it when the cache is not marked IsExpress and serialized text is
        /// pending.
        /// </summary>
        private C1.Data.SchemaObjects.Schema C1SchemaObject;
        /// <summary>
        /// Owning table when the connection is created inside a C1ExpressTable. Construct then uses
        /// that table as the component for the data set, and InDesignMode consults its site.
        /// </summary>
        private C1ExpressTable C1ExpressTableReference;
        /// <summary>
        /// ADO.NET connection that holds the live connection string once _isReady is true.
        /// UpdateConnection swaps its concrete class to match _connectionType.
        /// </summary>
        private IDbConnection C1Conn;

        /// <summary>
        /// Text returned by ITextProvider.GetText. Only the protected constructors change it from
        /// "none".
        /// </summary>
        private string serializedDataTable = "none";
        /// <summary>
        /// Schema XML received from designer deserialization. An empty string means nothing is
        /// pending, and SetSchema clears it so the text is never parsed again.
        /// </summary>
        private string serializedSchema = "";
        /// <summary>
        /// Returned by DummyImage, whose setter ignores the value assigned.
        /// </summary>
        private Bitmap emptyBitmap = new Bitmap(1, 1);
        /// <summary>
        /// Attached tables in registration order. AddTable refuses duplicates and RemoveTable takes
        /// entries out.
        /// </summary>
        private System.Collections.ArrayList _expressTables = new System.Collections.ArrayList();
        private ConnectionTypeEnum _connectionType = ConnectionTypeEnum.OleDb;
        private string _connectionString = "";
        private bool _alwaysEscapeNames = true;
        /// <summary>
        /// False between BeginInit and EndInit. While false, ConnectionString reads and writes
        /// _connectionString, and ConnectionType and AlwaysEscapeNames only store their values
        /// without touching the schema.
        /// </summary>
        private bool _isReady = true;
        /// <summary>
        /// Obtained in Construct before the data set exists, because CreateOwnDataSet checks it for
        /// null. Disposed in Dispose.
        /// </summary>
        private License license;
        /// <summary>
        /// Change service of the current site. The Site setter uses it to listen for removed
        /// components so that bindings can be cleared.
        /// </summary>
        private IComponentChangeService _changeService;
        private C1ExpressRelationCollection relationCollection;
        /// <summary>
        /// Relation descriptions from the SerializedRelations setter. They stay inert until
        /// LoadRelations turns them into C1ExpressRelation objects.
        /// </summary>
        private SerializedExpressRelationCollection serializedRelations = new SerializedExpressRelationCollection();
        /// <summary>
        /// Set by LoadRelations so that EndInit does not create the serialized relations a second
        /// time.
        /// </summary>
        private bool _initRelations;

        // defaults 
        private C1.Data.SchemaObjects.FieldDefaults fieldDefaults = new C1.Data.SchemaObjects.FieldDefaults();

        /// <summary>
        /// Assembly.GetCallingAssembly runs inside the constructor, so this captures the assembly
        /// that called the constructor. It is exposed through IAssemblyProvider.GetAssembly.
        /// </summary>
        private Assembly _uiAssembly = Assembly.GetCallingAssembly();
        #endregion

        public C1ExpressConnection()
            : base()
        {
            Construct();
        }
        
        /// <summary>
        /// The owner must be stored before Construct runs, because Construct chooses the owner
        /// component for the data set and its ExpressSchemaDef from this field.
        /// </summary>
        internal C1ExpressConnection(C1ExpressTable owner)
        {
            C1ExpressTableReference = owner;
            Construct();
        }

        /// <summary>
        /// The order of steps matters here. The license is needed by CreateOwnDataSet, the schema
        /// must exist before relations and the data set are built, and the event hooks attach to
        /// the data set just created.
        /// </summary>
        private void Construct()
        {
            license = LicenseManager.Validate(typeof(C1ExpressConnection), this);

            // Passing null yields a new schema holding one default OleDb connection and one
            // DataSetDef.
            C1SchemaObject = EnsureSchemaObject(null);
            relationCollection = new C1ExpressRelationCollection(this);

            // A standalone connection owns its own data set, while one embedded in a table reports
            // that table as the owner.
            var component = C1ExpressTableReference == null ? (IComponent)this : C1ExpressTableReference;

            fController = CreateOwnDataSet(component);
            fController.SchemaDef = new ExpressSchemaDef(component);
            // Fill notifications are first forwarded to attached tables and then to this
            // component's events, and errors are re-raised with this component as sender.
            fController.BeforeFill += OnBeforeFill;
            fController.AfterFill += OnAfterFill;
            fController.UpdateError += fController_UpdateError;
            fController.Error += fController_Error;

            // Starts as OleDb to match the default _connectionType. UpdateConnection replaces it
            // if EndInit or the ConnectionType setter asks for another kind.
            C1Conn = new OleDbConnection();                    
        }

        /// <summary>
        /// Calling this() runs Construct first, and only then is the text stored, overwriting the
        /// "none" default.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected C1ExpressConnection(string info)
            : this()
        {
            serializedDataTable = info;
        }

        /// <summary>
        /// Sets both fields before Construct, so the data set is created with the table as its
        /// owner.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected internal C1ExpressConnection(string info, C1ExpressTable owner)
        {
            serializedDataTable = info;
            C1ExpressTableReference = owner;
            Construct();
        }

        string C1.Win.ITextProvider.GetText()
        {
            return this.serializedDataTable;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void ShowAboutBox()
        {
            C1.Win.ProviderInfo.ShowAboutBox(this);
        }

        /// <summary>
        /// The schema def is disposed before its data set. The ComponentRemoved handler is detached
        /// so the designer no longer calls into a disposed component.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                fController.SchemaDef.Dispose();
                fController.Dispose();
                C1Conn.Dispose();
                
                if (this._changeService != null)
                {
                    _changeService.ComponentRemoved -= RemovedComponentHandler;
                }
                this._changeService = null;

                if (license != null)
                {
                    license.Dispose();
                }
                license = null;                                
            }
            
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates an ExpressDataSet for the chosen owner. When a license exists and the provider
        /// check reports that a watermark is needed and the license is invalid, AppInfoEnabled is
        /// switched on.
        /// </summary>
        protected virtual C1DataSet CreateOwnDataSet(IComponent owner)
        {
            ExpressDataSet obj = new ExpressDataSet(owner);
            if (license != null)
            {
                var loaded = C1.Win.ProviderInfo.Validate(typeof(C1ExpressConnection), this);
                if (loaded.NeedWatermark && !loaded.Valid)
                {
                    obj.AppInfoEnabled = true;
                }
            }
            return obj;
        }

        // re-initializes C1DataSet.SchemaDef and references for jit-created schemas
        internal protected virtual void RefreshDataSet()
        {
            // Reading Schema can create or reparse the schema, so the schema def always receives
            // the current instance.
            fController.SchemaDef.SetSchema(Schema);
            // With IsExpress set, GetSchema returns this cached instance instead of reparsing any
            // pending serialized text.
            Schema.IsExpress = true;

            // match view for diagram and diagram for dataset (latest pointer will overwrite 
            // previous pointers, but it doesn't matter since the name is always the same)
            if (Schema.DataSetDefs.Count != 0)
            {
                // Binds the data set to the first DataSetDef by name and gives that definition
                // this component's field defaults.
                fController.DataSetDef = Schema.DataSetDefs[0].Name;
                Schema.DataSetDefs[0].FieldDefaults = fieldDefaults;
            }                  
        }

        /// <summary>
        /// Keeps the data set on the same BindingContext as the component, so bound controls and
        /// the data set share currency managers.
        /// </summary>
        protected override void OnBindingContextChanged(object sender, EventArgs e)
        {
            fController.BindingContext = this.BindingContext;
        }

        Assembly C1.Win.IAssemblyProvider.GetAssembly()
        {
            return this._uiAssembly;
        }

        /// <summary>
        /// Looks up the resource named after the schema definition. For schemaDefName "conn1" the
        /// key is "conn1.SerializedSchemaXML", and the result is cast to string.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual string GetSchemaFromResources(System.Resources.ResourceManager resources, string schemaDefName, object container)
        {
            return (string)resources.GetObject(schemaDefName + ".SerializedSchemaXML");
        }

        #region ISupportInitialize members

        /// <summary>
        /// _isReady goes false first, so property values assigned during deserialization are stored
        /// rather than applied to a half-built schema and connection.
        /// </summary>
        public void BeginInit()
        {
            _isReady = false;
            fController.SchemaDef.BeginInit();
            fController.BeginInit();
        }

        /// <summary>
        /// UpdateConnection runs while _isReady is still false, so it reads the deferred
        /// _connectionString and copies it into a connection of the right type. RefreshDataSet then
        /// hands the schema to the data set before both finish initialization.
        /// </summary>
        public void EndInit()
        {
            // refresh important C1SchemaDef information
            UpdateConnection();
            RefreshDataSet();

            fController.SchemaDef.EndInit();
            fController.EndInit();

            // Relations are created only once every table has registered. With 2 attached tables
            // and 3 table views this is skipped, and a later EndInit with matching counts loads
            // them, at most once because of _initRelations.
            if ((ExpressTablesArray.Count == Schema.DataSetDefs[0].TableViews.Count) && !_initRelations)
            {
                LoadRelations();
            }


            // Only from here on do ConnectionString, ConnectionType and AlwaysEscapeNames act on
            // the connection and schema directly.
            _isReady = true;
        }
        #endregion ISupportInitialize members

        /// <summary>
        /// Gets a value indicating whether the IListSource is returning a list of "list" objects as opposed to a list of "data" objects.
        /// </summary>
        [Browsable(false)]
        public bool ContainsListCollection
        {
            // True tells binding clients that GetList yields a list of tables rather than rows.
            get { return true; }
        }

        /// <summary>
        /// Returns an  IList object bound to this component, or null during initialization.
        /// </summary>
        /// <returns>A System.Collections.IList object bound to this component, or null if the object is still initializing.</returns>
        public IList GetList()
        {
            return fController.GetList();
        }

        /// <summary>
        /// Fill and the members below forward unchanged to the internal data set. Fill
        /// notifications come back through OnBeforeFill and OnAfterFill.
        /// </summary>
        [C1Description("C1ExpressConnection.Fill", "Fills the tables attached to the connection with data fetching it from the database.")]
        public void Fill()
        {
            fController.Fill();
        }

        [C1Description("C1ExpressConnection.Update", "Updates (commits) all changed data rows to the database.")]
        public void Update()
        {
            fController.Update();
        }

        [C1Description("C1ExpressConnection.AcceptChanges", "Commits all the changes made within the connection since it was filled with data or the last time AcceptChanges or RejectChanges was called.")]
        public void AcceptChanges()
        {
            fController.AcceptChanges();
        }

        [C1Description("C1ExpressConnection.RejectChanges", "Rolls back all changes made withing the connection since it was filled with data or the last time AcceptChanges or RejectChanges was called.")]
        public void RejectChanges()
        {
            fController.RejectChanges();
        }

        /// <summary>
        /// The parameterless overload checks for changes in any row state, and the overload below
        /// limits the check to the given DataRowStateEnum.
        /// </summary>
        [C1Description("C1ExpressConnection.HasChanges", "Gets a value indicating whether the connection data tables have changes, including new, deleted, or modified rows, optionally filtered by DataRowStateEnum.")]
        public bool HasChanges()
        {
            return fController.HasChanges();
        }

        [C1Description("C1ExpressConnection.HasChanges", "Gets a value indicating whether the connection data tables have changes, including new, deleted, or modified rows, optionally filtered by DataRowStateEnum.")]
        public bool HasChanges(DataRowStateEnum rowState)
        {
            return fController.HasChanges(rowState);
        }

        /// <summary>
        /// Each push should be matched by a PopExecutionMode call so the previous mode is restored.
        /// </summary>
        [C1Description("C1ExpressConnection.PushExecutionMode", "Sets the execution mode affecting actions invoked while handling another action.")]
        public void PushExecutionMode(ExecutionModeEnum mode)
        {
            fController.PushExecutionMode(mode);
        }

        [C1Description("C1ExpressConnection.PopExecutionMode", "Restore the execution mode affecting actions invoked while handling another action.")]
        public void PopExecutionMode()
        {
            fController.PopExecutionMode();
        }

        [C1Description("C1ExpressConnection.WriteXml", "Writes XML data from the C1ExpressConnection.")]
        public void WriteXml(string fileName)
        {
            fController.WriteXml(fileName);
        }

        [C1Description("C1ExpressConnection.WriteXml", "Writes XML data from the C1ExpressConnection.")]
        public void WriteXml(Stream stream)
        {
            fController.WriteXml(stream);
        }

        [C1Description("C1ExpressConnection.WriteXml", "Writes XML data from the C1ExpressConnection.")]
        public void WriteXml(XmlTextWriter writer)
        {
            fController.WriteXml(writer);
        }

        [C1Description("C1ExpressConnection.ReadXml", "Reads XML data into the C1ExpressConnection.")]
        public void ReadXml(string fileName)
        {
            fController.ReadXml(fileName);
        }

        [C1Description("C1ExpressConnection.ReadXml", "Reads XML data into the C1ExpressConnection.")]
        public void ReadXml(Stream stream)
        {
            fController.ReadXml(stream);
        }

        [C1Description("C1ExpressConnection.ReadXml", "Reads XML data into the C1ExpressConnection.")]
        public void ReadXml(XmlReader reader)
        {
            fController.ReadXml(reader);
        }

        /// <summary>
        /// Returns a plain ADO.NET DataSet built by the internal data set. The overload below can
        /// request the schema only.
        /// </summary>
        [C1Description("C1ExpressConnection.GetExportDataSet", "Creates and fills with data an ADO.NET data set containing data for all tables in this C1ExpressConnection.")]
        public DataSet GetExportDataSet()
        {
            return fController.GetExportDataSet();
        }

        [C1Description("C1ExpressConnection.GetExportDataSet", "Creates and fills with data an ADO.NET data set containing data for all tables in this C1ExpressConnection.")]
        public DataSet GetExportDataSet(bool schemaOnly)
        {
            return fController.GetExportDataSet(schemaOnly);
        }


        #region Internals


        /// <summary>
        /// Duplicates are ignored. A TableView is created only when the connection is ready and the
        /// table is initialized, or when the table owns this connection. During deserialization the
        /// view comes from the saved schema instead.
        /// </summary>
        internal void AddTable(C1ExpressTable tbl)
        {
            if (!_expressTables.Contains(tbl))
            {
                _expressTables.Add(tbl);

                if ((_isReady && tbl.IsInitialized) || tbl.OwnConnection == this)
                {
                    // add a new TableView
                    TableView tableView = new TableView(Schema.DataSetDefs[0], Schema.Tables[tbl.SchemaTableName]);
                    // GetUniqueName receives the existing views, the prefix TableViewName plus
                    // "_", and TableViewName as the preferred name. The chosen name is stored on
                    // the table so the view can be found again later.
                    tableView.Name = C1.Data.SchemaObjects.Schema.GetUniqueName(Schema.DataSetDefs[0].TableViews, tbl.TableViewName + "_", tbl.TableViewName);
                    tbl.SetDiagramEntityName(tableView.Name);
                }

                // The refresh runs for every newly added table, including those for which no view
                // was created.
                RefreshDataSet();
            }
        }

        /// <summary>
        /// Removes the table and the first table view whose name equals its TableViewName, if there
        /// is one. An index of -1 means no such view exists. RefreshDataSet is not called here.
        /// </summary>
        internal void RemoveTable(C1ExpressTable tbl)
        {
            if (_expressTables.Contains(tbl))
            {
                _expressTables.Remove(tbl);
                var index = Schema.DataSetDefs[0].TableViews.IndexOf(tbl.TableViewName);
                if (index > -1)
                {
                    Schema.DataSetDefs[0].TableViews.RemoveAt(index);
                }
            }
        }

        // Helpers
        internal static string SerializeSchema(C1.Data.SchemaObjects.Schema sch)
        {
            MemoryStream workerStream = new MemoryStream();

            sch.Save(workerStream);

            MemoryStream workerMemStream = new MemoryStream(workerStream.GetBuffer());

            workerStream.Close();

            StreamReader reader = new StreamReader(workerMemStream);

            String retVal = reader.ReadToEnd().TrimEnd("\0".ToCharArray());

            reader.Close();

            workerMemStream.Close();

            return retVal;
        }

        /// <summary>
        /// The StreamWriter encodes the text into a memory stream, and closing it flushes the
        /// buffered text before the buffer is handed to Schema.Load.
        /// </summary>
        internal C1.Data.SchemaObjects.Schema LoadSchemaFromXml(string schString)
        {
            MemoryStream workerMemStreamWriter = new MemoryStream();
            StreamWriter writer = new StreamWriter(workerMemStreamWriter);

            writer.Write(schString);
            writer.Close();

            MemoryStream workerMemStreamReader = new MemoryStream(workerMemStreamWriter.GetBuffer());
            workerMemStreamWriter.Close();

            C1.Data.SchemaObjects.Schema sch = C1.Data.SchemaObjects.Schema.Load(workerMemStreamReader);
            workerMemStreamReader.Close();

            // Marked as express so GetSchema keeps returning this instance instead of parsing the
            // text again.
            sch.IsExpress = true;

            // Adds the default connection or DataSetDef when the XML lacks one, which is why
            // Connections[0] below can be indexed.
            EnsureSchemaObject(sch);

            C1.Data.SchemaObjects.Connection schCon = sch.Connections[0];
            // The component's current connection string wins over any string stored in the XML.
            // During initialization this is the deferred _connectionString.
            schCon.ConnectionString = this.ConnectionString;
            schCon.SqlInfo.AlwaysEscapeNames = this._alwaysEscapeNames;
            return sch;
        }

        protected virtual  C1.Data.SchemaObjects.Schema LoadSchemaFromString()
        {
            return LoadSchemaFromXml(serializedSchema);
        }

        /// <summary>
        /// Returns the cache when it is express or when no text is pending. With no cache and no
        /// text, a new default schema is created. With text pending and a non-express cache, the
        /// text is parsed, and because LoadSchemaFromXml marks the result as express, later calls
        /// return it directly.
        /// </summary>
        internal C1.Data.SchemaObjects.Schema GetSchema()
        {
            if (C1SchemaObject != null)
            {
                if (C1SchemaObject.IsExpress ||
                    serializedSchema.Length == 0)
                {
                    return C1SchemaObject;
                }
            }

            if (serializedSchema.Length == 0)
            {
                C1SchemaObject = EnsureSchemaObject(C1SchemaObject);
            }
            else
            {
                C1SchemaObject = this.LoadSchemaFromString();
            }
            return C1SchemaObject;
        }

        /// <summary>
        /// Replaces the schema wholesale. Relations are cleared first, and pending serialized text
        /// is dropped so GetSchema will not overwrite the new schema. The tables then refresh their
        /// fields, and relations are rebuilt from the new view relations.
        /// </summary>
        internal void SetSchema(C1.Data.SchemaObjects.Schema sch)
        {
            Relations.Clear();
            C1SchemaObject = sch;
            serializedSchema = "";
            RefreshDataSet();

            // bind tables
            for (int i = 0; i < ExpressTables.Count; i++)
            {
                C1ExpressTable item = ExpressTables[i] as C1ExpressTable;
                item.RefreshFields();
            }

            // bind relations
            for (int i = 0; i < C1SchemaObject.DataSetDefs[0].ViewRelations.Count; i++)
            {
                ViewRelation dbr = C1SchemaObject.DataSetDefs[0].ViewRelations[i];
                // View relations missing a parent or a child view are skipped. For the others a
                // C1ExpressRelation is constructed with this connection and the relation, parent
                // and child names.
                if (dbr.Parent != null && dbr.Child != null)
                {
                    new C1ExpressRelation(this, dbr.Relation.Name, dbr.Parent.Name, dbr.Child.Name);
                }
            }
        }
        #endregion Internals


        #region Public Events

        /// <summary>
        /// Raised only after each attached table whose view was included in the fill has received
        /// its own notification.
        /// </summary>
        [C1Description("C1ExpressConnection.BeforeFill", "Fired before the table attached to the connection are filled with data.")]
        [C1Category("Fill")]
        public event FillEventHandler BeforeFill;

        [C1Description("C1ExpressConnection.AfterFill", "Fired after the table attached to the connection have been filled with data.")]
        [C1Category("Fill")]
        public event FillEventHandler AfterFill;

        /// <summary>
        /// UpdateError and Error are re-raised from the data set with this connection as sender.
        /// </summary>
        [C1Category("ErrorHandling")]
        [C1Description("C1ExpressConnection.UpdateError", "Fired when an error occurs commiting changes to the database.")]
        public event DataSetEventHandler UpdateError;

        [C1Category("ErrorHandling")]
        [C1Description("C1ExpressConnection.Error", "Fired when an error occurs.")]
        public event DataSetEventHandler Error;

        /// <summary>
        /// Raised through RaiseBeforeUpdate and RaiseAfterUpdate with the internal data set as
        /// sender. A handler can change the status returned to the caller.
        /// </summary>
        [C1Description("C1ExpressConnection.BeforeUpdate", "Fired before all changes are updated to the database.")]
        [C1Category("Update")]
        public event DataSetEventHandler BeforeUpdate;

        [C1Description("C1ExpressConnection.AfterUpdate", "Fired after all changes are updated to the database.")]
        [C1Category("Update")]
        public event DataSetEventHandler AfterUpdate;

        /// <summary>
        /// Raised through RaiseBeforeUpdateRow and RaiseAfterUpdateRow with the row's data table as
        /// sender, before the matching table's own event.
        /// </summary>
        [C1Category("Update")]
        [C1Description("C1ExpressConnection.BeforeUpdateRow", "Fired before modifications made to a row are commited to the database.")]
        public event RowUpdateEventHandler BeforeUpdateRow;

        [C1Category("Update")]
        [C1Description("C1ExpressConnection.AfterUpdateRow", "Fired after modifications made to a row are commited to the database.")]
        public event RowUpdateEventHandler AfterUpdateRow;

        /// <summary>
        /// Handlers can replace the child row list through GetListEventArgs.List, and
        /// RaiseGetChildRows hands that list back to its caller.
        /// </summary>
        [C1Category("Misc")]
        [C1Description("C1ExpressConnection.GetChildRows", "Used to programmatically specify the list of child rows for a relation.")]
        public event GetListEventHandler GetChildRows;

        #endregion Public Events

        #region Internal Event Invokers

        /// <summary>
        /// A null TableViewNames means every attached table is notified. Otherwise only tables
        /// whose TableViewName matches one of the names exactly (ordinal and case-sensitive) are
        /// notified. For names {"Orders"}, only the table with view "Orders" gets OnBeforeFill, and
        /// the public event fires afterwards either way.
        /// </summary>
        protected virtual void OnBeforeFill(object sender, FillEventArgs e)
        {
            foreach (C1ExpressTable exTable in _expressTables)
            {
                if (e.TableViewNames != null)
                {
                    bool found = false;
                    foreach (string tableViewName in e.TableViewNames)
                    {
                        if (exTable.TableViewName == tableViewName)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        continue;
                    }
                }
                exTable.OnBeforeFill(e);
            }
            if (BeforeFill != null)
            {
                BeforeFill(this, e);
            }
        }

        /// <summary>
        /// Uses the same filter as OnBeforeFill, but calls RaiseAfterFill on each selected table
        /// before raising the public AfterFill.
        /// </summary>
        private void OnAfterFill(object sender, FillEventArgs e)
        {
            foreach (C1ExpressTable exTable in _expressTables)
            {
                if (e.TableViewNames != null)
                {
                    bool found = false;
                    foreach (string tableViewName in e.TableViewNames)
                    {
                        if (exTable.TableViewName == tableViewName)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        continue;
                    }
                }
                exTable.RaiseAfterFill(e);
            }
            if (AfterFill != null)
            {
                AfterFill(this, e);
            }
        }

        private void fController_UpdateError(object sender, DataSetEventArgs e)
        {
            if (UpdateError != null)
            {
                UpdateError(this, e);
            }
        }

        private void fController_Error(object sender, DataSetEventArgs e)
        {
            if (Error != null)
            {
                Error(this, e);
            }
        }

        /// <summary>
        /// Without handlers NotImplemented is returned. Otherwise the status left in the arguments
        /// by the handlers is returned.
        /// </summary>
        internal DataSetEventStatusEnum RaiseBeforeUpdate()
        {
            if (BeforeUpdate != null)
            {
                DataSetEventArgs arg = new DataSetEventArgs(this.fController, DataSetEventStatusEnum.NotImplemented, null);
                BeforeUpdate(this.fController, arg);
                return arg.Status;
            }
            return DataSetEventStatusEnum.NotImplemented;
        }

        /// <summary>
        /// Without handlers the incoming status is returned unchanged. Handlers see the status and
        /// exception and may change the status.
        /// </summary>
        internal DataSetEventStatusEnum RaiseAfterUpdate(DataSetEventStatusEnum status, Exception ex)
        {
            if (AfterUpdate != null)
            {
                DataSetEventArgs arg = new DataSetEventArgs(this.fController, status, ex);
                AfterUpdate(this.fController, arg);
                return arg.Status;
            }
            return status;
        }

        /// <summary>
        /// A single argument object is shared by the connection handlers, the first table whose
        /// SchemaTableName equals the row's schema table name, and a lone composite table, so each
        /// sees earlier changes. Commands set by handlers are copied back through the ref
        /// parameters.
        /// </summary>
        internal RowEventStatusEnum RaiseBeforeUpdateRow(DiagramSession ssn, C1DataRow row, ref object insCmd, ref object delCmd, ref object updCmd, ref object selCmd)
        {
            RowUpdateEventArgs e = new RowUpdateEventArgs(ssn, row, RowEventStatusEnum.NotImplemented, null, SqlResultStatusEnum.NotExecuted, insCmd, delCmd, updCmd, selCmd);
            if (BeforeUpdateRow != null)
            {
                BeforeUpdateRow(row.DataTable, e);
            }
            BaseTable bt = row.DataTable.SchemaTable;
            // forward event to public C1ExpressTable.BeforeUpdateRow event
            for (int i = 0; i < ExpressTables.Count; i++)
            {
                C1ExpressTable ext = (C1ExpressTable)ExpressTables[i];
                if (ext.SchemaTableName.Equals(bt.Name))
                {
                    ext.RaiseBeforeUpdateRow(e);
                    break;
                }
            }
            // When exactly one table is attached and it is composite, that table also receives the
            // event.
            if (ExpressTables.Count == 1)
            {
                C1ExpressTable ext = (C1ExpressTable)ExpressTables[0];
                if (ext.IsCompositeTable)
                {
                    ext.RaiseBeforeUpdateRow(e);
                }
            }
            insCmd = e.InsertCommand;
            delCmd = e.DeleteCommand;
            updCmd = e.UpdateCommand;
            selCmd = e.SelectCommand;
            return e.Status;
        }

        /// <summary>
        /// Follows the same routing as RaiseBeforeUpdateRow. Afterwards the error and SQL status
        /// left by handlers replace the caller's values through the ref parameters.
        /// </summary>
        internal RowEventStatusEnum RaiseAfterUpdateRow(DiagramSession ssn, C1DataRow row, RowEventStatusEnum status, ref Exception ex, ref SqlResultStatusEnum sqlSts, object insCmd, object delCmd, object updCmd, object selCmd)
        {
            RowUpdateEventArgs e = new RowUpdateEventArgs(ssn, row, status, ex, sqlSts, insCmd, delCmd, updCmd, selCmd);
            if (AfterUpdateRow != null)
            {
                AfterUpdateRow(row.DataTable, e);
            }
            BaseTable bt = row.DataTable.SchemaTable;
            // forward event to public C1ExpressTable.AfterUpdateRow event
            for (int i = 0; i < ExpressTables.Count; i++)
            {
                C1ExpressTable ext = (C1ExpressTable)ExpressTables[i];
                if (ext.SchemaTableName.Equals(bt.Name))
                {
                    ext.RaiseAfterUpdateRow(e);
                    break;
                }
            }
            if (ExpressTables.Count == 1)
            {
                C1ExpressTable ext = (C1ExpressTable)ExpressTables[0];
                if (ext.IsCompositeTable)
                {
                    ext.RaiseAfterUpdateRow(e);
                }
            }
            ex = e.Error;
            sqlSts = e.SqlStatus;
            return e.Status;
        }

        /// <summary>
        /// Without handlers, the caller's list is left as it was.
        /// </summary>
        internal void RaiseGetChildRows(C1DataRow dbRow, ref System.Collections.ArrayList list, string relationName)
        {
            if (this.GetChildRows != null)
            {
                GetListEventArgs e = new GetListEventArgs(list, dbRow, relationName);
                GetChildRows(this, e);
                list = e.List;
            }
        }

        internal C1DataRow GetParentRow(C1DataRow dbRow, string relationName)
        {
            return null;
        }

        /// <summary>
        /// Only the table bound to the given view is asked. When no table matches, the status is
        /// returned unchanged and command and sql stay untouched.
        /// </summary>
        internal DataSetEventStatusEnum RaiseGenerateSql(TableView tableView, FilterConditions filterConds, DataSetEventStatusEnum status, ref object command, ref string sql)
        {
            C1ExpressTable exTable = C1ExpressServices.GetExpressTableByTableView(this, tableView);
            if (exTable != null)
            {
                ExpressGenerateSqlEventArgs arg = new ExpressGenerateSqlEventArgs(tableView, filterConds, status, command, sql);
                exTable.RaiseBeforeGenerateSql(arg);
                command = arg.Command;
                sql = arg.Sql;
                return arg.Status;
            }
            return status;
        }

        /// <summary>
        /// Handlers receive the separate clauses and can replace the command and SQL, but the
        /// returned status is always the one passed in.
        /// </summary>
        internal DataSetEventStatusEnum RaiseGenerateSqlWithCommands(TableView tableView, FilterConditions filterConds, DataSetEventStatusEnum status, ref object command, ref string sql, string clauseFields, string clauseFrom, string clauseWhere, string clauseOrderBy)
        {
            C1ExpressTable exTable = C1ExpressServices.GetExpressTableByTableView(this, tableView);
            if (exTable != null)
            {
                ExpressGenerateSqlEventArgs arg = new ExpressGenerateSqlEventArgs(tableView, filterConds, status, command, sql,
                    clauseFields, clauseFrom, clauseWhere, clauseOrderBy);
                exTable.RaiseAfterGenerateSql(arg);
                command = arg.Command;
                sql = arg.Sql;
            }
            return status;
        }

        /// <summary>
        /// Handles removal of any express connection, not just this one. Its tables are copied into
        /// a separate list before each is detached, so detaching does not change the list being
        /// walked.
        /// </summary>
        private void RemovedComponentHandler(object sender, ComponentEventArgs e)
        {
            if (e.Component is C1ExpressConnection)
            {
                C1ExpressConnection connComp = (e.Component as C1ExpressConnection);
                // for some reason, enumerating through the original collection
                // and removing from it gives a colLection-was-modified exception
                ArrayList exTableArray = new ArrayList();
                for (int z = 0; z < connComp.ExpressTablesArray.Count; z++)
                {
                    exTableArray.Add(connComp.ExpressTablesArray[z]);
                }
                for (int i = 0; i < exTableArray.Count; i++)
                {
                    // unbind table first
                    C1ExpressTable exTable = exTableArray[i] as C1ExpressTable;
                    exTable.ConnectionComponent = null;
                }
            }
            else if (e.Component is C1ExpressTable)
            {
                // unbind connection
                C1ExpressTable exTable = (C1ExpressTable)e.Component;
                if (exTable.ConnectionComponent == this)
                {
                    exTable.ConnectionComponent = null;
                }
            }
        }

        #endregion Internal Event Invokers

        #region Private Utility Functions

        /// <summary>
        /// Aligns the schema connection entry and C1Conn with _connectionType, then moves the
        /// existing connection string across to the possibly new connection object.
        /// </summary>
        private void UpdateConnection()
        {
            // Captured before C1Conn may be replaced, because the getter reads C1Conn once the
            // component is ready. During EndInit this returns the deferred _connectionString.
            string oldConnectionString = ConnectionString;

            C1.Data.SchemaObjects.Schema tmpSch = GetSchema();

            C1.Data.SchemaObjects.Connection schCon = tmpSch.Connections[0];

            // if new code requires a new subclass of IDbConnection
            if (schCon.ConnectionType != _connectionType)
            {
                // A schema connection of the wrong type is removed, and a new one of
                // _connectionType is created for the same schema.
                tmpSch.Connections.RemoveAt(0);
                schCon = C1.Data.SchemaObjects.Connection.CreateConnection(tmpSch, _connectionType);
            }

            switch (_connectionType)
            {
                // An existing SqlConnection is kept. Any other connection is disposed and
                // replaced.
                case ConnectionTypeEnum.SqlClient:
                    // ensure that C1Conn if of SqlConnection type
                    if (!(C1Conn is SqlConnection))
                    {
                        if (C1Conn != null)
                        {
                            C1Conn.Dispose();
                        }
                        C1Conn = new SqlConnection();
                    }
                    break;

                // These types are always disposed and rebuilt by the schema connection, even when
                // C1Conn already has a matching type.
                case ConnectionTypeEnum.OracleClient:
                case ConnectionTypeEnum.Odbc:
                    if (C1Conn != null)
                    {
                        C1Conn.Dispose();
                    }
                    C1Conn = schCon.CreateDBConnection();
                    break;

                // OleDb and any other connection type share this branch, which keeps an existing
                // OleDbConnection.
                default:
                    // create or keep the existing *default* OleDb connection
                    if (!(C1Conn is OleDbConnection))
                    {
                        if (C1Conn != null)
                        {
                            C1Conn.Dispose();
                        }
                        C1Conn = new OleDbConnection();
                    }
                    break;
            }

            // Setting a string with keywords the new provider rejects throws. Moving
            // "Provider=...;Data Source=..." to a SqlConnection, for example, fails on the
            // Provider keyword, and the string falls back to empty.
            try
            {
                this.C1Conn.ConnectionString = oldConnectionString;
            }
            catch
            {
                this.C1Conn.ConnectionString = "";
            }

            // The schema mirrors what the connection accepted, so it becomes empty after the
            // fallback above.
            schCon.ConnectionString = C1Conn.ConnectionString;
            schCon.SqlInfo.AlwaysEscapeNames = this.AlwaysEscapeNames;
        }

        /// <summary>
        /// A null schema is replaced by a new one. A default connection named Connection_1 and a
        /// DataSetDef named DataSetDef_1 are added only when the schema has none. Both objects are
        /// created with the schema passed in and only named here.
        /// </summary>
        private static C1.Data.SchemaObjects.Schema EnsureSchemaObject(C1.Data.SchemaObjects.Schema sch)
        {
            if (sch == null)
            {
                sch = new C1.Data.SchemaObjects.Schema();
            }
            if (sch.Connections.Count == 0)
            {
                // by default an OleDbConnection is created
                C1OleDbConnection conn = new C1OleDbConnection(sch);
                conn.Name = "Connection_1";
            }
            if (sch.DataSetDefs.Count == 0)
            {
                DataSetDef vm = new DataSetDef(sch);
                vm.Name = "DataSetDef_1";
            }
            return sch;
        }

        // global binding for proper C1ExpressRelation business logic
        internal void LoadRelations()
        {
            C1ExpressRelation newExRel;

            foreach (SerializedExpressRelation serRel in serializedRelations)
            {
                newExRel = new C1ExpressRelation(this,
                    serRel.RelationName, serRel.ParentName, serRel.ChildName);

                newExRel.Init();
            }
            _initRelations = true;
        }
        #endregion Functions


        #region Properties

        /// <summary>
        /// Reading this property prunes unused schema elements before serializing, so it changes
        /// the live schema. Writing it stores the text and parses it immediately.
        /// </summary>
        [Browsable(false)]
        [SchemaDefProperty]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string SerializedSchemaXML
        {
            get
            {
                C1ExpressServices.RemoveUnusedSchemaElements(this);

                return C1ExpressConnection.SerializeSchema(Schema);
            }
            set
            {
                this.serializedSchema = value;
                C1SchemaObject = LoadSchemaFromString();
            }
        }

        /// <summary>
        /// Always yields the same 1x1 bitmap, and assignments are discarded.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Bitmap DummyImage
        {
            get
            {
                return emptyBitmap;
            }
            set
            {
            }
        }

        /// <summary>
        /// Every access goes through GetSchema, so reading it can create or parse a schema.
        /// </summary>
        protected internal C1.Data.SchemaObjects.Schema Schema
        {
            get
            {
                return GetSchema();
            }
        }

        [C1Description("C1ExpressConnection.DataSet", "Gets the internal data set object.")]
        [Browsable(false)]
        [C1Category("Misc")]
        public C1DataSet DataSet
        {
            get
            {
                return fController;
            }
        }

        [C1Category("Misc")]
        [Browsable(false)]
        [C1Description("C1ExpressConnection.DbTables", "Gets the collection of C1DataTable objects representing data in C1ExpressTable components attached to this C1ExpressConnection.")]
        public C1DataTableCollection DbTables
        {
            get
            {                
                return fController.Tables;
            }
        }

        /// <summary>
        /// Returns a new snapshot on each call, so changes to the returned collection do not affect
        /// the attached list.
        /// </summary>
        [Browsable(false)]
        [C1Category("Misc")]
        [C1Description("C1ExpressConnection.ExpressTables", "Gets the collection of C1DataTable objects attached to this C1ExpressConnection.")]
        public ComponentCollection ExpressTables
        {
            get
            {
                return new ComponentCollection((IComponent[])_expressTables.ToArray(typeof(C1ExpressTable)));
            }
        }

        /// <summary>
        /// This and the following settings pass straight through to the internal data set and keep
        /// no state here.
        /// </summary>
        [DefaultValue(true)]
        [C1Category("Data")]
        [C1Description("C1ExpressConnection.FillOnRequest", "Gets or sets a value indicating whether all tables attached to the connection will be automatically filled with data when a data bound control requests data from it.")]
        public bool FillOnRequest
        {
            get
            {
                return this.fController.FillOnRequest;
            }
            set
            {
                this.fController.FillOnRequest = value;
            }
        }

        [C1Category("Misc")]
        [DefaultValue(true)]
        [C1Description("C1ExpressConnection.CaseSensitive", "Determines whether string comparisons are case-sensitive.")]
        public bool CaseSensitive
        {
            get
            {
                return this.fController.CaseSensitive;
            }
            set
            {
                this.fController.CaseSensitive = value;
            }
        }

        [C1Description("C1ExpressConnection.Locale", "Determines the locale information used in string comparisons.")]
        [C1Category("Misc")]
        public System.Globalization.CultureInfo Locale
        {
            get
            {
                return this.fController.Locale;
            }
            set
            {
                this.fController.Locale = value;
            }
        }

        /// <summary>
        /// Read-only here. PushExecutionMode and PopExecutionMode change the mode.
        /// </summary>
        [C1Description("C1ExpressConnection.ExecutionMode", "Gets or sets a value indicating whether actions in handling a business logic event are deferred or performed immediately.")]
        [C1Category("Misc")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ExecutionModeEnum ExecutionMode
        {
            get
            {
                return this.fController.ExecutionMode;
            }
        }

        [C1Description("C1ExpressConnection.ChangeInProgress", "Gets or sets a value indicating whether firing AfterChanges event is deferred.")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [C1Category("Misc")]
        public bool ChangeInProgress
        {
            get
            {
                return this.fController.ChangeInProgress;
            }
            set
            {
                this.fController.ChangeInProgress = value;
            }
        }

        /// <summary>
        /// The value is always stored. The connection is rebuilt at once only when ready and the
        /// type actually changed; during initialization EndInit applies it.
        /// </summary>
        [C1Description("C1ExpressConnection.ConnectionType", "Gets or sets a value determining the software (middleware or native) used to connect to the database.")]
        [Editor("C1.Data.Express.Designers.C1ExpressConnectionTypeEditor, C1.Data.Design", typeof(UITypeEditor))]
        [DefaultValue(ConnectionTypeEnum.OleDb)]
        [C1Category("Data")]
        public ConnectionTypeEnum ConnectionType
        {
            get
            {
                return _connectionType;
            }
            set
            {
                ConnectionTypeEnum old = _connectionType;
                _connectionType = value;
                if (_isReady)
                {
                    if (_connectionType != old)
                    {
                        UpdateConnection();
                    }
                }
            }
        }

        /// <summary>
        /// Until EndInit the string lives only in _connectionString. Afterwards C1Conn is set
        /// first, so a string the provider rejects throws before the schema connection is changed.
        /// </summary>
        [Editor("C1.Data.Express.Designers.C1ExpressConnectionStringEditor, C1.Data.Design", typeof(UITypeEditor))]
        [C1Description("C1ExpressConnection.ConnectionString", "Gets or sets the connection string used to connect to the database.")]
        [C1Category("Data")]
        [RecommendedAsConfigurable(true)]
        public string ConnectionString
        {
            get
            {
                if (!_isReady)
                {
                    return _connectionString;
                }

                return C1Conn.ConnectionString;
            }
            set
            {
                if (!_isReady)
                {
                    _connectionString = value;
                    return;
                }
                else
                {
                    this.C1Conn.ConnectionString = value;
                    C1.Data.SchemaObjects.Schema sch = GetSchema();
                    sch.Connections[0].ConnectionString = value;
                }
            }
        }

        /// <summary>
        /// The value is always stored. After initialization it is pushed to the schema's SQL
        /// settings, and before that UpdateConnection copies it at EndInit.
        /// </summary>
        [C1Description("C1ExpressConnection.AlwaysEscapeNames", "Gets or sets a value indicating whether every name in generated SQL statements must be quoted to avoid collision with database reserved keywords.")]
        [DefaultValue(true)]
        [C1Category("Misc")]
        public bool AlwaysEscapeNames
        {
            get
            {
                return _alwaysEscapeNames;
            }
            set
            {
                _alwaysEscapeNames = value;

                if (_isReady)
                {
                    // just "pass-thru"
                    C1.Data.SchemaObjects.Schema sch = GetSchema();
                    sch.Connections[0].SqlInfo.AlwaysEscapeNames = value;
                }
            }
        }

        /// <summary>
        /// Reports 15 when no connection object exists. Otherwise it reports the connection's own
        /// timeout.
        /// </summary>
        [C1Category("Misc")]
        [C1Description("C1ExpressConnection.ConnectionTimeout", "Gets the time to wait while trying to establish a connection before terminating the attempt and generating an error.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int ConnectionTimeout
        {
            get
            {
                if (C1Conn == null)
                {
                    return 15;
                }
                return C1Conn.ConnectionTimeout;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [C1Description("C1ExpressConnection.Database", "Gets the name of the current database or the database to be used once a connection is open.")]
        [C1Category("Misc")]
        public string Database
        {
            get
            {
                if (C1Conn == null)
                {
                    return "";
                }
                return C1Conn.Database;
            }
        }

        /// <summary>
        /// Only an OleDbConnection reports a data source here. Every other connection type yields
        /// an empty string.
        /// </summary>
        [C1Description("C1ExpressConnection.DataSource", "Gets the location and file name of the data source.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [C1Category("Misc")]
        public string DataSource
        {
            get
            {
                if (C1Conn is OleDbConnection)
                {
                    return ((OleDbConnection)C1Conn).DataSource;
                }
                return "";
            }
        }

        /// <summary>
        /// Like DataSource, this returns a value only for OleDb connections and an empty string
        /// otherwise.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [C1Category("Misc")]
        [C1Description("C1ExpressConnection.Provider", "For an OLE DB connection, gets the name of the OLE DB provider.")]
        public string Provider
        {
            get
            {
                if (C1Conn is OleDbConnection)
                {
                    return ((OleDbConnection)C1Conn).Provider;
                }
                return "";
            }
        }

        /// <summary>
        /// Returns the schema's first connection, or null when the schema or its connection list is
        /// empty.
        /// </summary>
        [C1Category("Data")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [C1Description("C1ExpressConnection.Connection", "Returns database connection object at run time.")]
        public C1.Data.SchemaObjects.Connection Connection
        {
            get
            {
                C1.Data.SchemaObjects.Schema sch = GetSchema();
                if (sch == null || (sch.Connections.Count == 0))
                {
                    return null;
                }
                return sch.Connections[0];
            }
        }

        internal System.ComponentModel.IComponent DbConnectionComponent
        {
            get
            {
                return this.C1Conn as IComponent;
            }
        }

        /// <summary>
        /// The live list itself, unlike the snapshot returned by ExpressTables.
        /// </summary>
        protected internal System.Collections.ArrayList ExpressTablesArray
        {
            get
            {
                return _expressTables;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]        
        public override ISite Site
        {
            get
            {
                return base.Site;
            }
            // The handler is detached from the old site's change service before the site changes,
            // then attached to the new site's service. Re-siting therefore never leaves a stale or
            // duplicate subscription.
            set
            {
                this._changeService = (IComponentChangeService)GetService(typeof(IComponentChangeService));
                if (_changeService != null)
                {
                    _changeService.ComponentRemoved -= RemovedComponentHandler;
                }
                base.Site = value;
                this._changeService = (IComponentChangeService)GetService(typeof(IComponentChangeService));
                if (_changeService != null)
                {
                    _changeService.ComponentRemoved += RemovedComponentHandler;
                }
            }
        }

        [C1Category("Data")]
        [C1Description("C1ExpressConnection.Relations", "Gets the collection of C1ExpressConnection relations.")]
        [Editor("C1.Data.Express.Designers.C1ExpressRelationsEditor, C1.Data.Design", typeof(UITypeEditor))]
        public C1ExpressRelationCollection Relations
        {
            get
            {
                return relationCollection;
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string SerializedRelations
        {
            // Builds a name-only description of each current relation and serializes it. Trailing
            // zero bytes from GetBuffer are trimmed as in SerializeSchema.
            get
            {
                SerializedExpressRelationCollection relations = new SerializedExpressRelationCollection();
                int i;
                C1ExpressRelation en;
                SerializedExpressRelation se;
                for (i = 0; i < this.relationCollection.Count; i++)
                {
                    en = this.Relations[i];
                    se = new SerializedExpressRelation();
                    se.RelationName = en.SchemaRelationName;
                    se.ParentName = en.ParentName;
                    se.ChildName = en.ChildName;
                    relations.Add(se);
                }

                MemoryStream workerMemStream = new MemoryStream();
                Serializer ser = new Serializer();
                ser.Serialize(workerMemStream, new SerializedExpressRelations(relations), null);
                MemoryStream workerMemStream2 = new MemoryStream(workerMemStream.GetBuffer());
                workerMemStream.Close();

                StreamReader reader = new StreamReader(workerMemStream2);

                String retVal = reader.ReadToEnd().TrimEnd("\0".ToCharArray());

                reader.Close();
                workerMemStream2.Close();
                return retVal;
            }
            set
            {
                // Null or empty text leaves the stored relations unchanged. Parsed relations are
                // only stored here, and LoadRelations creates the real objects.
                if (value == null || value.Length == 0)
                {
                    return;
                }
                MemoryStream workerMemStreamWriter = new MemoryStream();
                StreamWriter writer = new StreamWriter(workerMemStreamWriter);
                writer.Write(value);
                writer.Close();

                MemoryStream workerMemStreamReader = new MemoryStream(workerMemStreamWriter.GetBuffer());
                workerMemStreamWriter.Close();
                Serializer ser = new Serializer();
                SerializedExpressRelations relations = (SerializedExpressRelations)ser.Deserialize(workerMemStreamReader, typeof(SerializedExpressRelations));
                if (relations != null && relations.Relations != null)
                    this.serializedRelations = relations.Relations;

                workerMemStreamReader.Close();
            }

        }

        internal bool RelationsLoaded
        {
            get { return _initRelations; }
        }

        /// <summary>
        /// Checks the component's own DesignMode first. Otherwise, a connection embedded in a sited
        /// table takes the design mode of that table's site.
        /// </summary>
        protected bool InDesignMode
        {
            get
            {
                if (this.DesignMode)
                {
                    return true;
                }
                if ((this.C1ExpressTableReference != null) && 
                    (this.C1ExpressTableReference.Site != null))
                {
                    return this.C1ExpressTableReference.Site.DesignMode;
                }
                return false;
            }
        }

        /// <summary>
        /// The base implementation supplies no pool, and derived classes may override it.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual C1.Data.InternalImpl.DiagramSessionPools ObjectPool
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Replacing the object here has no effect on the schema until the next RefreshDataSet
        /// passes it to the first DataSetDef.
        /// </summary>
        [C1Description("C1ExpressConnection.FieldDefaults", "Gets the FieldDefaults object containing default field settings.")]
        [C1Category("Misc")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public C1.Data.SchemaObjects.FieldDefaults FieldDefaults
        {
            get
            {
                return this.fieldDefaults;
            }
            set
            {
                this.fieldDefaults = value;
            }
        }

        #endregion
    }

}    // namespace C1.Data.Express
