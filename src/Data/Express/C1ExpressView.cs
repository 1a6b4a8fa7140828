using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Drawing;
using System.Drawing.Design;
using System.Reflection;

using C1.Data;
using C1.Data.SchemaObjects;
using C1.Util.Localization;
using C1.Win;

namespace C1.Data.Express
{
	/// <include file='doc2/C1.Data.Express.xml' path='C1CLASSES/C1ExpressView/*' />
	[ToolboxBitmap(typeof(C1ExpressView))]
	[Designer("C1.Data.Design.BaseFormAwareDesigner, C1.Data.Design")]
	[LicenseProvider(typeof(ProviderInfo))]
	public class C1ExpressView : C1DataView, ISupportInitialize, IAssemblyProvider
	{
		/// <summary>
		/// Shared by every view, and guarded by a lock on the C1ExpressTable type, so views
		/// registered at design time can later be found and dropped when their table goes away.
		/// </summary>
		static internal ArrayList DesignViews;
		private License _license;
		private C1ExpressTable _expressTable = null;
        private string _expressTableName = "";
        private string _fullTableName = "";
        private bool _initializing;
        /// <summary>
        /// Captured once while the field initializer runs, so it records the assembly that called
        /// the constructor; IAssemblyProvider hands this back.
        /// </summary>
        private Assembly callingAssembly = Assembly.GetCallingAssembly();

		/// <include file='doc2/C1.Data.Express.xml' path='C1CLASSES/C1ExpressView/Class/*' />
		public C1ExpressView()
        {
            // The license is held for the life of the view and released in Dispose.
            _license = LicenseManager.Validate(typeof(C1ExpressView), this);
        }

		/// <include file='doc2/C1.Data.Express.xml' path='C1CLASSES/C1ExpressView/ShowAboutBox/*' />
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void ShowAboutBox()
        {
            ProviderInfo.ShowAboutBox(this);
        }

		/// <include file='doc2/C1.Data.Express.xml' path='C1CLASSES/C1ExpressView/Dispose/*' />
		protected override void Dispose(bool disposing)
		{
            if (disposing)   
            {
                // remove from collection of all navigators.
                lock (typeof(C1.Data.Express.C1ExpressTable))
                {
                    // Only design-time views are ever added in SetTable; the site may already be
                    // gone here, so membership alone decides. The lock is the same one taken in
                    // SetTable and SetupExpressTable.
                    if (DesignViews != null && DesignViews.Contains(this))
                        DesignViews.Remove(this);
                }

                if (_license != null)
                    _license.Dispose();
                _license = null;
            }
            
			base.Dispose (disposing);
        }

		/// <include file='doc2/C1.Data.Express.xml' path='C1CLASSES/C1ExpressView/RefreshView/*' />
		protected override void RefreshView(bool recreate, bool fromMethodCall)
		{
			// The table must be resolved before the base view refreshes, because SetTable supplies
			// the DataSet and TableViewName that the refresh reads.
			SetupExpressTable();
			base.RefreshView (recreate, fromMethodCall);
		}

        Assembly IAssemblyProvider.GetAssembly()
        {
            return callingAssembly;
        }

        void ISupportInitialize.BeginInit()
        {
            // While this flag is set, assigning ExpressTable only stores the field, so property
            // order during deserialization does not matter; EndInit applies the table in one step.
            _initializing = true;
            base.BeginInitImpl();
        }

        void ISupportInitialize.EndInit()
        {
            _initializing = false;
            // Resolution runs after every property has been read, so that FullTableName is known
            // by then.
            SetupExpressTable();
            base.EndInitImpl();
        }

		internal void SetTable(C1ExpressTable val)
		{
			_expressTable = val;
			// A null table clears both DataSet and TableViewName, which detaches the view from its
			// data.
			this.DataSet = val == null ? null : val.ExpressDataSet;
			this.TableViewName = val == null ? "" : val.TableViewName;

			// collect navigators so that we can delete those
			// for which there is no table
			if (val != null && this.DesignMode)
			{
				lock (typeof(C1.Data.Express.C1ExpressTable))
				{
					if (DesignViews == null)
						DesignViews = new ArrayList();
					if (DesignViews.Contains(this) == false)
						DesignViews.Add(this);
				}
			}
		}

