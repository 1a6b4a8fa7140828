using System;
using System.Collections.Generic;
using C1.Data.Express.Designers;
using C1.Data.Express.InternalImpl;
using C1.Data.SchemaObjects;

namespace C1.Data.Express
{
	/// <summary>
	/// Represents a single field in a DataExpress database table.
	/// </summary>
	public class C1ExpressField : Field
	{
		private C1ExpressTable expressTable;
		private string dbTblName = "";
		private string dbFldName = "";
		private string fldName = "";

		/// <summary>
		/// Default constructor.
		/// </summary>
		public C1ExpressField()
		{
			// Lets this field keep a reference to a TableViewField through RefField; ViewField
			// depends on that.
			AllowSetRefField = true;
		}

		/// <summary>
		/// Constructor with an <see cref="C1ExpressTable"/> table argument.
		/// </summary>
		public C1ExpressField(C1ExpressTable table)
		{
			AllowSetRefField = true;
			expressTable = table;
			// Adding to the collection runs OnInsertComplete, which sets the table, creates the
			// view field and makes the name unique.
			expressTable.Fields.Add(this);
		}

		///<summary>
		/// Returns the unique name of a field, or an empty string if none exists.
		///</summary>
		public override string ToString() 
		{
			if(Name != null) return Name;
			return "";
		}

		internal void SetTable(C1ExpressTable table)
		{
			expressTable = table;
		}

		internal void EnsureViewField()
		{
			if(ViewField == null)
			{
				ViewField = new TableViewField(Table.TableView);
				// Gives a unique default name such as ExpressField or ExpressField_1 among the
				// view's fields.
				ViewField.Name = Schema.GetUniqueName(Table.TableView.Fields, ExpressMessages.ExpressFieldPrefix + "_", ExpressMessages.ExpressFieldPrefix);
				fldName = ViewField.Name;
			}
		}

		internal void RemoveViewField()
		{
			int index = Table.TableView.Fields.IndexOf(ViewField);
			// A view field that is already gone is ignored.
			if(index > -1) Table.TableView.Fields.RemoveAt(index); 
		}

		internal void BindViewField(TableViewField viewfld)
		{
			// The old view field is removed from the view before the new one is attached, so the
			// view never holds both.
			RemoveViewField();
			this.ViewField = viewfld;
			fldName = viewfld.Name;
			CompositeTableField comp = viewfld.TableField as CompositeTableField;
			if(comp != null)
			{
				TableViewField src = comp.TableViewField;
				// For composite fields the source table and column come from the underlying view
				// field.
				dbTblName = src.TableView.Name;
				dbFldName = src.TableField.Name;
			}
			else if(viewfld.TableField != null)
			{
				// A plain field has no own table name; the DbTableName getter then falls back to
				// the table's DbTableName.
				dbTblName = "";
				dbFldName = viewfld.TableField.Name;
			}
		}

		/// <summary>
		/// Returns DbTableField corresponding to database table column mapped to this Express field,
		/// or null, if this field is not mapped to database table column at the moment.
		/// </summary>
		internal DbTableField DbField
		{
			get
			{
				DbTableField fld = null;
				// Resolves a composite field through one level to its source DbTableField; any
				// other kind gives null.
				if(ViewField.TableField is CompositeTableField)
				{
					CompositeTableField ctf = ViewField.TableField as CompositeTableField;
					if(ctf.TableViewField != null) fld = ctf.TableViewField.TableField as DbTableField;
				}
				else if(ViewField.TableField is DbTableField) fld = ViewField.TableField as DbTableField;
				return fld;
			}
		}

		/// <summary>
		/// Returns a reference to the <see cref="C1ExpressTable"/> that this express field belongs.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public C1ExpressTable Table
		{
			get {return expressTable;}
		}

		/// <summary>
		/// Gets a value indicating whether this field is bound to a table data.
		/// </summary>
		public override bool Bound
		{
			// Always true: every express field is bound to table data.
			get {return true;}
		}

		internal TableViewField ViewField
		{
			get {return (TableViewField)base.RefField;}
			set {base.RefField = value;}
		}