		/// <summary>
		/// OnUpdateError processing procedure.
		/// </summary>
		/// <param name="ex"></param>
		/// <returns>
		/// Return true to halt exception processing.
		/// </returns>
		protected override bool OnUpdateError(Exception ex)
		{
                 
			// Update errors go to the bound table's handler when there is one; its return value
			// decides whether exception processing stops.
			if (_expressTable != null)
				return _expressTable.HandleUpdateError(ex);
			else
				return base.OnUpdateError(ex);
		}

		private void SetupExpressTable()
		{
			lock (typeof(C1.Data.Express.C1ExpressTable))
			{
				// At run time a view is matched to a live table by stored full name, only once,
				// and only while no table is assigned. At design time the lookup is skipped, and
				// the current table is reapplied as it is.
				if (!DesignMode && C1ExpressTable.LiveTables!= null && this._fullTableName.Length != 0 && this._expressTable == null)
				{
					foreach (C1ExpressTable table in C1ExpressTable.LiveTables)
						if (table.StoredComponentName == this._fullTableName)
						{
							this._expressTable = table;
							break;
						}
				}			    
			}
			
			// This runs even when no match was found, so a null table clears DataSet and
			// TableViewName.
			this.SetTable(_expressTable);
		} // of SetupExpressTable
		
		
		// When the name is changed, we have to search through the names of
		// the containers of the IDesignerHost, if it corresponds to any of their child components.
		// If so, we have to find the C1ExpressTable that corresponds to the name.
		private void ResolveExpressTable() 
		{
			C1ExpressTable newTable = null;
		  
			string tableName = this._expressTableName;
			// Examples: "Form1.table1" gives container "Form1" and component "table1", while
			// "table1" gives an empty container and searches the view's own designer host. Any
			// parts after the second dot are ignored.
			string[] compNames = tableName.Split('.');
			string containerName = (compNames.Length >= 2 ? compNames[0] : "");
			string tableCompName = (compNames.Length < 2 ? this._expressTableName : compNames[1]);

			// related to the 'this' component:
			if (containerName.Length == 0)
			{
				// This assumes the view is sited in a designer host; Site or the host being null
				// would throw here.
				IDesignerHost designerHost = this.Site.GetService(typeof(IDesignerHost)) as IDesignerHost;
				IContainer container = designerHost.Container;
				if (container != null)
				{
					for (int i = 0; i < container.Components.Count; i++)
					{
						IComponent comp = container.Components[i];
						if (comp is C1ExpressTable && comp.Site != null)
						{
							if (comp.Site.Name == tableCompName)
							{
								newTable = (C1ExpressTable)comp;
								break;
							}
						}
					}
				}
			}
			else
			{
				
				IDesignerEventService des = this.Site.GetService(typeof(System.ComponentModel.Design.IDesignerEventService)) as IDesignerEventService;
				if (des != null)
				{
					foreach (IDesignerHost desh in des.Designers)
					{
						IContainer container = desh.Container;
						if (container != null)
						{
							string containingFormName = "";
							// first find the name of the form:
							for (int i = 0; i < container.Components.Count; i++)
							{
								IComponent comp = container.Components[i];
								if (comp is System.Windows.Forms.Form && comp.Site != null)
								{
									containingFormName = comp.Site.Name;
									break;
								}
							}
						
							// A designer is identified by the name of the first Form found among
							// its components. The search stops at the first matching form even
							// when no table inside it matches, and newTable stays null in that
							// case.
							if (containingFormName == containerName)
							{
								// find the table now:
								for (int i = 0; i < container.Components.Count; i++)
								{
									IComponent comp = container.Components[i];
									if (comp is C1ExpressTable && comp.Site != null)
									{
										if (comp.Site.Name == tableCompName)
										{
											newTable = (C1ExpressTable)comp;
											break;
										}
									}
								}

								break;
							}
						}
					}
				}
			} // of else search in other containers:
			
			// now set the Express table.
			this.SetTable(newTable);
			  
		} // of method
		
        /// <summary>
        /// Gets or sets the source C1ExpressTable component.
        /// </summary>
		[C1Description("C1ExpressView.ExpressTable", "Gets or sets the source C1ExpressTable component.")]
		[C1Category("Data")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]        
		public C1ExpressTable ExpressTable
        {
            get { return _expressTable; }
            set 
			{ 
				if (DesignMode) 
				{
					if (value == null)
						this.ExpressTableName = "";
					else if (this.Site != null)
						this.ExpressTableName = value.Site.Name; 
				} 
				else if (!this._initializing)
				{
					SetTable(value); 
				}
				else
					this._expressTable = value;

			}
        }

		/// <summary>
		/// Gets or sets the source C1ExpressTable component. 
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public C1ExpressTable ExpressTableComponent
        {
			get 
			{ 
				// Qualified names point into another form's container, so this property reports no
				// component for them; this keeps it from serializing a cross-form reference.
				if (this._expressTableName.IndexOf(".") != -1)
					return null;
				return ExpressTable; 
			}
            set { ExpressTable = value; }
        }

        /// <summary>
        /// Gets or sets the source C1ExpressTable component name, including components
        /// residing in other forms.
        /// </summary>
        [C1Description("C1ExpressView.ExpressTableName", "Gets or sets the source C1ExpressTable component name, including components residing in other forms.")]
		[C1Category("Data")]
        [DefaultValue(typeof(string), "")]
        [Editor("C1.Data.Express.Designers.FullTableNameEditor, C1.Data.Design", typeof(UITypeEditor))]
        public string ExpressTableName
        {
            get 
			{ 
			    // this one necesary for undosupport:
				if (DesignMode && 
							this._expressTable != null &&
							this._expressTable.Site != null && 
							this._expressTableName.IndexOf(".") != -1) 
				{
					// The stored qualified name is refreshed from the table's current full name,
					// so a renamed table or an undo does not leave a stale name behind.
					string realname = this._expressTable.FullComponentName;
					if (realname.IndexOf(".") != -1)
						this._expressTableName = realname;
				}

				return this._expressTableName; 
			}
            
            set 
			{ 
				this._expressTableName = value; 

				// Outside the designer the name is only stored; at run time the binding comes from
				// FullTableName when SetupExpressTable runs.
				if (DesignMode && this.Site != null) 
				{
					if (this._expressTableName.Length == 0)
						this.SetTable(null);
					else
						this.ResolveExpressTable();
				}

			} // can be either local, or nsme.name
        } // of ExpressTableName

        /// <summary>
        /// The table name, including container. This is the real table name.
        /// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public string FullTableName
        {
            get 
			{ 
				// default:
				if (!DesignMode || Site == null)
					return _fullTableName; 

				// An already qualified name is returned unchanged. Otherwise the name of the first
				// Form in this host becomes the prefix, so "table1" turns into "Form1.table1".
				if (_expressTableName.IndexOf(".") != -1)
					return _expressTableName;

				string containerName = "";

				IDesignerHost designerHost = Site.GetService(typeof(IDesignerHost)) as IDesignerHost;
				if (designerHost != null)
				{
					IContainer container = designerHost.Container;
					if (container != null)
					{
						for (int i = 0; i < container.Components.Count; i++)
						{
							IComponent comp = container.Components[i];
							if (comp is System.Windows.Forms.Form && comp.Site != null)
							{
								containerName = comp.Site.Name;
								break;
							}
						}
					}
				}

				string name = _expressTableName;
				if (containerName.Length != 0) 
					name = containerName + "." + name;
				return name; 			  
			}
            set 
			{ 
				_fullTableName = value;
			}
			
        }

        /// <summary>
        /// Sets the source DataSet
        /// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override C1DataSet DataSet
        {
            get { return base.DataSet; }
            set { base.DataSet = value; }
        }

        /// <summary>
        /// Gets or sets the source table view name
        /// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override string TableViewName
        {
            get { return base.TableViewName; }
            set { base.TableViewName = value; }
        }

        /// <summary>
        /// Gets or sets the source table name
        /// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override string TableName
        {
            get { return base.TableName; }
            set { base.TableName = value; }
        }

        /// <summary>
        /// Returns the TableView object of current table.
        /// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override C1.Data.SchemaObjects.TableView TableView
        {
            get { return base.TableView; }
        }

        /// <summary>
        /// Gets Table view object described by this object
        /// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override C1.Data.SchemaObjects.Table Table
        {
            get { return base.Table; }
        }

        /// <summary>
        /// Overrides <see cref="C1DataView.UpdatingLeavingRow"/>.
        /// </summary>
        protected override bool UpdatingLeavingRow 
        {
            get 
			{ return this._expressTable != null && this._expressTable.UpdateLeavingRow; }
        }
        
	}
}