		/// <summary>
		/// Gets or sets the name of a physical database table mapped to express field.
		/// </summary>
		/// <remarks>
		/// The name can only be set for fields of a composite table; it must be the name of
		/// one of the tables in the composite table, or empty.
		/// </remarks>
		[System.ComponentModel.Browsable(false)]
		public string DbTableName
		{
			get 
			{
				if (Table.IsCompositeTable) return dbTblName;
				else if (DbFieldName.Trim().Length != 0) return Table.DbTableName;
				return "";
			}
			set 
			{
				// Setting the value on non-composite tables is silently ignored.
				if(Table.IsCompositeTable)
				{
					bool tableFound = false;
					CompositeTable cmp = (CompositeTable)Table.TableView.Table;
					for(int i = 0; i < cmp.CompositeTableDef.TableViews.Count; i++)
					{
						if(cmp.CompositeTableDef.TableViews[i].Name == value)
						{
							// Choosing the same table again keeps the current column mapping; a
							// different table clears it.
							if(value != dbTblName)
							{
								dbTblName = value;
								dbFldName = "";
								ViewField.TableField = null;
							}
							tableFound = true;
							break;
						}
					}
					if(!tableFound)
					{
						// Null or empty unbinds the field; any name not found in the composite
						// throws.
						if(DbValueHelper.IsNullOrEmpty(value)) dbTblName = value;
						else throw new Exception(ExpressMessages.InvalidTableNameMessage);
						dbFldName = "";
						ViewField.TableField = null;
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the name of a physical database table field mapped to express field.
		/// </summary>
		/// <remarks>
		/// For fields of a composite table, <see cref="DbTableName"/> needs to be set together with this property.
		///</remarks>
		[System.ComponentModel.Browsable(false)]
		public string DbFieldName
		{
			get {return dbFldName;}
			set
			{
				if(Table.IsCompositeTable)
				{
					// The mapping is cleared first, so a thrown exception below leaves the field
					// unmapped.
					ViewField.TableField = null;	// always reset it
					CompositeTable ct = (CompositeTable)Table.Schema.Tables[Table.SchemaTableName];
					if(ct == null) return;
					for(int i = 0; i < ct.Fields.Count; i++)
					{
						CompositeTableField fld = (CompositeTableField)ct.Fields[i];
						if(fld.TableViewField != null)
						{
							TableViewField viewField = fld.TableViewField;
							// A composite field matches only when both the column name and the
							// current DbTableName agree.
							if(viewField.TableField.Name == value && viewField.TableView.Name == dbTblName) {ViewField.TableField = fld; break;}
						}
					}
					// If no existing composite field matches, one is created for the column of the
					// chosen table.
					if(dbTblName.Length != 0 && ViewField.TableField == null)
					{
						TableView tableView = ct.CompositeTableDef.TableViews[dbTblName];
						if(tableView == null) throw new Exception(ExpressMessages.InvalidDatabaseTableNameMessage);
						// Hidden related fields cannot be mapped, just as unknown columns cannot.
						if(tableView.Fields[value] == null || C1DataSchemaManager.IsHiddenRelatedField(tableView.Fields[value])) throw new Exception(ExpressMessages.InvalidFieldNameMessage);
						CompositeTableField compField = new CompositeTableField(ct);
						// The composite field name is made unique in the composite, e.g. "ID"
						// becomes "ID_1" when "ID" exists.
						compField.Name = Schema.GetUniqueName(ct.Fields, tableView.Fields[value].Name + "_", tableView.Fields[value].Name);
						compField.TableViewField = tableView.Fields[value];
						ViewField.TableField = compField;
					}
					// With no table chosen, a non-empty column name cannot be resolved and throws.
					if (ViewField.TableField == null && !DbValueHelper.IsNullOrEmpty(value)) throw new Exception(ExpressMessages.InvalidFieldNameMessage);
				}
				else 
				{
					Table table = Table.Schema.Tables[Table.SchemaTableName];
					int index = -1;
					// The lookup goes by column name in the schema table; a missing schema table
					// counts as not found.
					if(table != null) index = table.Fields.IndexOf(value);
					if(index > -1) ViewField.TableField = table.Fields[value];
					else 
					{
						if(DbValueHelper.IsNullOrEmpty(value)) ViewField.TableField = null;
						else throw new Exception(ExpressMessages.InvalidFieldNameMessage);
					}
				}
				// Stored only after validation succeeds, so a rejected name leaves the old value.
				dbFldName = value;
			}
		}

		/// <summary>
		/// Gets or sets the unique name of the field
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		public string Name
		{
			get {
				return fldName;
			}
			set
			{
				// Ignored until the field belongs to a table; the collection assigns the name on
				// insert.
				if(expressTable == null) return;

				if(value.Trim().Length == 0) throw new Exception(ExpressMessages.EmptyFieldNameMessage);
				for(int i = 0; i < expressTable.Fields.Count; i++)
				{
					// Names are unique per table, compared trimmed, case-insensitive and
					// culture-invariant; the field's own name does not conflict.
					if(String.Compare(expressTable.Fields[i].Name, value.Trim(), true, System.Globalization.CultureInfo.InvariantCulture) == 0 && expressTable.Fields[i] != this)
						throw new Exception(ExpressMessages.FieldNameNotUniqueMessage);
				}

				// The untrimmed value is stored even though uniqueness was checked on the trimmed
				// one.
				fldName = value;
				ViewField.Name = value;
			}
		}

		/// <summary>
		/// Gets or sets the value indicating whether a field is a primary key.
		/// </summary>
		public override bool PrimaryKey
		{
			get {return base.PrimaryKey;}
			set 
			{
				// Only the mapped table field is changed; with no mapping the value is dropped.
				if(ViewField.TableField != null) ViewField.TableField.PrimaryKey = value;
			}
		}

		/// <summary>
		/// Gets or sets the value indicating whether a field is read-only.
		/// </summary>
		[System.ComponentModel.DefaultValue(false)]
		public override bool ReadOnly
		{
			get {return base.ReadOnly;}
			set 
			{
				base.ReadOnly = value;
				// Kept locally and also pushed to the mapped table field when there is one.
				if(ViewField.TableField != null) ViewField.TableField.ReadOnly = value;
			}
		}

		/// <summary>
		/// Gets or sets the value indicating whether a field is read-only unless it is new.
		/// </summary>
		[System.ComponentModel.DefaultValue(false)]
		public override bool ReadOnlyUnlessNew
		{
			get {return base.ReadOnlyUnlessNew;}
			set 
			{
				base.ReadOnlyUnlessNew = value;
				if(ViewField.TableField != null) ViewField.TableField.ReadOnlyUnlessNew = value;
			}
		}

		/// <summary>
		/// Gets or sets the value indicating whether the data source (external)
		/// of a data entity (row) is read-only. 
		/// </summary>
		[System.ComponentModel.DefaultValue(false)]
		public bool DataSourceReadOnly
		{
			get 
			{
				DbTableField field = DbField;
				// Unmapped fields report false.
				return field != null && field.DataSourceReadOnly;
			}
			set 
			{
				DbTableField field = DbField;
				if(field != null) field.DataSourceReadOnly = value;
			}
		}

		/// <summary>
		/// Gets or sets the value indicating whether an end-user can update field in 
		/// this data entity (row).
		/// </summary>
		[System.ComponentModel.DefaultValue(false)]
		public override bool UserReadOnly
		{
			get {return base.UserReadOnly;}
			set 
			{
				base.UserReadOnly = value;
				if(ViewField.TableField != null) ViewField.TableField.UserReadOnly = value;
			}
		}

		/// <summary>
		/// Specifies the value of the field when new data record is created.
		/// </summary>
		/// <seealso cref="AutoIncrementSeed"/>
		/// <seealso cref="AutoIncrementStep"/>
		/// <seealso cref="AutoIncrementSequenceName"/>
		public override C1.Data.SchemaObjects.AutoIncrementEnum AutoIncrement
		{
			// The getter reads the view field, while the setter writes to the database field, so
			// an unmapped field ignores writes.
			get {return this.ViewField.AutoIncrement;}
			set
			{
				DbTableField field = DbField;
				if(field != null) field.AutoIncrement = value;
			}
		}
		
		/// <summary>
		/// Specifies start value for auto-increment field.
		/// </summary>
		/// <seealso cref="AutoIncrement"/>
		/// <seealso cref="AutoIncrementStep"/>
		/// <seealso cref="AutoIncrementSequenceName"/>
		public override long AutoIncrementSeed
		{
			get {return this.ViewField.AutoIncrementSeed;}
			set
			{
				DbTableField field = DbField;
				if(field != null) field.AutoIncrementSeed = value;
			}
		}

		/// <summary>
		/// Gets or sets the generator (sequence) name used by an auto-increment field.
		/// </summary>
		public override string AutoIncrementSequenceName
		{
			get {return this.ViewField.AutoIncrementSequenceName;}
			set
			{
				DbTableField field = DbField;
				if(field != null) field.AutoIncrementSequenceName = value;
			}
		}

		/// <summary>
		/// Gets or sets the generator step used by an auto-increment field.
		/// </summary>
		public override long AutoIncrementStep
		{
			get {return this.ViewField.AutoIncrementStep;}
			set
			{
				DbTableField field = DbField;
				if(field != null) field.AutoIncrementStep = value;
			}
		}

		/// <summary>
		/// Gets or sets the value that specifies if the field can contain
		/// a unique value.
		/// </summary>
		public override bool Unique
		{
			get {return this.ViewField.Unique;}
			set
			{
				DbTableField field = DbField;
				if(field != null) field.Unique = value;
			}
		}

		/// <summary>
		/// Gets or sets the fields length. 
		/// </summary>
		public override int MaxLength
		{
			get {return this.ViewField.MaxLength;}
			set
			{
				DbTableField field = DbField;
				if(field != null) field.MaxLength = value;
			}
		}

		/// <summary>
		/// Gets or sets the total number of digits that the field may contain.
		/// </summary>
		public override byte Precision
		{
			get {return this.ViewField.Precision;}
			set
			{
				DbTableField field = DbField;
				if(field != null) field.Precision = value;
			}
		}

		/// <summary>
		/// Gets or sets the number of digits to the right of the decimal 
		///	point, for numeric fields in DBMS that support such data types.
		/// </summary>
		public override byte Scale
		{
			get {return this.ViewField.Scale;}
			set
			{
				DbTableField field = DbField;
				if(field != null) field.Scale = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the native value of physical database parameter mapped to this
		/// express field.
		/// </summary>
		[System.ComponentModel.TypeConverter(typeof(C1.Data.Designer.FieldNativeDBTypeConverter))]
		public override int NativeDbType
		{
			get 
			{
				DbTableField field = DbField;
				// Unmapped fields keep their native type on the view field instead of losing it.
				return field != null ? field.NativeDbType : this.ViewField.NativeDbType;
			}
			set 
			{
				DbTableField field = DbField;
				if(field != null) field.NativeDbType = value;
				else this.ViewField.NativeDbType = value;
			}
		}
		
		
		/// <summary>
		/// Gets or sets the value indicating whether to ignore the express field
		/// during an UPDATE query.
		/// </summary>
		/// <seealso cref="UpdateLocate"/>
		/// <seealso cref="UpdateRefresh"/>
		/// <seealso cref="UpdateSet"/>
		[System.ComponentModel.DefaultValue(false)]
		public bool UpdateIgnore
		{
			// Without a database field these report the declared defaults: false for Ignore, true
			// for Locate and Refresh, IfModified for Set.
			get {return this.DbField != null && this.DbField.UpdateIgnore;}
			set
			{
				DbTableField field = DbField;
				if(field != null) field.UpdateIgnore = value;
			}
		}

		/// <summary>
		/// Gets or sets the value indicating if the express field will be used to locate 
		/// a transaction entity during UPDATE query.
		/// </summary>
		/// <seealso cref="UpdateIgnore"/>
		/// <seealso cref="UpdateRefresh"/>
		/// <seealso cref="UpdateSet"/>
		[System.ComponentModel.DefaultValue(true)]
		public bool UpdateLocate
		{
			get {return this.DbField == null || this.DbField.UpdateLocate;}
			set
			{
				DbTableField field = DbField;
				if(field != null) field.UpdateLocate = value;
			}
		}

		/// <summary>
		/// Gets or sets the value indicating whether to refresh this field 
		/// after an UPDATE statement.
		/// </summary>
		/// <seealso cref="UpdateIgnore"/>
		/// <seealso cref="UpdateLocate"/>
		/// <seealso cref="UpdateSet"/>
		[System.ComponentModel.DefaultValue(true)]
		public bool UpdateRefresh
		{
			get {return this.DbField == null || this.DbField.UpdateRefresh;}
			set
			{
				DbTableField field = DbField;
				if(field != null) field.UpdateRefresh = value;
			}
		}

		/// <summary>
		/// Gets or sets the value indicating when the field value is set
		///	in an UPDATE query.
		/// </summary>
		/// <seealso cref="UpdateIgnore"/>
		/// <seealso cref="UpdateLocate"/>
		/// <seealso cref="UpdateRefresh"/>
		[System.ComponentModel.DefaultValue(FieldUpdateSetModeEnum.IfModified)]
		public FieldUpdateSetModeEnum UpdateSet
		{
			get {return this.DbField == null ? FieldUpdateSetModeEnum.IfModified : this.DbField.UpdateSet;}
			set 
			{
				DbTableField field = DbField;
				if(field != null) field.UpdateSet = value;
			}
		}

		/// <summary>
		/// Gets or sets the Express Field Type ('generic database engine-neutral' type).
		/// </summary>
		///<seealso cref="NativeDbType"/>
		///<seealso cref="Scale"/>
		///<seealso cref="Precision"/>
		///<seealso cref="MaxLength"/>
		[System.ComponentModel.Editor("C1.Data.Express.Designers.C1ExpressFieldTypeEditor, C1.Data.Design", typeof(System.Drawing.Design.UITypeEditor))]
		public new string DataType
		{
			get {return base.DataType;}
			set {base.DataType = value;}
		}

		/// <summary>
		/// Gets <see cref="Connection"/> type object to communicate to the database
		/// for the table field mapped to this express field.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public Connection Connection
		{
			get
			{
				// Null while the field is not mapped to any table field.
				if(this.ViewField.TableField == null) return null;
				return ViewField.TableField.Connection;
			}
		}
	}


	/// <summary>
	/// Represents the collection of <see cref="C1ExpressField"/> objects.
	/// </summary>
	/// <remarks>Provides access to the collection members by index or by name.</remarks>
	public class C1ExpressFieldCollection : System.Collections.CollectionBase
	{
		private C1ExpressTable expressTable;
		internal C1ExpressFieldCollection(C1ExpressTable table) 
		{
			expressTable = table;
		}

		/// <summary>
		/// Adds an C1ExpressField to the collection.
		/// </summary>
		/// <param name="field">Field to add.</param>
		public void Add(C1ExpressField field) 
		{
			List.Add(field);
		}

		/// <summary>
		/// Inserts a C1ExpressField into the collection at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index at which value should be inserted.</param>
		/// <param name="field">Field to insert.</param>
		public void Insert(int index, C1ExpressField field) 
		{
			List.Insert(index, field);
		}

		/// <summary>
		/// Returns the zero-based index of the specified <see cref="C1ExpressField"/> in the collection.
		/// </summary>
		/// <returns>-1 if field is not found.</returns>
		/// <param name="field">Field to find.</param>
		public int IndexOf(C1ExpressField field) 
		{
			return List.IndexOf(field);
		}
		/// <summary>
		/// Returns the zero-based index of the specified <see cref="C1ExpressField"/> in the collection.
		/// </summary>
		/// <returns>-1 if field is not found.</returns>
		/// <param name="name">Field name</param>
		public int IndexOf(string name)
		{
			for(int i = 0; i < base.Count; i++)
			{
				if(String.Compare(this[i].Name,name,true,System.Globalization.CultureInfo.InvariantCulture) == 0) return i;
			}
			return -1;
		}

		/// <summary>
		/// Removes the field at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index of the item to remove.</param>
		public void RemoveAt(int index) 
		{
			// Removing the only primary key field of the table throws and leaves the collection
			// unchanged.
			if(C1ExpressServices.IsTheOnlyPrimary(this[index])) throw new Exception(ExpressMessages.PrimaryKeyDeleteNotAllowedMessage);
			List.RemoveAt(index);
		}

		/// <summary>
		/// Removes the specified <see cref="C1ExpressField"/> from the collection.
		/// </summary>
		/// <param name="field">Field to remove.</param>
		public void Remove(C1ExpressField field) 
		{
			// Same primary-key rule as RemoveAt.
			if(C1ExpressServices.IsTheOnlyPrimary(field)) throw new Exception(ExpressMessages.PrimaryKeyDeleteNotAllowedMessage);
			List.Remove(field);
		}

		/// <summary>
		/// Copies all C1ExpressFields in the collection into an array.
		/// </summary>
		/// <param name="array">Array to copy C1ExpressField references into.</param>
		/// <param name="index">Zero-based index at which member copying should begin.</param>
		public void CopyTo(C1ExpressField[] array, int index) 
		{
			List.CopyTo(array, index);
		}

		/// <summary>
		/// Returns a Boolean value indicating whether the specified C1ExpressField is found in collection.
		/// </summary>
		/// <returns>True if field found, False otherwise.</returns>
		/// <param name="field">Field to find.</param>
		public bool Contains(C1ExpressField field) 
		{
			// Matches by reference; IndexOf(string) matches by name instead.
			return IndexOf(field) >= 0;
		}

		/// <summary>
		/// Provides additional processing after an element is inserted into the C1ExpressField collection 
		/// instance.
		/// </summary>
		/// <param name="index">The zero-based index at an element was inserted into the collection.</param>
		/// <param name="value">Element value (C1ExpressField object).</param>
		protected override void OnInsertComplete(int index, object value) 
		{
			C1ExpressField field = (C1ExpressField)value;
			// Ownership is set before EnsureViewField, which needs the table's view.
			field.SetTable(expressTable);
			field.EnsureViewField();
			string baseName = ExpressMessages.ExpressFieldPrefix;
			// A field added without a name gets ExpressField as its base, e.g. ExpressField_2.
			if(field.Name.Length != 0) baseName = field.Name;
			// make sure the field has correct name
			field.Name = Schema.GetUniqueName(this, baseName + "_", baseName, field);
		}

		/// <summary>
		/// Provides additional processing when an element is removed from the <see cref="C1ExpressField"/> collection.
		/// </summary>
		/// <param name="index">The zero-based index of the removed element.</param>
		/// <param name="value">Element value (C1ExpressField object).</param>
		protected override void OnRemoveComplete(int index, object value) 
		{
			C1ExpressField field = (C1ExpressField)value;
			// Keeps the table view in step, so removed express fields leave no view field behind.
			field.RemoveViewField();
		}

		/// <summary>
		/// Indexer. Returns a C1ExpressField at the specified index.
		/// </summary>
		public C1ExpressField this[int index] {get {return (C1ExpressField)List[index];}}

		/// <summary>
		/// Indexer. Returns the C1ExpressField with the specified name.
		/// </summary>
		public C1ExpressField this[string name] 
		{
			get 
			{
				int index = IndexOf(name);
				// An unknown name returns null instead of throwing.
				if(index==-1) return null;
				else return this[index];
			}
		}

		/// <summary>
		/// Gets a reference to the C1ExpressTable that this collection belongs.
		/// </summary>
		public C1ExpressTable Table {get {return expressTable;}}
	}
}
