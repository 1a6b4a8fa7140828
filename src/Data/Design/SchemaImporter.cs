/*
 * Reads tables, columns, primary keys and foreign keys from a database into a private DataSet,
 * then turns the tables the caller picks into DbTable objects, with SimpleRelation objects between
 * them, inside a Schema. A caller builds the importer for one connection type and calls an Open
 * overload. Open selects a reader for OLE DB, SQL Server, Oracle or BDP, which fills
 * _internalDataSet and _foreignKeysInfo. The caller then fills SelectedTables and calls Import.
 * Each reader writes column facts as ExtendedProperties keys such as NativeDbType, MaxLength,
 * Precision, Scale, Nullable, ReadOnly and RowIdentity, and AssignFieldProperties later copies
 * them onto DbTableField objects. Static helpers refresh the fields of one existing DbTable from a
 * query's schema table and list stored procedure names.
 */
#region Using directives

using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Reflection;

using C1.Data.SchemaObjects;
using C1.Data;

#endregion

namespace C1.Data.Design
{
	/// <exclude/>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class SchemaImporter
	{
		/// <summary>
		/// The table-type options are built here from the connection type, so ImportEntity gives
		/// its answers even before any Open call.
		/// </summary>
		public SchemaImporter(Schema schema, ConnectionTypeEnum connectionType)
		{
			_connectionType = connectionType;
			_schema = schema;
			_tables = new StringCollection();
			_selectedTables = new StringCollection();
			// The DataSet only holds metadata. Each DataTable has columns but no rows, and its
			// ExtendedProperties carry the facts that the readers collect.
			_internalDataSet = new DataSet("internalUseOnly");
			_internalDataSet.Locale = System.Globalization.CultureInfo.CurrentCulture;
			// For SQL Server, index 1 of this list is the second "TABLE" option. GetTablesSQL
			// reads that index to choose between its two strategies.
			_tableTypes.InitializeTableTypes(connectionType);
		}

		private Schema _schema;
		/// <summary>
		/// Rebuilt from _internalDataSet on every read of Tables.
		/// </summary>
		private StringCollection _tables;
		/// <summary>
		/// Filled by the caller with DataSet table names before Import. Import indexes
		/// _internalDataSet.Tables with each name, so every entry must name a table that an Open
		/// call loaded.
		/// </summary>
		private StringCollection _selectedTables;
		private string _userId;
		private ConnectionTypeEnum _connectionType;
		private string _connectionString;
		private string _password;
		private DataSet _internalDataSet;
		/// <summary>
		/// Maps a relation name to a RelationInfo. The readers add to it and Import reads it. Open
		/// never clears it, so entries stay across Open calls on the same importer.
		/// </summary>
		private Hashtable _foreignKeysInfo = new Hashtable();
		/// <summary>
		/// Rebuilt from _internalDataSet on every read of ImportedTablesInfo.
		/// </summary>
		private ArrayList _importedTablesInfo = new ArrayList();
		private SchemaImporter.TableTypeOptionCollection _tableTypes = new SchemaImporter.TableTypeOptionCollection();
		/// <summary>
		/// Holds the DbTables created by the last Import call. FormatTablePositions walks this
		/// list.
		/// </summary>
		private ArrayList _importedTables = new ArrayList();
		/// <summary>
		/// Assigned to every DbTable that Import creates. The Open overloads do not use it; they
		/// open their own connections from a connection string.
		/// </summary>
		private Connection _connection = null;

		/// <exclude/>
		public string ConnectionString
		{
			get
			{
				return _connectionString;
			}
			set
			{
				_connectionString = value;
			}
		}

		/// <exclude/>
		public string UserId
		{
			get
			{
				return _userId;
			}
			set
			{
				_userId = value;
			}
		}

		/// <exclude/>
		public DataSet InternalDataSet
		{
			get
			{
				return _internalDataSet;
			}
		}

		/// <exclude/>
		public string Password
		{
			get
			{
				return _password;
			}
			set
			{
				_password = value;
			}
		}

		/// <exclude/>
		public void Open(string connStrText)
		{
			// Full import: columns, keys and relations are read, with no table filter.
			this.Open(connStrText, false, null);
		}

		/// <exclude/>
		public void Open(string connStrText, bool tableNamesOnly, ArrayList onlyTheseTables)
		{
			// tableNamesOnly true loads only table names, with no columns, keys or relations, and
			// it also bypasses onlyTheseTables. A non-null onlyTheseTables restricts the loaded
			// tables to those names and skips relation discovery.
			Connection conn;
			switch (_connectionType)
			{
				case ConnectionTypeEnum.SQLConnection:
					conn = new C1SqlServerConnection();
					break;
				case ConnectionTypeEnum.OracleConnection:
					conn = new C1OracleConnection();
					break;
				case ConnectionTypeEnum.MSOracleConnection:
					conn = new C1MSOracleConnection();
					break;
				case ConnectionTypeEnum.BorDPConnection:
					conn = new C1BorlandDPConnection();
					break;
				case ConnectionTypeEnum.CustomConnection:
					conn = new C1CustomConnection();
					break;
				default:
					conn = new C1OleDbConnection();
					break;
			}
			conn.ConnectionString = connStrText;
			// The default SQL settings are applied before Open so that the reader runs against a
			// connection that is already configured.
			conn.SetDefaultSqlSettings();
			conn.Open();
			// The wrapper connection is closed and disposed even when a reader throws. The SQL
			// Server and Oracle readers also close and dispose the provider connection themselves,
			// before this finally block runs.
			try
			{
				switch (_connectionType)
				{
					case ConnectionTypeEnum.SQLConnection:
						GetTablesSQL(conn, tableNamesOnly, onlyTheseTables);
						break;
					case ConnectionTypeEnum.OracleConnection:
					case ConnectionTypeEnum.MSOracleConnection:
						GetTablesOracle(conn, tableNamesOnly, onlyTheseTables);
						break;
					case ConnectionTypeEnum.BorDPConnection:
						GetTablesBDP(conn, tableNamesOnly, onlyTheseTables);
						break;
					// A custom connection reads nothing, so the DataSet stays as it was and no
					// tables are offered.
					case ConnectionTypeEnum.CustomConnection:
						break;
					default:
						GetTablesOleDb(conn, tableNamesOnly, onlyTheseTables);
						break;
				}
			}
			finally
			{
				conn.Close();
				conn.Dispose();
			}
		}

		/// <exclude/>
		public void Open(ref string connStr, int connTimeout)
		{
			// The upper-case copy is only used to look for keys that are already present. It is
			// taken once, so keys appended below do not affect the later checks.
			string upperConnText = connStr.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			// Two strings are built side by side: connStringToOpen gets the real password, while
			// connStr (returned through ref) gets asterisks. Example: "Data Source=x" with user
			// "u1", password "abc" and timeout 15 opens "Data Source=x;User
			// ID=u1;Password=abc;Connection Timeout=15" and hands back "Data Source=x;User
			// ID=u1;Password=***;Connection Timeout=15".
			string connStringToOpen = connStr;

			// Append userId/password when the user specified them in the dialog
			if (_userId != null && _userId.Length != 0)
			{
				// BDP connection strings use a "username=" key, and every other provider uses
				// "User ID=". The user is appended only when the string has no such key yet.
				if (_connectionType == ConnectionTypeEnum.BorDPConnection)
				{
					if (upperConnText.IndexOf("USERNAME=") == -1)
					{
						connStringToOpen += ";username=" + _userId;
						connStr += ";username=" + _userId;
					}
				}
				else
				{
					if (upperConnText.IndexOf("USER ID=") == -1)
					{
						connStringToOpen += ";User ID=" + _userId;
						connStr += ";User ID=" + _userId;
					}
				}
			}
			// The password is added only when the string has no PASSWORD= key and a non-empty
			// password is set. The masked copy gets one asterisk per character, so its length
			// still matches.
			if (upperConnText.IndexOf("PASSWORD=") == -1 && _password != null && _password.Length != 0)
			{
				connStringToOpen += ";Password=" + _password;
				connStr += ";Password=";
				for (int i = 0; i < _password.Length; i++)
				{
					connStr += "*";
				}
			}
			// A negative connTimeout means leave the timeout alone. Zero or more is appended,
			// formatted with the invariant culture.
			if (upperConnText.IndexOf("CONNECTION TIMEOUT=") == -1 && connTimeout >= 0)
			{
				connStringToOpen += ";Connection Timeout=" + connTimeout.ToString(System.Globalization.CultureInfo.InvariantCulture);
				connStr += ";Connection Timeout=" + connTimeout.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}

			// Delegates to the full-import overload with the unmasked string.
			this.Open(connStringToOpen);
		}

		/// <exclude/>
		public StringCollection Tables
		{
			get
			{
				// The same collection instance is cleared and refilled each time. A reference kept
				// from an earlier read therefore sees the new contents.
				_tables.Clear();
				for (int i = 0; i < _internalDataSet.Tables.Count; i++)
				{
					_tables.Add(_internalDataSet.Tables[i].TableName);
				}
				return _tables;
			}
		}

		/// <exclude/>
		public StringCollection SelectedTables
		{
			get
			{
				return _selectedTables;
			}
		}

		/// <exclude/>
		public ArrayList ImportedTablesInfo
		{
			get
			{
				// Refilled on each read. The published name comes from the PublishedName extended
				// property, which only the SQL Server accessible-tables reader and the BDP reader
				// set. Otherwise it falls back to the DataTable name.
				_importedTablesInfo.Clear();
				for (int i = 0; i < _internalDataSet.Tables.Count; i++)
				{
					DataTable dt = _internalDataSet.Tables[i];
					string publishedName = dt.TableName;
					if (dt.ExtendedProperties.Contains("PublishedName"))
					{
						publishedName = (string)dt.ExtendedProperties["PublishedName"];
					}
					_importedTablesInfo.Add(new SchemaImporter.ImportedTableInfo(publishedName, _internalDataSet.Tables[i].TableName));
				}
				return _importedTablesInfo;
			}
		}

		private bool ImportEntity(string type)
		{
			// System tables and views, and the ACCESS TABLE type, are rejected whatever the
			// options say.
			if (type == "SYSTEM TABLE" || type == "SYSTEM VIEW" || type == "ACCESS TABLE") return false;

			// The first option whose TableTypeName matches wins. For SQL Server, index 0 and index
			// 1 both hold "TABLE", so "TABLE" is always judged by index 0.
			int i = _tableTypes.IndexOfTableType(type);
			if (i == -1)
			{
				// "LINK" has no option of its own but is still accepted. Example with the OLE DB
				// defaults: "TABLE" gives true, "VIEW" gives false, "LINK" gives true and
				// "SYNONYM" gives false.
				if (type == "LINK")
				{
					return true;
				}
				return false;
			}
			else
			{
				// Otherwise the answer is whatever the user checked for that option.
				return _tableTypes[i].IsImported;
			}
		}

		/// <exclude/>
		public Connection Connection
		{
			get
			{
				return _connection;
			}
			set
			{
				_connection = value;
			}
		}

		/// <exclude/>
		public void Import(bool createRelationships)
		{
			// Only the tables from this call remain afterwards, but earlier tables stay in
			// _schema.
			_importedTables.Clear();
			for (int i = 0; i < _selectedTables.Count; i++)
			{
				DbTable table = new DbTable(_schema, null);
				// The DbTable's Name is made unique among the schema's tables. DbTableName keeps
				// the DataSet name unless an extended property overrides it.
				table.Name = Schema.GetUniqueName(_schema.Tables, _selectedTables[i] + "_", _selectedTables[i], null);
				table.DbTableName = _selectedTables[i];
				table.Connection = _connection;
				// The readers do not set ReadOnly in the code shown. When present, it must be a
				// boxed bool.
				if (_internalDataSet.Tables[_selectedTables[i]].ExtendedProperties.Contains("ReadOnly"))
				{
					table.ReadOnly = (bool)_internalDataSet.Tables[_selectedTables[i]].ExtendedProperties["ReadOnly"];
				}
				// The SQL Server accessible-tables reader and the BDP reader store the owner- or
				// schema-qualified name here. With it, the DbTable addresses the real database
				// object even though the DataSet uses a short name.
				if (_internalDataSet.Tables[_selectedTables[i]].ExtendedProperties.Contains("DbTableName"))
				{
					table.DbTableName = (string)_internalDataSet.Tables[_selectedTables[i]].ExtendedProperties["DbTableName"];
				}
				// Columns are copied from the matching DataTable, which is found by either its
				// TableName or its DbTableName property.
				this.ImportTableStructure(table, _selectedTables[i]);
				_importedTables.Add(table);
			}

			// A stored relation becomes a SimpleRelation only when both its parent and its child
			// are among the tables just imported. Names are compared case-insensitively against
			// DbTableName.
			if (createRelationships)
			{
				foreach (RelationInfo info in _foreignKeysInfo.Values)
				{
					bool parentFound = false;
					bool childFound = false;
					foreach (DbTable item in _importedTables)
					{
						// RelationInfo table names hold DataTable names. They match here because
						// DbTableName defaults to that name, unless a reader stored a qualified
						// DbTableName, as the SQL Server accessible-tables reader also does for
						// the relation's names.
						string importedName = item.DbTableName;
						if (string.Compare(importedName, info.parentTableName, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
							parentFound = true;
						if (string.Compare(importedName, info.childTableName, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
							childFound = true;
						// The scan stops as soon as both ends have been seen.
						if (parentFound) if (childFound) break;
					}

					if (parentFound)
					{
						if (childFound)
						{
							SimpleRelation relation = new SimpleRelation(_schema);

							// try to find out the table object in collected tables and the structure created at the Import step
							// ATTENTION! Assumed bijection between tables and table names
							for (int i = 0; i < _schema.Tables.Count; i++)
							{
								// CompositeTable entries are skipped and all other tables are cast
								// to DbTable. The loop does not break, so when several tables
								// share a DbTableName, the last one in _schema.Tables becomes the
								// parent or child.
								if (!(_schema.Tables[i] is CompositeTable))
								{
									DbTable t = (DbTable)_schema.Tables[i];
									if (string.Compare(t.DbTableName, info.parentTableName, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
									{
										relation.Parent = t;
									}
									if (string.Compare(t.DbTableName, info.childTableName, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
									{
										relation.Child = t;
									}
								}
							}

							// create name
							string relationName = "";
							// The name is "Parent - Child" from the schema-level names, for
							// example "Orders - Details", or the single name when only one end was
							// set. It is then made unique among the schema's relations.
							if (relation.Parent != null)
							{
								relationName = relation.Parent.Name;
							}

							if (relation.Child != null)
							{
								if (relationName.Length != 0)
								{
									relationName = relationName + " - " + relation.Child.Name;
								}
								else
								{
									relationName = relation.Child.Name;
								}
							}
							relation.Name = Schema.GetUniqueName(_schema.Relations, relationName + "_", relationName);

							// create join condition
							for (int j = 0; j < info.parentFieldNames.Count && j < info.childFieldNames.Count; j++)
							{
								// One JoinCondition is created for each index that both lists
								// hold. Example: parent fields [A, B] and child fields [X] give
								// one join, A to X. Field names must match the DbTable fields
								// created by ImportTableStructure.
								JoinCondition join = new JoinCondition(relation.Joins);
								string parentFieldName = info.parentFieldNames[j];
								string childFieldName = info.childFieldNames[j];
								join.ParentField = relation.Parent.Fields[parentFieldName];
								join.ChildField = relation.Child.Fields[childFieldName];
							}
						}
					}
				}
			}
		}

		/// <exclude/>
		public void ImportTableStructure(DbTable table, string tableName)
		{
			// Only the first DataTable that matches tableName, by TableName or DbTableName and
			// case-insensitively, is used. Calling this on a table that already has fields adds
			// only the missing columns.
			for (int tblCount = 0; tblCount < _internalDataSet.Tables.Count; tblCount++)
			{
				DataTable rStrucTbl = _internalDataSet.Tables[tblCount];
				// Comparing with DbTableName too lets a caller pass either the short DataSet name
				// or the qualified database name.
				bool tblMatches = (string.Compare(rStrucTbl.TableName, tableName, true, System.Globalization.CultureInfo.InvariantCulture) == 0);
				bool tblMatches2 = false;
				if (rStrucTbl.ExtendedProperties.Contains("DbTableName"))
				{
					tblMatches2 = (string.Compare((string)rStrucTbl.ExtendedProperties["DbTableName"], tableName, true, System.Globalization.CultureInfo.InvariantCulture) == 0);
				}
				if (tblMatches || tblMatches2)
				{
					for (int colCount = 0; colCount < rStrucTbl.Columns.Count; colCount++)
					{
						DataColumn c = rStrucTbl.Columns[colCount];
						bool alreadyExists = false;
						// A column counts as existing when a field's DbFieldName equals the column
						// name, ignoring case. Such a column is left untouched, so a second call
						// adds no duplicates.
						for (int i = 0; i < table.Fields.Count; i++)
						{
							DbTableField f1 = (DbTableField)table.Fields[i];
							if (string.Compare(f1.DbFieldName, c.ColumnName, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
							{
								alreadyExists = true;
								break;
							}
						}

						if (!alreadyExists)
						{
							DbTableField field = new DbTableField(table);
							AssignFieldProperties(field, c);
							// On SQL Server, fields whose native type is NText, Text or Image get
							// UpdateLocate off, which keeps them out of the locate condition.
							if (_connectionType == ConnectionTypeEnum.SQLConnection)
							{
								if (field.NativeDbType == (int)SqlDbType.NText || field.NativeDbType == (int)SqlDbType.Text || field.NativeDbType == (int)SqlDbType.Image)
								{
									// Memos cannot be a key for relation....
									field.UpdateLocate = false;
								}
							}
							// The field name is made unique within the table. Columns whose names
							// differ only by case therefore do not collide.
							field.Name = Schema.GetUniqueName(table.Fields, field.Name + "_", field.Name, field);
						}
					}
					// Stops after the first matching table, so a later DataTable with the same
					// name is never merged in.
					break; //break because found table
				}
			}
		}

		/// <exclude/>
		public static void AssignFieldProperties(DbTableField f, DataColumn dataColumn)
		{
			// Name and DbFieldName both start as the column name, and the caller may rename the
			// field afterwards. The column must belong to a DataTable, because the primary-key
			// test reads dataColumn.Table.
			f.Name = dataColumn.ColumnName;
			f.DbFieldName = dataColumn.ColumnName;
			f.Type = dataColumn.DataType;
			// Each key is unboxed with a fixed type: NativeDbType, MaxLength and the key test as
			// int, Precision and Scale as byte, Nullable as bool. A reader that stores another
			// boxed type makes the cast throw.
			if (dataColumn.ExtendedProperties.ContainsKey("NativeDbType"))
			{
				f.NativeDbType = (int)dataColumn.ExtendedProperties["NativeDbType"];
			}

			// The field is a key part when the column is in the DataTable's PrimaryKey array. The
			// readers build that array one column at a time.
			int idx = Array.IndexOf(dataColumn.Table.PrimaryKey, dataColumn);
			f.PrimaryKey = idx > -1;

			// ReadOnly or RowIdentity both make the field read-only at the source and exclude it
			// from UPDATE SET. RowIdentity also marks it auto-incremented on insert.
			if (dataColumn.ExtendedProperties.ContainsKey("ReadOnly") || dataColumn.ExtendedProperties.ContainsKey("RowIdentity"))
			{
				f.DataSourceReadOnly = true;
				f.UpdateSet = FieldUpdateSetModeEnum.No;
			}
			if (dataColumn.ExtendedProperties.ContainsKey("RowIdentity"))
			{
				f.AutoIncrement = AutoIncrementEnum.OnInsert;
			}
			// A key that is absent leaves the field's current value alone, so a new field keeps
			// its defaults.
			if (dataColumn.ExtendedProperties.ContainsKey("Precision"))
			{
				f.Precision = (byte)dataColumn.ExtendedProperties["Precision"];
			}
			if (dataColumn.ExtendedProperties.ContainsKey("Scale"))
			{
				f.Scale = (byte)dataColumn.ExtendedProperties["Scale"];
			}
			if (dataColumn.ExtendedProperties.ContainsKey("MaxLength"))
			{
				f.MaxLength = (int)dataColumn.ExtendedProperties["MaxLength"];
			}
			if (dataColumn.ExtendedProperties.ContainsKey("Nullable"))
			{
				f.AllowDbNull = (bool)dataColumn.ExtendedProperties["Nullable"];
			}
			if (dataColumn.ExtendedProperties.ContainsKey("DefaultValue"))
			{
				f.DefaultValueString = dataColumn.ExtendedProperties["DefaultValue"].ToString();
			}
		}

		/// <exclude/>
		public static object GetColumnProperty(DataColumn dataColumn, string memberName)
		{
			// This returns the value that AssignFieldProperties would assign for one member name,
			// or null when the member name is unknown or the needed extended property is missing.
			if (memberName == "DbFieldName")
			{
				return dataColumn.ColumnName;
			}
			else
				if (memberName == "Type")
			{
				return dataColumn.DataType;
			}
			else
				if (memberName == "NativeDbType")
			{
				// Example: a column with no NativeDbType property falls through every branch and
				// returns null, not zero.
				if (dataColumn.ExtendedProperties.ContainsKey("NativeDbType"))
				{
					return (int)dataColumn.ExtendedProperties["NativeDbType"];
				}
			}
			else
				if (memberName == "PrimaryKey")
			{
				// Returns a boxed bool, true when the column is part of the DataTable's
				// PrimaryKey.
				int idx = Array.IndexOf(dataColumn.Table.PrimaryKey, dataColumn);
				return idx > -1;
			}
			else
				if (memberName == "DataSourceReadOnly")
			{
				// This returns true or null, but never false, so a caller has to treat null as
				// "not read-only".
				if (dataColumn.ExtendedProperties.ContainsKey("ReadOnly") || dataColumn.ExtendedProperties.ContainsKey("RowIdentity"))
				{
					return true;
				}
			}
			else
				if (memberName == "AutoIncrement")
			{
				if (dataColumn.ExtendedProperties.ContainsKey("RowIdentity"))
				{
					return AutoIncrementEnum.OnInsert;
				}
			}
			else
				if (memberName == "Precision")
			{
				if (dataColumn.ExtendedProperties.ContainsKey("Precision"))
				{
					return (byte)dataColumn.ExtendedProperties["Precision"];
				}
			}
			else
				if (memberName == "Scale")
			{
				if (dataColumn.ExtendedProperties.ContainsKey("Scale"))
				{
					return (byte)dataColumn.ExtendedProperties["Scale"];
				}
			}
			else
				if (memberName == "MaxLength")
			{
				if (dataColumn.ExtendedProperties.ContainsKey("MaxLength"))
				{
					return (int)dataColumn.ExtendedProperties["MaxLength"];
				}
			}
			else
				if (memberName == "AllowDbNull")
			{
				if (dataColumn.ExtendedProperties.ContainsKey("Nullable"))
				{
					return (bool)dataColumn.ExtendedProperties["Nullable"];
				}
			}
			else
				if (memberName == "DefaultValue")
			{
				if (dataColumn.ExtendedProperties.ContainsKey("DefaultValue"))
				{
					return dataColumn.ExtendedProperties["DefaultValue"].ToString();
				}
			}
			else
				if (memberName == "Unique")
			{
				return dataColumn.Unique;
			}

			// The shared fallback for unknown members and for members whose property is absent.
			return null;
		}



		/// <exclude/>
		public static void AssignFieldProperties(DbTableField f, DataRow row)
		{
			// set name
			f.Name = (string)row["ColumnName"];
			// The row is one row of a GetSchemaTable result. Every other column of that table is
			// optional and is read only when it exists and holds a value.
			f.DbFieldName = f.Name;
			// set type
			f.Type = (Type)row["DataType"];
			// ProviderType becomes NativeDbType. Convert is used because providers box this number
			// in different integer types.
			if (row.Table.Columns.IndexOf("ProviderType") > -1 && !DbValueHelper.IsNullOrEmpty(row["ProviderType"]))
			{
				f.NativeDbType = Convert.ToInt32(row["ProviderType"], System.Globalization.CultureInfo.InvariantCulture);
			}

			// PrimaryKey is reset first, then set to true when either IsKey or IsKeyColumn is
			// true. Both columns are checked because providers report the key under different
			// names.
			f.PrimaryKey = false;
			if (row.Table.Columns.IndexOf("IsKey") > -1 && !DbValueHelper.IsNullOrEmpty(row["IsKey"]))
			{
				if ((bool)row["IsKey"]) f.PrimaryKey = true;
			}
			
			if (row.Table.Columns.IndexOf("IsKeyColumn") > -1 && !DbValueHelper.IsNullOrEmpty(row["IsKeyColumn"]))
			{
				if ((bool)row["IsKeyColumn"]) f.PrimaryKey = true;
			}
			// AutoIncrement is only ever switched on here, by IsAutoIncrement or IsRowVersion. A
			// reused field that had OnInsert keeps it when both flags are false.
			if (row.Table.Columns.IndexOf("IsAutoIncrement") > -1 && !DbValueHelper.IsNullOrEmpty(row["IsAutoIncrement"]))
			{
				if ((bool)row["IsAutoIncrement"])
					f.AutoIncrement = AutoIncrementEnum.OnInsert;
			}
			// ro collects IsReadOnly. Together with auto-increment, it decides below whether the
			// field is excluded from updates.
			bool ro = false;
			if (row.Table.Columns.IndexOf("IsReadOnly") > -1 && !DbValueHelper.IsNullOrEmpty(row["IsReadOnly"]))
			{
				ro = (bool)row["IsReadOnly"];
			}

			if (row.Table.Columns.IndexOf("IsRowVersion") > -1 && !DbValueHelper.IsNullOrEmpty(row["IsRowVersion"]))
			{
				if ((bool)row["IsRowVersion"])
					f.AutoIncrement = AutoIncrementEnum.OnInsert;
			}

			// Example: a row-version column has IsRowVersion true, so AutoIncrement becomes
			// OnInsert and the field is then marked read-only with UpdateSet No.
			if (ro || f.AutoIncrement == AutoIncrementEnum.OnInsert)
			{
				f.DataSourceReadOnly = true;
				f.UpdateSet = FieldUpdateSetModeEnum.No;
			}


			// A reported precision of 255 is stored as 0. Any other value is kept, so 10 stays 10.
			if (row.Table.Columns.IndexOf("NumericPrecision") > -1)
			{
				object val = row["NumericPrecision"];
				if (!DbValueHelper.IsNullOrEmpty(val))
				{
					byte ibyte = Convert.ToByte(val, System.Globalization.CultureInfo.InvariantCulture);
					f.Precision = ibyte == 255 ? (byte)0 : ibyte;
				}
			}


			if (row.Table.Columns.IndexOf("NumericScale") > -1)
			{
				object val = row["NumericScale"];
				if (!DbValueHelper.IsNullOrEmpty(val))
				{
					byte i = Convert.ToByte(val, System.Globalization.CultureInfo.InvariantCulture);
					f.Scale = i == 255 ? (byte)0 : i;
				}
			}
			// Nullability, size and uniqueness are copied only when the schema table carries those
			// columns with a value.
			if (row.Table.Columns.IndexOf("AllowDbNull") > -1 && !DbValueHelper.IsNullOrEmpty(row["AllowDbNull"]))
			{
				f.AllowDbNull = (bool)row["AllowDbNull"];
			}
			if (row.Table.Columns.IndexOf("ColumnSize") > -1 && !DbValueHelper.IsNullOrEmpty(row["ColumnSize"]))
			{
				f.MaxLength = Convert.ToInt32(row["ColumnSize"], System.Globalization.CultureInfo.InvariantCulture);
			}
			if (row.Table.Columns.IndexOf("IsUnique") > -1 && !DbValueHelper.IsNullOrEmpty(row["IsUnique"]))
			{
				f.Unique = (bool)row["IsUnique"];
			}
		}

		/// <summary>
		/// A per-member version of the DataRow overload of AssignFieldProperties, working on a
		/// schema-table row. Its member names are ColumnName, Type, NativeDbType, PrimaryKey,
		/// AutoIncrement, DataSourceReadOnly, NumericPrecision, NumericScale, AllowDbNull,
		/// MaxLength and Unique. These differ from GetColumnProperty's names for the name,
		/// precision and scale. Null means unknown member or no value.
		/// </summary>
		internal static object GetRowProperty(DataRow row, string memberName)
		{
			// ... name
			if (memberName == "ColumnName")
			{
				return (string)row["ColumnName"];
			}
			else
				// .. type
				if (memberName == "Type")
			{
				return (Type)row["DataType"];
			}
			else
				if (memberName == "NativeDbType")
			{
				if (row.Table.Columns.IndexOf("ProviderType") > -1 && !DbValueHelper.IsNullOrEmpty(row["ProviderType"]))
				{
					return Convert.ToInt32(row["ProviderType"], System.Globalization.CultureInfo.InvariantCulture);
				}
			}
			else
				if (memberName == "PrimaryKey")
			{
				// A present IsKey decides the answer even when it is false. IsKeyColumn is only
				// consulted when IsKey is missing or empty.
				if (row.Table.Columns.IndexOf("IsKey") > -1 && !DbValueHelper.IsNullOrEmpty(row["IsKey"]))
				{
					return (bool)row["IsKey"];
				}
				if (row.Table.Columns.IndexOf("IsKeyColumn") > -1 && !DbValueHelper.IsNullOrEmpty(row["IsKeyColumn"]))
				{
					return (bool)row["IsKeyColumn"];
				}
			}
			else
				// .. autoincrement 
				if (memberName == "AutoIncrement")
			{
				// Returns OnInsert or No from IsAutoIncrement. When that column is missing, the
				// result is null.
				if (row.Table.Columns.IndexOf("IsAutoIncrement") > -1 && !DbValueHelper.IsNullOrEmpty(row["IsAutoIncrement"]))
				{
					if ((bool)row["IsAutoIncrement"])
						return AutoIncrementEnum.OnInsert;
					else
						return AutoIncrementEnum.No;
				}
			}
			else
				if (memberName == "AutoIncrement" || memberName == "DataSourceReadOnly")
			{
				// Branch for DataSourceReadOnly. A present IsReadOnly value is returned as it is.
				// Without it, a true IsRowVersion gives true, and any other case falls through to
				// null.
				bool ro = false;
				AutoIncrementEnum autoInc = AutoIncrementEnum.No;

				if (row.Table.Columns.IndexOf("IsReadOnly") > -1 && !DbValueHelper.IsNullOrEmpty(row["IsReadOnly"]))
				{
					ro = (bool)row["IsReadOnly"];
					if (memberName == "DataSourceReadOnly")
						return ro;
				}

				if (row.Table.Columns.IndexOf("IsRowVersion") > -1 && !DbValueHelper.IsNullOrEmpty(row["IsRowVersion"]))
				{
					if ((bool)row["IsRowVersion"]) autoInc = AutoIncrementEnum.OnInsert;
					if (memberName == "AutoIncrement")
					{
						return autoInc;
					}
					else
					{
						if (autoInc == AutoIncrementEnum.OnInsert)
							return true;
					}
				}
			}
			else
				// Precision
				if (memberName == "NumericPrecision")
			{
				// The 255-to-0 rule matches the assignment method. A column that exists but has no
				// value gives 0, while a missing column gives null.
				if (row.Table.Columns.IndexOf("NumericPrecision") > -1)
				{
					byte ibyte = (byte)0;
					object val = row["NumericPrecision"];
					if (!DbValueHelper.IsNullOrEmpty(val))
					{
						ibyte = Convert.ToByte(val, System.Globalization.CultureInfo.InvariantCulture);
						return ibyte == 255 ? (byte)0 : ibyte;
					}
					else
					{
						return ibyte;
					}
				}
			}
			else
				// Scale
				if (memberName == "NumericScale")
			{
				if (row.Table.Columns.IndexOf("NumericScale") > -1)
				{
					byte ibyte = (byte)0;
					object val = row["NumericScale"];
					if (!DbValueHelper.IsNullOrEmpty(val))
					{
						ibyte = Convert.ToByte(val, System.Globalization.CultureInfo.InvariantCulture);
						return ibyte == 255 ? (byte)0 : ibyte;
					}
					else
					{
						return ibyte;
					}
				}
			}
			else
				if (memberName == "AllowDbNull")
			{
				if (row.Table.Columns.IndexOf("AllowDbNull") > -1 && !DbValueHelper.IsNullOrEmpty(row["AllowDbNull"]))
				{
					return (bool)row["AllowDbNull"];
				}
			}
			else
				if (memberName == "MaxLength")
			{
				if (row.Table.Columns.IndexOf("ColumnSize") > -1 && !DbValueHelper.IsNullOrEmpty(row["ColumnSize"]))
				{
					return Convert.ToInt32(row["ColumnSize"], System.Globalization.CultureInfo.InvariantCulture);
				}
			}
			else
				if (memberName == "Unique")
			{
				if (row.Table.Columns.IndexOf("IsUnique") > -1 && !DbValueHelper.IsNullOrEmpty(row["IsUnique"]))
				{
					return (bool)row["IsUnique"];
				}
			}
			return null;
		}

		// --------------------------------
		// . Functions to retrieve schema.
		// --------------------------------

		/// <exclude/>
		public static void RetrieveSqlFields(DbTable t)
		{
			// Uses the table's own select command. A null sql makes GetSqlSchemaTable take
			// t.SelectCommandType as the command type.
			RetrieveSqlFields(t, null, CommandTypeEnum.Text);
		}

		/// <summary>
		/// Builds a command for the table's select text, or for the given sql, and runs it with
		/// CommandBehavior.SchemaOnly to get column metadata. For a stored procedure it first looks
		/// up the input parameters, so the call can be executed. Returns null when there is nothing
		/// to run.
		/// </summary>
		internal static DataTable GetSqlSchemaTable(DbTable t, string sql, CommandTypeEnum commandType)
		{
			// Without explicit sql, the command type passed in is ignored and the table's own type
			// is used.
			if (sql == null)
				commandType = t.SelectCommandType;
			DataTable ret = null;
			// A missing table, missing connection or empty connection string gives null and opens
			// nothing.
			if (t == null || t.Connection == null || t.Connection.ConnectionString.Length == 0) return ret;
			if (t.SelectCommandText.Length == 0 && sql == null) return null;
			IDataReader dr = null;

			// The table's connection is opened here and closed in the finally block, whether or
			// not the reader step succeeds.
			t.Connection.Open();
			try
			{
				IDbCommand cmd = t.Connection.CreateCommand(commandType, sql != null ? sql : t.SelectCommandText, false);
				// Parameter discovery only runs for stored procedures. Plain text commands go
				// straight to ExecuteReader.
				if (commandType == CommandTypeEnum.StoredProcedure)
				{
					try
					{
						// parameters and order are parallel lists: order[k] is the position
						// reported for parameters[k]. When any parameter lacks a position, order
						// becomes null and the read order is used.
						ArrayList parameters = new ArrayList();
						ArrayList order = new ArrayList();

						switch (t.Connection.ConnectionType)
						{
							case ConnectionTypeEnum.OleDBConnection:
								OleDbConnection oleDbConn = t.Connection.DbConnection as OleDbConnection;
								if (oleDbConn != null)
								{
									// The Procedure_Parameters rowset is first restricted to the
									// current database.
									object[] restrictions = new object[] { oleDbConn.Database };
									DataTable dataTable = oleDbConn.GetOleDbSchemaTable(OleDbSchemaGuid.Procedure_Parameters, restrictions);
									// An empty result for the current database falls back to the
									// unrestricted rowset.
									if (dataTable.Rows.Count == 0)
									{
										dataTable = oleDbConn.GetOleDbSchemaTable(OleDbSchemaGuid.Procedure_Parameters, new object[0]);
									}

									foreach (DataRow row in dataTable.Rows)
									{
										string procName = row["PROCEDURE_NAME"].ToString();
										// Only rows whose PROCEDURE_NAME equals the command text
										// exactly, including case, contribute parameters.
										if (procName == cmd.CommandText)
										{
											object val;
											// OleDb
											val = row["PARAMETER_TYPE"];
											if (val != null && !Convert.IsDBNull(val))
											{
												int colType = Convert.ToInt32(val, System.Globalization.CultureInfo.InvariantCulture);
												// input or input/output parameter
												if (colType == 1 || colType == 2)
												{
													OleDbParameter par = new OleDbParameter();
													val = row["PARAMETER_NAME"];
													if (val != null && !Convert.IsDBNull(val))
													{
														par.ParameterName = val.ToString();
													}
													val = row["DATA_TYPE"];
													if (val != null && !Convert.IsDBNull(val))
													{
														unchecked
														{
															// DATA_TYPE is converted through UInt64 to the
															// OleDbType enum inside an unchecked block.
															ulong ulVal = Convert.ToUInt64(val, System.Globalization.CultureInfo.InvariantCulture);
															par.OleDbType = (System.Data.OleDb.OleDbType)Enum.ToObject(typeof(System.Data.OleDb.OleDbType), ulVal);
														}
													}
													val = row["CHARACTER_MAXIMUM_LENGTH"];
													if (val != null && !Convert.IsDBNull(val))
													{
														par.Size = Convert.ToInt32(val, System.Globalization.CultureInfo.InvariantCulture);
													}
													val = row["ORDINAL_POSITION"];
													if (val == null || Convert.IsDBNull(val))
													{
														// One parameter without a position clears the order
														// list, and all parameters are then added in read
														// order.
														order = null;
													}
													else if (order != null)
													{
														int intOrder = Convert.ToInt32(val, System.Globalization.CultureInfo.InvariantCulture);
														order.Add(intOrder);
													}
													parameters.Add(par);
												}
											}
										}
									}
									dataTable.Dispose();
								}

								break;
							// SQL Server and Oracle read parameter metadata with a query on the
							// provider connection. The columns come back as mode, name, type,
							// length and position, in that order, and the loop below reads them by
							// those ordinals.
							case ConnectionTypeEnum.SQLConnection:
							case ConnectionTypeEnum.OracleConnection:
							case ConnectionTypeEnum.MSOracleConnection:
								IDbConnection conn = t.Connection.DbConnection;
								if (conn != null)
								{
									IDbCommand infoCommand = conn.CreateCommand();
									string sqlCommandText = "";
									if (t.Connection.ConnectionType == ConnectionTypeEnum.SQLConnection)
									{
										sqlCommandText = "SELECT PARAMETER_MODE,PARAMETER_NAME,DATA_TYPE,CHARACTER_MAXIMUM_LENGTH,ORDINAL_POSITION FROM INFORMATION_SCHEMA.PARAMETERS WHERE SPECIFIC_SCHEMA=USER_NAME() AND UPPER(SPECIFIC_NAME)=@procName";
										IDbDataParameter procNameParam = infoCommand.CreateParameter();
										procNameParam.ParameterName = "@procName";
										// The procedure name is upper-cased and compared with
										// UPPER(SPECIFIC_NAME), so the match ignores case. Only
										// procedures in the schema returned by USER_NAME() are
										// searched.
										procNameParam.Value = cmd.CommandText.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
										infoCommand.Parameters.Add(procNameParam);
									}
									else
									{
										sqlCommandText = "SELECT IN_OUT,ARGUMENT_NAME,DATA_TYPE,DATA_LENGTH,POSITION FROM USER_ARGUMENTS WHERE ";
										// A dotted name is read as package.procedure. Example:
										// "PKG.PROC" queries PACKAGE_NAME PKG and OBJECT_NAME
										// PROC, while "PROC" queries OBJECT_NAME only. Parts after
										// the second dot are ignored.
										string[] names = cmd.CommandText.Split('.');
										IDbDataParameter nameParam1 = infoCommand.CreateParameter();
										nameParam1.ParameterName = "p1";
										nameParam1.Value = names[0].ToUpper(System.Globalization.CultureInfo.InvariantCulture);
										infoCommand.Parameters.Add(nameParam1);
										if (names.Length > 1)
										{
											sqlCommandText = sqlCommandText + " UPPER(PACKAGE_NAME) = :p1 AND UPPER(OBJECT_NAME) = :p2";
											IDbDataParameter nameParam2 = infoCommand.CreateParameter();
											nameParam2.ParameterName = "p2";
											nameParam2.Value = names[1].ToUpper(System.Globalization.CultureInfo.InvariantCulture);
											infoCommand.Parameters.Add(nameParam2);
										}
										else
										{
											sqlCommandText = sqlCommandText + " UPPER(OBJECT_NAME) = :p1";
										}
									}
									infoCommand.CommandText = sqlCommandText;
									IDataReader infoReader = infoCommand.ExecuteReader();
									while (infoReader.Read())
									{
										object val = infoReader.GetValue(0);
										if (!DbValueHelper.IsNullOrEmpty(val))
										{
											// A mode that contains "OUT" counts as output, so
											// "IN/OUT" and "OUT" both set isOut. A mode that
											// starts with "IN" and has no "OUT" is a pure input.
											// Other modes are skipped.
											bool isOut = val.ToString().ToUpper(System.Globalization.CultureInfo.InvariantCulture).IndexOf("OUT") >= 0;
											if (isOut || val.ToString().ToUpper(System.Globalization.CultureInfo.InvariantCulture).StartsWith("IN"))
											{
												// dont support output parameters in Sql Server
												if (!isOut || t.Connection.ConnectionType != ConnectionTypeEnum.SQLConnection)
												{
													// Parameters are created through the wrapper
													// connection so that they have the provider's own
													// parameter type.
													IDbDataParameter par = t.Connection.CreateParameter();
													if (isOut) par.Direction = ParameterDirection.Output;
													val = infoReader.GetValue(1);
													if (!DbValueHelper.IsNullOrEmpty(val))
													{
														par.ParameterName = val.ToString();
													}
													val = infoReader.GetValue(2);
													if (!DbValueHelper.IsNullOrEmpty(val))
													{
														try
														{
															// The type name is mapped to a native type code, and
															// -1 or any exception leaves the parameter's type
															// unset.
															int dbt = t.Connection.GetNativeDBTypeFromInternalType(val.ToString());
															if (dbt != -1) t.Connection.SetNativeDBType(par, dbt, typeof(object));
														}
														catch
														{
														}
													}
													val = infoReader.GetValue(3);
													if (!DbValueHelper.IsNullOrEmpty(val))
													{
														par.Size = Convert.ToInt32(val, System.Globalization.CultureInfo.InvariantCulture);
													}
													// DBNull is used as the value so the parameter is
													// still sent when the command runs for schema only.
													if (par.Value == null) par.Value = Convert.DBNull;
													val = infoReader.GetValue(4);
													if (DbValueHelper.IsNullOrEmpty(val))
													{
														order = null;
													}
													else if (order != null)
													{
														int intOrder = Convert.ToInt32(val, System.Globalization.CultureInfo.InvariantCulture);
														order.Add(intOrder);
													}
													parameters.Add(par);
												}
											}
										}
									}
									infoReader.Close();
									infoCommand.Dispose();
								}

								break;
							case ConnectionTypeEnum.BorDPConnection:
								// The BDP metadata object is reached through reflection. The
								// procedure name passed to GetProcedureParams is the table's
								// SelectCommandText.
								Type bdpType = BdpServices.BdpConnectionType;
								System.Reflection.MethodInfo bdpMethodInfo = bdpType.GetMethod("GetMetaData");
								object metaData = bdpMethodInfo.Invoke(t.Connection.DbConnection, null);

								System.Reflection.MethodInfo getProcedureParamsMethodInfo = metaData.GetType().GetMethod("GetProcedureParams");

								DataTable paramsTable = (DataTable)getProcedureParamsMethodInfo.Invoke(metaData, new object[2] { t.SelectCommandText, "" });

								for (int currParamNum = 0; currParamNum < paramsTable.Rows.Count; currParamNum++)
								{
									DataRow currParamRow = paramsTable.Rows[currParamNum];
									object val;
									// BorDP
									val = currParamRow["ParamType"];
									if (val != null && !Convert.IsDBNull(val))
									{
										// ParamType must come back as a boxed Int16. Only Input
										// and InputOutput parameters are added, and each gets the
										// matching Direction.
										BdpServices.BdpParamType paramType = BdpServices.ParamTypeFromInt16(((short)val));
										if (paramType == BdpServices.BdpParamType.Input || paramType == BdpServices.BdpParamType.InputOutput)
										{
											IDbDataParameter par = t.Connection.CreateParameter();
											val = currParamRow["ParamName"];
											if (val != null && !Convert.IsDBNull(val))
											{
												par.ParameterName = val.ToString();
											}
											object dataTypeVal = currParamRow["ParamDataType"];
											object subtypeVal = currParamRow["ParamSubtype"];
											// The type is set only when both the data type and the
											// subtype are present. Both are unboxed as Int16.
											if (dataTypeVal != null && subtypeVal != null && !Convert.IsDBNull(dataTypeVal) && !Convert.IsDBNull(subtypeVal))
											{
												Int16 dataType = (Int16)dataTypeVal, subType = (Int16)subtypeVal;
												Type sType = ConvertBDPTypeToNativeType(dataType, subType);
												t.Connection.SetNativeDBType(par, dataType, sType);
											}
											if (paramType == BdpServices.BdpParamType.Input)
											{
												par.Direction = ParameterDirection.Input;
											}
											else
												if (paramType == BdpServices.BdpParamType.InputOutput)
												{
													par.Direction = ParameterDirection.InputOutput;
												}
											val = currParamRow["ParamPrecision"];
											if (val != null && !Convert.IsDBNull(val))
											{
												par.Precision = (byte)val;
											}
											val = currParamRow["ParamScale"];
											if (val != null && !Convert.IsDBNull(val))
											{
												par.Scale = (byte)val;
											}
											val = currParamRow["ParamLength"];
											if (val != null && !Convert.IsDBNull(val))
											{
												par.Size = (int)val;
											}
											val = currParamRow["ParamPosition"];
											if (val == null || Convert.IsDBNull(val))
											{
												order = null;
											}
											else if (order != null)
											{
												int intOrder = Convert.ToInt32(val, System.Globalization.CultureInfo.InvariantCulture);
												order.Add(intOrder);
											}
											parameters.Add(par);
										}
									}
								}
								paramsTable.Dispose();
								break;
						}

						// A selection sort by position: the smallest remaining position is added
						// next. Example: positions [3, 1, 2] for parameters [A, B, C] add B, then
						// C, then A.
						if (order != null)
						{
							while (order.Count > 0)
							{
								int iminOrder = -1, iminOrderIndex = -1;
								for (int i = 0; i < order.Count; i++)
								{
									int newOrder = (int)order[i];
									if (newOrder < iminOrder || iminOrder == -1)
									{
										iminOrder = newOrder;
										iminOrderIndex = i;
									}
								}
								// The loop stops if the two lists ever disagree in length.
								if (iminOrderIndex < 0 || iminOrderIndex >= parameters.Count)
									break;
								cmd.Parameters.Add(parameters[iminOrderIndex]);
								parameters.RemoveAt(iminOrderIndex);
								order.RemoveAt(iminOrderIndex);
							}
						}
						else
						{
							// Without complete position data, parameters are added in the order
							// the metadata returned them.
							foreach (object param in parameters)
							{
								cmd.Parameters.Add(param);
							}
						}
					}
					catch {/* has no parameters or error */ }
				}

				// SchemaOnly returns column metadata without reading rows. That metadata becomes
				// the returned schema table.
				dr = cmd.ExecuteReader(CommandBehavior.SchemaOnly);
				if (dr != null)
				{
					ret = dr.GetSchemaTable();
					dr.Close();
				}
				cmd.Dispose();
			}
			finally
			{
				t.Connection.Close();
			}
			return ret;
		}

		/// <exclude/>
		public static void RetrieveSqlFields(DbTable t, string sql, CommandTypeEnum commandType)
		{
			// Reconciles t.Fields with the command's result columns. Fields that match a column by
			// name are reused and updated, new columns get new fields, and fields with no column
			// are removed.
			if (t == null || t.Connection == null || t.Connection.ConnectionString.Length == 0) return;
			// When the schema table is null, because there is nothing to run, the fields are left
			// unchanged.
			DataTable tmpDataTable = GetSqlSchemaTable(t, sql, commandType);
			if (tmpDataTable != null)
			{
				ArrayList al = new ArrayList();
				// Process fields
				int i = 0;
				for (i = 0; i < tmpDataTable.Rows.Count; i++)
				{
					string colName = (string)tmpDataTable.Rows[i]["ColumnName"];
					DbTableField f;
					// Reusing the existing field object keeps settings that AssignFieldProperties
					// does not touch.
					if (t.Fields.IndexOf(colName) == -1)
					{
						f = new DbTableField(t);
					}
					else
					{
						f = (DbTableField)t.Fields[colName];
					}
					AssignFieldProperties(f, tmpDataTable.Rows[i]);
					// Renaming happens after all properties are assigned, so
					// AssignFieldProperties's name is the starting point for the unique name.
					f.Name = Schema.GetUniqueName(t.Fields, f.Name + "_", f.Name, f);
					al.Add(f);
				}

				// The index advances only when a field is kept, because RemoveAt shifts later
				// fields down. Example: fields [Id, Name, Old] with result columns Id, Name, New
				// end as Id, Name, New.
				for (i = 0; i < t.Fields.Count; )
				{
					if (al.IndexOf(t.Fields[i]) == -1)
						t.Fields.RemoveAt(i);
					else
						i++;
				}
			}
		}

		/// <exclude/>
		public static void RetrieveFields(DbTable t, bool recreateAll)
		{
			// Without a connection the fields stay as they are.
			if (t.Connection == null)
			{
				return;
			}

			// recreateAll empties the field list first. Without it, the ImportTableStructure path
			// only adds columns that are missing and keeps every existing field.
			if (recreateAll) t.Fields.Clear();
			if (t.DataMode == DataModeEnum.Connected)
			{
				// A custom connection has no metadata reader here, so the fields come from the
				// schema of "SELECT * FROM" followed by the quoted table name.
				if (t.Connection.ConnectionType == ConnectionTypeEnum.CustomConnection)
				{
					string tableString = t.DbTableName;
					IdentifierHelper.QualifyIdentifier(ref tableString, t.Connection.SqlInfo.LeftNameQuotationMark, t.Connection.SqlInfo.RightNameQuotationMark, t.Connection.SqlInfo.AlwaysEscapeNames);
					RetrieveSqlFields(t, "SELECT * FROM " + tableString, CommandTypeEnum.Text);
				}
				else
				{
					// The one-element list filters the importer to this table and also makes it
					// skip relation discovery.
					ArrayList tableNames = new ArrayList();
					tableNames.Add(t.DbTableName);

					SchemaImporter schemaImporter = new SchemaImporter(t.Schema, t.Connection.ConnectionType);
					// Every option is switched on so the table is found whatever its type. For SQL
					// Server this also switches on index 1, which sends Open to the sysobjects
					// reader.
					for (int i = 0; i < schemaImporter.TableTypes.Count; i++)
					{
						schemaImporter.TableTypes[i].IsImported = true;
					}


					schemaImporter.Open(t.Connection.ConnectionString, false, tableNames);
					// Columns are merged into t by matching t.DbTableName against the DataSet's
					// TableName or DbTableName.
					schemaImporter.ImportTableStructure(t, t.DbTableName);
				}
			}
			else
			{
				// Tables that are not in connected mode take their fields from their select
				// command.
				RetrieveSqlFields(t);
			}
		}


		/// <summary>
		/// Trims the NUL characters that pad a name; returns whether any were trimmed.
		/// </summary>
		private static bool RemoveNullChar(ref string str)
		{
			// Only a trailing run of NULs is removed, and only when the last character is a NUL.
			// Example: "Orders\0\0" becomes "Orders", while "Or\0ders" is left as it is.
			if (str.Length != 0) if (str[str.Length - 1] == (char)0)
					{
						str = str.TrimEnd(new char[] { (char)0 });
						return true;
					}
			return false;
		}


		/// <summary>
		/// Finds the DataSet table for a schema and name pair, ignoring case, and returns the first
		/// match in DataSet order, or null.
		/// </summary>
		private DataTable FindMyTable(string schemaPropVal, string realName)
		{
			for (int i = 0; i < _internalDataSet.Tables.Count; i++)
			{
				DataTable myTable = _internalDataSet.Tables[i];
				// With a schema, a DataTable literally named "schema.name" matches first.
				if (schemaPropVal.Length > 0)
				{
					if (string.Compare(schemaPropVal + "." + realName, myTable.TableName, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
						return myTable;
				}
				if (string.Compare(realName, myTable.TableName, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
				{
					// A name match counts when the DataTable has no SchemaName or the caller gave
					// no schema. Otherwise the schemas must be equal. Example: ("dbo", "Orders")
					// matches a table "Orders" whose SchemaName is "dbo", or one with no
					// SchemaName.
					if (myTable.ExtendedProperties.Contains("SchemaName") && schemaPropVal.Length > 0)
					{
						string schName = (string)myTable.ExtendedProperties["SchemaName"];
						if (string.Compare(schName, schemaPropVal, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
							return myTable;
					}
					else
						return myTable;
				}
			}
			return null;
		}

		/// <summary>
		/// True when some entry equals tableName ignoring case, or when the identifier read from
		/// the text after an entry's first dot equals it. So the entry "dbo.Orders" accepts
		/// "Orders".
		/// </summary>
		private static bool ContainsOrRelationNameContains(ArrayList al, string tableName)
		{
			for (int i = 0; i < al.Count; i++)
			{
				string currentName = al[i].ToString();
				if (string.Compare(currentName, tableName, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
				{
					return true;
				}
				int dot = currentName.IndexOf('.');
				if (dot > -1)
				{
					string relName = currentName.Substring(dot + 1);
					if (relName.Length > 0)
					{
						int index = 0;
						// ReadIdentifier starts at index 0 of the text after the dot.
						relName = IdentifierHelper.ReadIdentifier(relName, ref index);
						if (string.Compare(relName, tableName, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Reads the OLE DB Tables rowset into DataTables, then optionally reads column details,
		/// primary keys and foreign keys. Rows are filtered by ImportEntity, by the optional table
		/// list and, when several schemas appear, by owner.
		/// </summary>
		private void GetTablesOleDb(Connection conn, bool tableNamesOnly, ArrayList onlyTheseTables)
		{
			OleDbConnection oleDbConn = conn.DbConnection as OleDbConnection;
			if (oleDbConn == null) return;

			// An empty restriction array asks for every table of every type. Type filtering
			// happens per row through ImportEntity.
			DataTable dataTable = oleDbConn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[0]);
			int nameCol = dataTable.Columns.IndexOf("TABLE_NAME");
			// A provider whose rowset lacks TABLE_NAME or TABLE_TYPE contributes nothing.
			if (nameCol < 0) return;
			int typeCol = dataTable.Columns.IndexOf("TABLE_TYPE");
			if (typeCol < 0) return;
			bool catalogColExists = true;
			bool schemaColExists = true;
			bool useSchemaCol = false;
			bool useCatalogCol = false;
			int schemaCol = dataTable.Columns.IndexOf("TABLE_SCHEMA");
			if (schemaCol < 0) schemaColExists = false;
			int catalogCol = dataTable.Columns.IndexOf("TABLE_CATALOG");
			if (catalogCol < 0) catalogColExists = false;
			// see if a specific schema name is filled in; in which case and only that one will be displayed (MS Access)
			bool specificSchemaFilled = true;
			// specificSchemaFilled stays true when every non-empty TABLE_SCHEMA value is the same,
			// or when there is none. ownerFiltering turns on when some schema equals UserId, but
			// it is cancelled below when only one schema exists.
			bool ownerFiltering = false;
			string schemaName = "";
			if (schemaColExists)
			{
				for (int i = 0; i < dataTable.Rows.Count; i++)
				{
					object schemaVal = dataTable.Rows[i][schemaCol];
					if (schemaVal != null && !Convert.IsDBNull(schemaVal))
					{
						string schemaStrVal = schemaVal.ToString();
						if (schemaStrVal.Length != 0)
						{
							if (schemaName.Length == 0)
							{
								schemaName = schemaStrVal;
							}
							else
								if (schemaStrVal != schemaName) specificSchemaFilled = false;
							// The comparison with UserId is exact and case-sensitive.
							if (schemaStrVal == UserId) ownerFiltering = true;
						}
					}
				}
			}

			// Example: schemas {"u1", "other"} with UserId "u1" turn filtering on, so rows from
			// "other" are skipped. Schemas {"u1"} alone leave every row in.
			if (specificSchemaFilled) ownerFiltering = false;

			for (int i = 0; i < dataTable.Rows.Count; i++)
			{
				string tableNameValue = dataTable.Rows[i][nameCol].ToString();
				// Some providers pad names with NULs, so they are trimmed before the names are
				// used as DataTable names or compared.
				RemoveNullChar(ref tableNameValue);
				string typeNameValue = dataTable.Rows[i][typeCol].ToString();
				string schemaNameValue = "";
				if (schemaColExists)
				{
					object schemaVal = dataTable.Rows[i][schemaCol];
					// The schema and catalog are used as column restrictions only for rows that
					// actually carry a non-empty value.
					useSchemaCol = schemaVal != null && !Convert.IsDBNull(schemaVal);
					if (useSchemaCol)
					{
						schemaNameValue = schemaVal.ToString();
					}
					if (schemaNameValue.Length == 0)
						useSchemaCol = false;
				}
				string catalogValue = "";
				if (catalogColExists)
				{
					object catVal = dataTable.Rows[i][catalogCol];
					useCatalogCol = catVal != null && !Convert.IsDBNull(catVal);
					if (useCatalogCol)
					{
						catalogValue = catVal.ToString();
					}
					if (catalogValue.Length == 0)
						useCatalogCol = false;
				}

				// ugly fix for ACCESS problem
				if (ownerFiltering)
				{
					// Rows with an empty schema are never skipped by owner filtering.
					if (UserId != null)
					{
						if (UserId.Length != 0 && schemaNameValue.Length > 0)
						{
							if (schemaNameValue != UserId)
								continue;
						}
					}
				}
				// ugly fix for ACCESS problem end
				if (ImportEntity(typeNameValue))
				{
					// The table filter is ignored when only names are loaded or when no filter was
					// given.
					if (tableNamesOnly || onlyTheseTables == null || ContainsOrRelationNameContains(onlyTheseTables, tableNameValue))
					{
						// The first row with a given name wins, and later rows with the same
						// DataTable name are ignored.
						if (!_internalDataSet.Tables.Contains(tableNameValue))
						{
							DataTable dt = _internalDataSet.Tables.Add(tableNameValue);
							// SchemaName lets FindMyTable tell apart keys and relations of tables
							// from different schemas.
							if (schemaNameValue.Length > 0)
							{
								dt.ExtendedProperties.Add("SchemaName", schemaNameValue);
							}
							// import whole table structure, not only table names (tableNamesOnly==false)
							if (!tableNamesOnly)
							{
								// The restrictions follow the OLE DB order: catalog, schema,
								// table. A null entry leaves that part unrestricted.
								object[] restrictions = new object[3];
								restrictions[2] = tableNameValue;
								if (useCatalogCol)
								{
									restrictions[0] = catalogValue;
								}
								if (useSchemaCol)
								{
									restrictions[1] = schemaNameValue;
								}
								DataTable columnTable = oleDbConn.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, restrictions);
								for (int cols = 0; cols < columnTable.Rows.Count; cols++)
								{
									// Ordinal 3 of the Columns rowset is read as the column name.
									string colName = columnTable.Rows[cols][3].ToString();
									RemoveNullChar(ref colName);
									DataColumn c = dt.Columns.Add(colName);

									OleDbType nativeDataType = OleDbType.Empty;
									int typeIndex = columnTable.Columns.IndexOf("DATA_TYPE");
									if (typeIndex > -1)
									{
										nativeDataType = (OleDbType)Convert.ToInt32(columnTable.Rows[cols][typeIndex], System.Globalization.CultureInfo.InvariantCulture);
										Type StandardType = FieldTypes.OleDBTypeToStdType(nativeDataType);
										// Native types with no standard mapping become string
										// columns, but NativeDbType still records the real type.
										if (StandardType == typeof(object)) StandardType = typeof(string);
										c.DataType = StandardType;
										c.ExtendedProperties["NativeDbType"] = (int)nativeDataType;
									}

									int flagsIndex = columnTable.Columns.IndexOf("COLUMN_FLAGS");
									if (flagsIndex > -1)
									{
										// A column whose flags contain neither bit of 12 is marked
										// ReadOnly. Any of the bits 256 or 512 marks it
										// RowIdentity. Example: flags 16 gives ReadOnly, and flags
										// 512 gives RowIdentity.
										long flags = Convert.ToInt32(columnTable.Rows[cols][flagsIndex], System.Globalization.CultureInfo.InvariantCulture);
										if ((flags & 12L) == 0L)
										{
											c.ExtendedProperties["ReadOnly"] = true;
										}
										if ((flags & 512L) != 0L || (flags & 256L) != 0L)
										{
											c.ExtendedProperties["RowIdentity"] = true;
										}
									}

									// Precision and scale are recorded only for these four native
									// types, and they are stored as bytes for
									// AssignFieldProperties.
									switch (nativeDataType)
									{
										case OleDbType.Decimal:
										case OleDbType.Numeric:
										case OleDbType.DBTimeStamp:
										case OleDbType.VarNumeric:
											int precIndex = columnTable.Columns.IndexOf("NUMERIC_PRECISION");
											if (precIndex > -1)
											{
												object oPrec = columnTable.Rows[cols][precIndex];
												if (oPrec != null && !oPrec.Equals(Convert.DBNull))
												{
													c.ExtendedProperties["Precision"] = Convert.ChangeType(oPrec, typeof(byte), System.Globalization.CultureInfo.InvariantCulture);
												}
											}

											int scaleIndex = columnTable.Columns.IndexOf("NUMERIC_SCALE");
											if (scaleIndex > -1)
											{
												object oScale = columnTable.Rows[cols][scaleIndex];
												if (oScale != null && !oScale.Equals(Convert.DBNull))
												{
													c.ExtendedProperties["Scale"] = Convert.ChangeType(oScale, typeof(byte), System.Globalization.CultureInfo.InvariantCulture);
												}
											}
											break;
									}

									int sizeIndex = columnTable.Columns.IndexOf("CHARACTER_MAXIMUM_LENGTH");
									if (sizeIndex > -1)
									{
										object oSize = columnTable.Rows[cols][sizeIndex];
										if (oSize != null && !oSize.Equals(Convert.DBNull))
										{
											// A length too large for Int32 is stored as
											// int.MaxValue.
											try
											{
												c.ExtendedProperties["MaxLength"] = Convert.ChangeType(oSize, typeof(int), System.Globalization.CultureInfo.InvariantCulture);
											}
											catch
											{
												c.ExtendedProperties["MaxLength"] = int.MaxValue;
											}
										}
									}

									int nullableIndex = columnTable.Columns.IndexOf("IS_NULLABLE");
									if (nullableIndex > -1)
									{
										object oNullable = columnTable.Rows[cols][nullableIndex];
										if (oNullable != null && !oNullable.Equals(Convert.DBNull))
										{
											c.ExtendedProperties["Nullable"] = Convert.ChangeType(oNullable, typeof(bool), System.Globalization.CultureInfo.InvariantCulture);
										}
									}
								}
							}
						}
					}
				}
			}

			// Keys and relations are skipped when only names are wanted.
			if (tableNamesOnly) return; // No keys and no relations in this mode....

			// Primary Key Info
			dataTable.Clear();
			// When the Primary_Keys call throws, dataTable stays the cleared Tables rowset. That
			// has no COLUMN_NAME column, so the key step below finds no ordinal and does nothing.
			try
			{
				dataTable = oleDbConn.GetOleDbSchemaTable(OleDbSchemaGuid.Primary_Keys, new object[0]);
			}
			catch
			{
				/* Maybe no access to PRIMARY KEYS or MS Access */
			}

			int tableNameColumnOrdinal = dataTable.Columns.IndexOf("TABLE_NAME");
			int columnNameColumnOrdinal = dataTable.Columns.IndexOf("COLUMN_NAME");
			int schemaNameColumnOrdinal = dataTable.Columns.IndexOf("TABLE_SCHEMA");
			// Each key row appends its column to the DataTable's PrimaryKey, so a table with two
			// key rows gets a composite key in rowset order.
			if (tableNameColumnOrdinal > -1 && columnNameColumnOrdinal > -1)
			{
				for (int i = 0; i < dataTable.Rows.Count; i++)
				{
					string schemaVal = "";
					if (schemaNameColumnOrdinal > -1)
					{
						object sch = dataTable.Rows[i][schemaNameColumnOrdinal];
						schemaColExists = sch != null && !Convert.IsDBNull(sch);
						if (schemaColExists)
						{
							schemaVal = sch.ToString();
						}
					}
					// ugly fix for ACCESS problem
					if (ownerFiltering)
					{
						if (UserId != null)
						{
							if (UserId.Length != 0 && schemaVal.Length > 0)
							{
								if (schemaVal != UserId)
									continue;
							}
						}
					}
					// ugly fix for ACCESS problem end
					string tableNameValue = dataTable.Rows[i][tableNameColumnOrdinal].ToString();
					RemoveNullChar(ref tableNameValue);
					string columnNameValue = dataTable.Rows[i][columnNameColumnOrdinal].ToString();
					RemoveNullChar(ref columnNameValue);
					// The row's schema is passed on, so a same-named table in another schema does
					// not receive this key column.
					DataTable tabl = FindMyTable(schemaVal, tableNameValue);
					if (tabl != null)
					{
						DataColumn col = tabl.Columns[columnNameValue];
						if (col != null)
						{
							// The PrimaryKey array is rebuilt one element longer and reassigned,
							// because the property takes a whole array.
							int len = tabl.PrimaryKey.GetLength(0);
							DataColumn[] newPrimKeys = new DataColumn[len + 1];
							System.Array.Copy(tabl.PrimaryKey, 0, newPrimKeys, 0, len);
							newPrimKeys[len] = col;
							tabl.PrimaryKey = newPrimKeys;
						}
					}
				}
			}

			// With a table filter, relations are not read.
			if (onlyTheseTables != null) return; // Do not bother about Relations....
			// Foreign Keys - Relations...
			dataTable.Clear();
			// As with keys, a failed Foreign_Keys call leaves a cleared rowset without
			// PK_TABLE_NAME, and the check below returns.
			try
			{
				dataTable = oleDbConn.GetOleDbSchemaTable(OleDbSchemaGuid.Foreign_Keys, new object[0]);
			}
			catch
			{
				/* Maybe no access to FOREIGN KEYS or MS Access */
			}

			int parTabCol = dataTable.Columns.IndexOf("PK_TABLE_NAME");
			int parColCol = dataTable.Columns.IndexOf("PK_COLUMN_NAME");
			int chdTabCol = dataTable.Columns.IndexOf("FK_TABLE_NAME");
			int chdColCol = dataTable.Columns.IndexOf("FK_COLUMN_NAME");
			int keyNameCol = dataTable.Columns.IndexOf("FK_NAME");
			int fkSchemaCol = dataTable.Columns.IndexOf("FK_TABLE_SCHEMA");
			int pkSchemaCol = dataTable.Columns.IndexOf("PK_TABLE_SCHEMA");
			if (parTabCol < 0 || parColCol < 0 || chdTabCol < 0 || chdColCol < 0) return;
			for (int i = 0; i < dataTable.Rows.Count; i++)
			{
				string parentTableName = dataTable.Rows[i][parTabCol].ToString();
				RemoveNullChar(ref parentTableName);
				string childTableName = dataTable.Rows[i][chdTabCol].ToString();
				RemoveNullChar(ref childTableName);
				string parentColumnName = dataTable.Rows[i][parColCol].ToString();
				RemoveNullChar(ref parentColumnName);
				string childColumnName = dataTable.Rows[i][chdColCol].ToString();
				RemoveNullChar(ref childColumnName);

				string parentSchemaVal = "";
				string childSchemaVal = "";
				// Schemas are only read when owner filtering is active. A relation is then kept
				// only when both ends are in UserId's schema. Otherwise both schemas stay empty
				// and FindMyTable matches by name alone.
				if (pkSchemaCol > -1 && fkSchemaCol > -1)
				{
					if (ownerFiltering && UserId != null && UserId.Length != 0)
					{
						object sch = dataTable.Rows[i][pkSchemaCol];
						object fksch = dataTable.Rows[i][fkSchemaCol];
						if (sch != null && !Convert.IsDBNull(sch))
						{
							parentSchemaVal = sch.ToString();
						}
						if (fksch != null && !Convert.IsDBNull(fksch))
						{
							childSchemaVal = fksch.ToString();
						}
						if (parentSchemaVal != childSchemaVal || UserId != parentSchemaVal || UserId != childSchemaVal)
						{
							continue;
						}
					}
				}

				DataTable parentTable = FindMyTable(parentSchemaVal, parentTableName);
				DataTable childTable = FindMyTable(childSchemaVal, childTableName);
				if (parentTable != null)
					if (childTable != null)
					{
						DataColumn parCol = parentTable.Columns[parentColumnName];
						DataColumn chdCol = childTable.Columns[childColumnName];
						if (parCol != null)
							if (chdCol != null)
							{
								string keyName = "";
								object keyNameVal = null;
								// FK_NAME is the key name when present, otherwise "Parent -
								// Child". Rows sharing a key name add column pairs to one
								// RelationInfo, which forms a composite key.
								if (keyNameCol >= 0) keyNameVal = dataTable.Rows[i][keyNameCol];
								if (!DbValueHelper.IsNullOrEmpty(keyNameVal))
								{
									keyName = keyNameVal.ToString();
								}
								else
								{
									keyName = parentTableName + " - " + childTableName;
								}

								// Example: two rows for FK_A with parent columns X, Y and child
								// columns P, Q give parentFieldNames [X, Y] and childFieldNames
								// [P, Q], paired by index.
								RelationInfo fkInfo = (RelationInfo)_foreignKeysInfo[keyName];
								if (fkInfo == null)
								{
									fkInfo = new RelationInfo(keyName);
									fkInfo.parentTableName = parentTable.TableName;
									fkInfo.childTableName = childTable.TableName;
									_foreignKeysInfo.Add(keyName, fkInfo);
								}
								// A pair is stored only when both tables and both columns were
								// imported.
								fkInfo.parentFieldNames.Add(parCol.ColumnName);
								fkInfo.childFieldNames.Add(chdCol.ColumnName);
							}
					}
			}
		}

		/// <summary>
		/// SQL Server reader. It either delegates to the sysobjects reader or lists
		/// INFORMATION_SCHEMA tables, then reads column schemas, primary keys and foreign keys with
		/// INFORMATION_SCHEMA queries. It closes and disposes the provider connection at the end of
		/// the INFORMATION_SCHEMA path.
		/// </summary>
		private void GetTablesSQL(Connection conn, bool tableNamesOnly, ArrayList onlyTheseTables)
		{
			// _tableTypes[1] is the second SQL Server option, the one for tables the user can
			// reach but does not own. When it is checked, the sysobjects/sysprotects path runs,
			// which can see other owners' tables. Otherwise only INFORMATION_SCHEMA rows whose
			// schema equals USER_NAME() are kept. For other connection types index 1 is the view
			// option, but this method is only reached for SQLConnection.
			if (_tableTypes[1].IsImported) GetTablesSQLAccessibleByUser(conn, tableNamesOnly, onlyTheseTables);
			else
			{
				SqlConnection sqlConn = conn.DbConnection as SqlConnection;
				if (sqlConn == null) return;

				// The current user name limits tables to that schema. A null result becomes an
				// empty string, which turns that filter off.
				SqlCommand userCmd = sqlConn.CreateCommand();
				userCmd.CommandText = "SELECT USER_NAME()";
				string currentUser = userCmd.ExecuteScalar() as string;
				if (currentUser == null) currentUser = "";
				userCmd.Dispose();

				SqlCommand infoCommand = sqlConn.CreateCommand();
				infoCommand.CommandText = "SELECT TABLE_SCHEMA,TABLE_NAME,TABLE_TYPE FROM INFORMATION_SCHEMA.TABLES ORDER BY TABLE_TYPE,TABLE_NAME";
				SqlDataReader reader = infoCommand.ExecuteReader();
				while (reader.Read())
				{
					string schemaName = reader.GetString(0);
					string tableName = reader.GetString(1);
					string objectType = reader.GetString(2);
					// "BASE TABLE" is renamed to "TABLE" so that it matches the option names
					// ImportEntity looks up.
					if (objectType == "BASE TABLE") objectType = "TABLE";
					if (ImportEntity(objectType))
					{
						if (currentUser.Length == 0 || currentUser == schemaName)
						{
							if (tableNamesOnly || onlyTheseTables == null || ContainsOrRelationNameContains(onlyTheseTables, tableName))
							{
								// DataTables are keyed by bare table name, so a second table with
								// the same name from another schema is not added.
								if (!_internalDataSet.Tables.Contains(tableName))
								{
									// A table named dtproperties is always left out.
									if (!(tableName == "dtproperties" && objectType == "TABLE"))
									{
										_internalDataSet.Tables.Add(tableName);
									}
								}
							}
						}
					}
				}
				reader.Close();
				infoCommand.Dispose();

				// import whole table structure, not only table names (tableNamesOnly==false)
				if (!tableNamesOnly)
				{
					SqlCommand tableCommand = sqlConn.CreateCommand();
					foreach (System.Data.DataTable dt in _internalDataSet.Tables)
					{
						// The name is bracket-quoted with any "]" doubled. Example: a]b becomes
						// [a]]b]. The name is not schema-qualified.
						tableCommand.CommandText = "SELECT * FROM [" + dt.TableName.Replace("]", "]]") + "]";
						SqlDataReader tableReader = tableCommand.ExecuteReader(CommandBehavior.SchemaOnly);
						DataTable schemaTable = tableReader.GetSchemaTable();
						tableReader.Close();
						foreach (DataRow schemaRow in schemaTable.Rows)
						{
							// Each schema-table row becomes a typed DataColumn that carries its
							// metadata in ExtendedProperties.
							DataColumn dc = dt.Columns.Add((string)schemaRow["ColumnName"], (Type)schemaRow["DataType"]);
							object tryVal;
							tryVal = schemaRow["ColumnSize"];
							if (tryVal != null && !tryVal.Equals(Convert.DBNull))
							{
								try
								{
									dc.ExtendedProperties["MaxLength"] = Convert.ChangeType(tryVal, typeof(int), System.Globalization.CultureInfo.InvariantCulture);
								}
								catch
								{
									dc.ExtendedProperties["MaxLength"] = int.MaxValue;
								}
							}

							// Precision and scale are kept only for decimal, float and double
							// columns, with a reported 255 stored as 0.
							if (dc.DataType == typeof(decimal) || dc.DataType == typeof(float) || dc.DataType == typeof(double))
							{
								tryVal = schemaRow["NumericPrecision"];
								if (tryVal != null && !tryVal.Equals(Convert.DBNull))
								{
									byte ibyte = (byte)Convert.ChangeType(tryVal, typeof(byte), System.Globalization.CultureInfo.InvariantCulture);
									dc.ExtendedProperties["Precision"] = ibyte == 255 ? (byte)0 : ibyte;
								}
								tryVal = schemaRow["NumericScale"];
								if (tryVal != null && !tryVal.Equals(Convert.DBNull))
								{
									byte ibyte = (byte)Convert.ChangeType(tryVal, typeof(byte), System.Globalization.CultureInfo.InvariantCulture);
									dc.ExtendedProperties["Scale"] = ibyte == 255 ? (byte)0 : ibyte;
								}
							}
							tryVal = schemaRow["AllowDBNull"];
							if (tryVal != null && !tryVal.Equals(Convert.DBNull))
							{
								dc.ExtendedProperties["Nullable"] = Convert.ChangeType(tryVal, typeof(bool), System.Globalization.CultureInfo.InvariantCulture);
							}
							tryVal = schemaRow["ProviderType"];
							if (tryVal != null && !tryVal.Equals(Convert.DBNull))
							{
								dc.ExtendedProperties["NativeDbType"] = Convert.ChangeType(tryVal, typeof(int), System.Globalization.CultureInfo.InvariantCulture);
							}

							// An identity column is flagged RowIdentity, and AssignFieldProperties
							// later turns that into auto-increment and read-only.
							tryVal = schemaRow["IsIdentity"];
							if (tryVal != null && !tryVal.Equals(Convert.DBNull))
							{
								if ((bool)Convert.ChangeType(tryVal, typeof(bool), System.Globalization.CultureInfo.InvariantCulture))
								{
									dc.ExtendedProperties["RowIdentity"] = true;
								}
							}

							tryVal = schemaRow["IsReadOnly"];
							if (tryVal != null && !tryVal.Equals(Convert.DBNull))
							{
								if ((bool)Convert.ChangeType(tryVal, typeof(bool), System.Globalization.CultureInfo.InvariantCulture))
								{
									dc.ExtendedProperties["ReadOnly"] = true;
								}
							}
						}
					}
					tableCommand.Dispose();
					// Get pkeys
					SqlCommand tableConstraintsCommand = sqlConn.CreateCommand();
					// Two prepared commands, one reused for each table: one finds the PRIMARY KEY
					// constraint name, the other lists the key columns with their constraint
					// names. Both filter by table name only.
					tableConstraintsCommand.CommandText = "SELECT CONSTRAINT_NAME,CONSTRAINT_TYPE FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS WHERE TABLE_NAME = @TableName";
					SqlParameter tableConstraintsParam = new System.Data.SqlClient.SqlParameter("@TableName", System.Data.SqlDbType.NVarChar, 128);
					tableConstraintsCommand.Parameters.Add(tableConstraintsParam);

					SqlCommand constraintColumnsCommand = sqlConn.CreateCommand();
					constraintColumnsCommand.CommandText = "SELECT COLUMN_NAME,CONSTRAINT_NAME FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE WHERE TABLE_NAME = @TableName";
					SqlParameter constraintsParam = new System.Data.SqlClient.SqlParameter("@TableName", System.Data.SqlDbType.NVarChar, 128);
					constraintColumnsCommand.Parameters.Add(constraintsParam);

					bool tableConstraintsPrepared = false;
					bool constraintColumnsPrepared = false;
					foreach (System.Data.DataTable dt in _internalDataSet.Tables)
					{
						// Each command is prepared once, before its first execution.
						if (tableConstraintsPrepared == false)
						{
							tableConstraintsCommand.Prepare();
							tableConstraintsPrepared = true;
						}
						string pKeyConstraintName = "";
						tableConstraintsParam.Value = dt.TableName;
						SqlDataReader constraintReader = tableConstraintsCommand.ExecuteReader();
						// Reading stops at the first PRIMARY KEY constraint.
						while (constraintReader.Read())
						{
							string currentConstraintName = constraintReader.GetString(0);
							string currentConstraintType = constraintReader.GetString(1);
							if (currentConstraintType == "PRIMARY KEY")
							{
								pKeyConstraintName = currentConstraintName;
								break;
							}
						}
						constraintReader.Close();

						if (constraintColumnsPrepared == false)
						{
							constraintColumnsCommand.Prepare();
							constraintColumnsPrepared = true;
						}
						constraintsParam.Value = dt.TableName;
						// Columns whose constraint name equals the primary-key name are appended
						// in the order the rows arrive.
						SqlDataReader columnsReader = constraintColumnsCommand.ExecuteReader();
						while (columnsReader.Read())
						{
							string currentColumnName = columnsReader.GetString(0);
							string currentColumnConstraint = columnsReader.GetString(1);
							if (currentColumnConstraint == pKeyConstraintName)
							{
								if (dt.Columns.Contains(currentColumnName))
								{
									DataColumn newPkey = dt.Columns[currentColumnName];
									int len = dt.PrimaryKey.GetLength(0);
									DataColumn[] newPKeyArray = new DataColumn[len + 1];
									System.Array.Copy(dt.PrimaryKey, 0, newPKeyArray, 0, len);
									newPKeyArray[len] = newPkey;
									dt.PrimaryKey = newPKeyArray;
								}
							}
						}
						columnsReader.Close();
					}
					tableConstraintsCommand.Dispose();
					constraintColumnsCommand.Dispose();


					// Foreign Keys - Relations... 
					if (onlyTheseTables == null)
					{
						// get the FK constraints
						ArrayList constraintNames = new ArrayList();
						ArrayList referencedConstraintNames = new ArrayList();
						SqlCommand fkCommand = sqlConn.CreateCommand();
						// Each row pairs a foreign-key constraint with the unique constraint it
						// references. The two lists stay index-aligned.
						fkCommand.CommandText = "SELECT T.CONSTRAINT_NAME,R.UNIQUE_CONSTRAINT_NAME FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS T JOIN INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS R ON (T.CONSTRAINT_NAME = R.CONSTRAINT_NAME) WHERE T.CONSTRAINT_TYPE = 'FOREIGN KEY'";
						SqlDataReader fkReader = fkCommand.ExecuteReader();
						while (fkReader.Read())
						{
							constraintNames.Add(fkReader.GetString(0));
							referencedConstraintNames.Add(fkReader.GetString(1));
						}
						fkReader.Close();
						fkCommand.Dispose();

						SqlCommand relationColumnsCommand = sqlConn.CreateCommand();
						// For each pair, the key columns of both constraints are fetched in one
						// query and collected into four parallel lists.
						relationColumnsCommand.CommandText = "SELECT CONSTRAINT_NAME,TABLE_NAME,COLUMN_NAME,ORDINAL_POSITION FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE WHERE CONSTRAINT_NAME = @ForeignKey OR CONSTRAINT_NAME = @PrimaryKey";
						SqlParameter foreignKeyParam = new SqlParameter("@ForeignKey", SqlDbType.VarChar, 256);
						SqlParameter primaryKeyParam = new SqlParameter("@PrimaryKey", SqlDbType.VarChar, 256);
						relationColumnsCommand.Parameters.Add(foreignKeyParam);
						relationColumnsCommand.Parameters.Add(primaryKeyParam);

						bool relationColumnsPrepared = false;

						ArrayList keyConstraintNames = new ArrayList();
						ArrayList keyTableNames = new ArrayList();
						ArrayList keyColumnNames = new ArrayList();
						ArrayList keyPositions = new ArrayList();
						for (int i = 0; i < constraintNames.Count; i++)
						{
							if (relationColumnsPrepared == false)
							{
								relationColumnsCommand.Prepare();
								relationColumnsPrepared = true;
							}
							foreignKeyParam.Value = constraintNames[i];
							primaryKeyParam.Value = referencedConstraintNames[i];
							SqlDataReader relReader = relationColumnsCommand.ExecuteReader();
							while (relReader.Read())
							{
								try
								{
									// A row without a usable position is skipped before anything
									// is added. The position is added first and the other three
									// lists right after, so index j describes the same row in all
									// four.
									object position = relReader.GetValue(3);
									if (position == null || Convert.IsDBNull(position))
										continue;
									keyPositions.Add(Convert.ToInt32(position, System.Globalization.CultureInfo.InvariantCulture));
								}
								catch
								{
									continue;
								}
								keyConstraintNames.Add(relReader.GetString(0));
								keyTableNames.Add(relReader.GetString(1));
								keyColumnNames.Add(relReader.GetString(2));
							}
							relReader.Close();
						}
						relationColumnsCommand.Dispose();

						for (int i = 0; i < constraintNames.Count; i++)
						{
							// The relation name is the loop index ("0", "1", ...), and it is the
							// key in _foreignKeysInfo.
							RelationInfo fki = new RelationInfo((i).ToString(System.Globalization.CultureInfo.InvariantCulture));
							string fkConstraintName = constraintNames[i].ToString();
							string referencedConstraintName = referencedConstraintNames[i].ToString();
							// find all columns for each constraint, in order
							int currentPos = 1;
							while (true)
							{
								// Columns are matched by ordinal: position p of the foreign key
								// pairs with position p of the referenced key. The loop stops at
								// the first position either key lacks. Positions are boxed ints,
								// so Equals(currentPos) compares values.
								int fkRowIndex = -1, referencedRowIndex = -1;
								for (int j = 0; fkRowIndex == -1 && j < keyConstraintNames.Count; j++)
								{
									if (keyConstraintNames[j].Equals(fkConstraintName) && keyPositions[j].Equals(currentPos))
										fkRowIndex = j;
								}
								if (fkRowIndex != -1)
								{
									for (int j = 0; referencedRowIndex == -1 && j < keyConstraintNames.Count; j++)
									{
										if (keyConstraintNames[j].Equals(referencedConstraintName) && keyPositions[j].Equals(currentPos))
											referencedRowIndex = j;
									}
								}

								// Example: FK (OrderID, ProductID) referencing PK (OrderID,
								// ProductID) gives pairs for positions 1 and 2, and stops at 3.
								if (fkRowIndex == -1 || referencedRowIndex == -1)
									break; // end of TABLE_NAME fields list

								// find foreign table (which "has" the foreign key)
								string tableName = keyTableNames[fkRowIndex].ToString();
								// A table or column that was not imported ends the walk. Pairs
								// found before it are kept.
								fki.childTableName = tableName;
								if (!_internalDataSet.Tables.Contains(tableName))
									break; // the table was not imported

								DataTable ft = _internalDataSet.Tables[tableName];
								string childColumnName = keyColumnNames[fkRowIndex].ToString();
								if (!ft.Columns.Contains(childColumnName))
									break; // the column was not imported

								tableName = keyTableNames[referencedRowIndex].ToString();
								fki.parentTableName = tableName;
								if (!_internalDataSet.Tables.Contains(tableName))
									break; // the table was not imported
								DataTable pt = _internalDataSet.Tables[tableName];
								string parentColumnName = keyColumnNames[referencedRowIndex].ToString();
								if (!pt.Columns.Contains(parentColumnName))
									break; // the column was not imported

								fki.parentFieldNames.Add(parentColumnName);
								fki.childFieldNames.Add(childColumnName);
								currentPos++;
							}
							// Only relations with at least one column pair are stored.
							if (fki.parentFieldNames.Count != 0)
							{
								_foreignKeysInfo.Add(fki.relationName, fki);
							}
						}
					}
				}

				sqlConn.Close();
				sqlConn.Dispose();
			}
		}

		/// <summary>
		/// Lists the tables and views the current user owns or has been granted, using sysusers,
		/// sysmembers, sysobjects and sysprotects. Names are stored with owner-qualified forms in
		/// ExtendedProperties. Keys and relations are then read from sysindexes and sysreferences
		/// by object id.
		/// </summary>
		private void GetTablesSQLAccessibleByUser(Connection conn, bool tableNamesOnly, ArrayList onlyTheseTables)
		{
			SqlConnection sqlConn = conn.DbConnection as SqlConnection;
			if (sqlConn == null) return;

			// sysusersCmd is created here and reused below, with new SQL for each object's owner.
			SqlCommand userCmd = sqlConn.CreateCommand();
			SqlCommand sysusersCmd = sqlConn.CreateCommand();
			userCmd.CommandText = "SELECT USER_NAME()";
			string currentUser = userCmd.ExecuteScalar() as string;
			userCmd.Dispose();

			short currentUid = -1;
			short currentGid = -1;
			ArrayList curUids = new ArrayList();

			if (currentUser == null) currentUser = "";
			// Finds the current user's uid and gid by name among the rows where uid differs from
			// gid, stopping at the first match.
			sysusersCmd.CommandText = "SELECT uid, gid, name FROM sysusers WHERE (uid <> gid)";
			SqlDataReader userReader = sysusersCmd.ExecuteReader();
			while (userReader.Read())
			{
				string tmpName = userReader.GetString(2);
				if (tmpName == currentUser)
				{
					currentUid = userReader.GetInt16(0);
					currentGid = userReader.GetInt16(1);
					break;
				}
			}
			userReader.Close();

			// currentGid stays -1 when the current user is not found in sysusers. In that case the
			// -1 entry matches no sysprotects uid.
			curUids.Add(currentGid);
			// curUids collects the gid and every group the user belongs to in sysmembers. A
			// sysprotects row for any of these ids counts as a group permission.
			SqlCommand roleCmd = sqlConn.CreateCommand();
			// currentUid is a short formatted with the invariant culture, so the concatenated SQL
			// holds only a number such as "5" or "-1".
			roleCmd.CommandText = "SELECT memberuid, groupuid FROM sysmembers WHERE memberuid = " + currentUid.ToString(System.Globalization.CultureInfo.InvariantCulture);
			SqlDataReader roleReader = roleCmd.ExecuteReader();
			short roleID;
			while (roleReader.Read())
			{
				roleID = roleReader.GetInt16(1);
				curUids.Add(roleID);
			}
			roleReader.Close();
			roleCmd.Dispose();

			SqlCommand infoCommand = sqlConn.CreateCommand();
			// Every object is read once, and ImportEntity filters by kind.
			infoCommand.CommandText = "SELECT name, type, uid, id FROM sysobjects";
			SqlDataReader reader = infoCommand.ExecuteReader();
			StringCollection objectNames = new StringCollection();
			ArrayList objectUids = new ArrayList();
			ArrayList objectIds = new ArrayList();
			string objectName;
			string objectKind;
			short objectUid;
			int objectId;
			while (reader.Read())
			{
				objectName = reader.GetString(0).Trim();
				objectKind = reader.GetString(1).Trim();
				objectUid = reader.GetInt16(2);
				objectId = reader.GetInt32(3);

				// Type codes are trimmed and then mapped to "TABLE" or "VIEW", so ImportEntity can
				// judge them. ImportEntity("TABLE") reads the first TABLE option, so tables are
				// kept here only while that option is checked.
				if (objectKind == "U") objectKind = "TABLE";
				if (objectKind == "V") objectKind = "VIEW";

				if (this.ImportEntity(objectKind))
				{
					if (!(objectName == "dtproperties" && objectKind == "TABLE"))
					{
						objectNames.Add(objectName);
						objectUids.Add(objectUid);
						objectIds.Add(objectId);
					}
				}
			}
			reader.Close();
			infoCommand.Dispose();

			for (int i = 0; i < objectNames.Count; i++)
			{
				string tblName = objectNames[i];
				short uid = (short)objectUids[i];
				int id = (int)objectIds[i];
				// The owner name is looked up per object. When no row is found, the owner is taken
				// to be the current user.
				sysusersCmd.CommandText = "SELECT name from sysusers WHERE uid = " + uid.ToString(System.Globalization.CultureInfo.InvariantCulture);
				string ownerName = currentUser;
				object scalarValue = sysusersCmd.ExecuteScalar();
				if (scalarValue != null) ownerName = scalarValue.ToString();

				bool importIt = true;
				// currentUid equal to 1 is treated as seeing every object. Any other user sees
				// only their own objects, unless a sysprotects row found below grants access.
				if (currentUid != 1 && uid != currentUid)
				{
					importIt = false;

					SqlCommand sysprotectsCmd = sqlConn.CreateCommand();
					// Every permission row for the object is read. The id is an int concatenated
					// into the SQL.
					sysprotectsCmd.CommandText = "SELECT id, uid, action, protecttype, grantor FROM sysprotects WHERE id = " + id;
					SqlDataReader protReader = sysprotectsCmd.ExecuteReader();

					bool userGranted = false;
					bool userDenied = false;
					bool groupGranted = false;
					bool groupDenied = false;
					while (protReader.Read())
					{
						short prot_uid = protReader.GetInt16(1);
						byte prot_action = protReader.GetByte(2);
						byte prot_protecttype = protReader.GetByte(3);
						short prot_grantor = protReader.GetInt16(4);
						// Only permissions whose grantor equals the object's owner uid are
						// counted.
						if (prot_grantor == uid)
						{
							bool isCurrentUserOrGroup = false;
							for (int j = 0; j < curUids.Count; j++)
							{
								if ((short)curUids[j] == prot_uid) isCurrentUserOrGroup = true;
							}

							// Only rows with action 193 are considered. Protecttype 206 sets a
							// denied flag, and 204 or 205 a granted flag. The flags are tracked
							// separately for the user's own uid and for any id in curUids.
							if (prot_action.Equals((byte)193))
							{
								if (prot_protecttype.Equals((byte)206))
								{
									if (isCurrentUserOrGroup)
										groupDenied = true;
								}
								if (prot_protecttype.Equals((byte)204) || prot_protecttype.Equals((byte)205))
								{
									if (isCurrentUserOrGroup)
										groupGranted = true;
								}
								if (prot_protecttype.Equals((byte)206) && prot_uid == currentUid) userDenied = true;
								if (prot_protecttype.Equals((byte)204) || prot_protecttype.Equals((byte)205))
								{
									if (prot_uid == currentUid) userGranted = true;
								}
							}
						}
					}
					protReader.Close();
					sysprotectsCmd.Dispose();

					// A group grant counts only when no group or user denial exists. A user grant
					// counts unless the user is denied. Example: a group grant with a user denial
					// is excluded, while a user grant with a group denial is included.
					if (groupGranted && !groupDenied && !userDenied) importIt = true;
					if (userGranted && !userDenied) importIt = true;
				}

				if (importIt)
				{
					if (tableNamesOnly || onlyTheseTables == null || ContainsOrRelationNameContains(onlyTheseTables, tblName))
					{
						// DataTables are keyed by bare name, so the first object with a given name
						// wins and same-named objects of other owners are dropped.
						if (!_internalDataSet.Tables.Contains(tblName))
						{
							DataTable dt = _internalDataSet.Tables.Add(tblName);
							// Example: table Orders owned by u2, read by another user, gets
							// PublishedName "Orders (u2)" and FormattedName "[u2].[Orders]". For
							// the current user's own table both are just the name, and
							// FormattedName is bracket-quoted.
							dt.ExtendedProperties.Add("PublishedName", ownerName.Equals(currentUser) ? tblName : tblName + " (" + ownerName + ")");
							dt.ExtendedProperties.Add("FormattedName", ownerName.Equals(currentUser) ? "[" + tblName.Replace("]", "]]") + "]" : "[" + ownerName.Replace("]", "]]") + "].[" + tblName.Replace("]", "]]") + "]");
							// The table part is quoted with the connection's quotation marks only
							// for another owner's table, before it is prefixed with "[owner]." in
							// DbTableName.
							if (!ownerName.Equals(currentUser))
							{
								IdentifierHelper.QualifyIdentifier(ref tblName, conn.SqlInfo.LeftNameQuotationMark, conn.SqlInfo.RightNameQuotationMark, false);
							}
							dt.ExtendedProperties.Add("DbTableName", ownerName.Equals(currentUser) ? tblName : "[" + ownerName + "]." + tblName);
							// TableID is the sysobjects id. The key and relation queries below use
							// it, and every table this method adds carries it.
							dt.ExtendedProperties.Add("TableID", id);
						}
					}
				}
			}

			// import whole table structure, not only table names (tableNamesOnly==false)
			if (!tableNamesOnly)
			{
				SqlCommand tableCommand = sqlConn.CreateCommand();
				foreach (System.Data.DataTable dt in _internalDataSet.Tables)
				{
					// FormattedName is used so another owner's table is addressed through its
					// owner.
					tableCommand.CommandText = "SELECT * FROM " + dt.ExtendedProperties["FormattedName"].ToString();
					SqlDataReader tableReader = tableCommand.ExecuteReader(CommandBehavior.SchemaOnly);
					DataTable schemaTable = tableReader.GetSchemaTable();
					tableReader.Close();
					foreach (DataRow schemaRow in schemaTable.Rows)
					{
						DataColumn dc = dt.Columns.Add((string)schemaRow["ColumnName"], (Type)schemaRow["DataType"]);
						object tryVal;
						tryVal = schemaRow["ColumnSize"];
						if (tryVal != null && !tryVal.Equals(Convert.DBNull))
						{
							try
							{
								dc.ExtendedProperties["MaxLength"] = Convert.ChangeType(tryVal, typeof(int), System.Globalization.CultureInfo.InvariantCulture);
							}
							catch
							{
								dc.ExtendedProperties["MaxLength"] = int.MaxValue;
							}
						}
						// The per-column metadata follows the same rules as the INFORMATION_SCHEMA
						// path.
						if (dc.DataType == typeof(decimal) || dc.DataType == typeof(float) || dc.DataType == typeof(double))
						{
							tryVal = schemaRow["NumericPrecision"];
							if (tryVal != null && !tryVal.Equals(Convert.DBNull))
							{
								byte ibyte = (byte)Convert.ChangeType(tryVal, typeof(byte), System.Globalization.CultureInfo.InvariantCulture);
								dc.ExtendedProperties["Precision"] = ibyte == 255 ? (byte)0 : ibyte;
							}
							tryVal = schemaRow["NumericScale"];
							if (tryVal != null && !tryVal.Equals(Convert.DBNull))
							{
								byte ibyte = (byte)Convert.ChangeType(tryVal, typeof(byte), System.Globalization.CultureInfo.InvariantCulture);
								dc.ExtendedProperties["Scale"] = ibyte == 255 ? (byte)0 : ibyte;
							}
						}
						tryVal = schemaRow["AllowDBNull"];
						if (tryVal != null && !tryVal.Equals(Convert.DBNull))
						{
							dc.ExtendedProperties["Nullable"] = Convert.ChangeType(tryVal, typeof(bool), System.Globalization.CultureInfo.InvariantCulture);
						}
						tryVal = schemaRow["ProviderType"];
						if (tryVal != null && !tryVal.Equals(Convert.DBNull))
						{
							dc.ExtendedProperties["NativeDbType"] = Convert.ChangeType(tryVal, typeof(int), System.Globalization.CultureInfo.InvariantCulture);
						}

						tryVal = schemaRow["IsIdentity"];
						if (tryVal != null && !tryVal.Equals(Convert.DBNull))
						{
							if ((bool)Convert.ChangeType(tryVal, typeof(bool), System.Globalization.CultureInfo.InvariantCulture))
							{
								dc.ExtendedProperties["RowIdentity"] = true;
							}
						}

						tryVal = schemaRow["IsReadOnly"];
						if (tryVal != null && !tryVal.Equals(Convert.DBNull))
						{
							if ((bool)Convert.ChangeType(tryVal, typeof(bool), System.Globalization.CultureInfo.InvariantCulture))
							{
								dc.ExtendedProperties["ReadOnly"] = true;
							}
						}
					}
				}
				tableCommand.Dispose();

				SqlCommand keyColumnsCommand = sqlConn.CreateCommand();
				// Key columns are found by joining the index that has the same name as a child
				// object of the table. Rows whose object xtype is "PK" are primary-key columns,
				// ordered by column id.
				keyColumnsCommand.CommandText = "SELECT syscolumns.name, sysobjects.xtype FROM sysobjects JOIN sysindexes ON (sysobjects.parent_obj = sysindexes.id) JOIN sysindexkeys ON (sysindexes.id = sysindexkeys.id AND sysindexkeys.indid = sysindexes.indid) JOIN syscolumns ON (syscolumns.colid = sysindexkeys.colid AND syscolumns.id = sysobjects.parent_obj) WHERE (sysobjects.parent_obj = @tableid AND sysobjects.name = sysindexes.name) ORDER BY sysindexkeys.colid ASC";
				SqlParameter tableIDParam = new SqlParameter("@tableid", SqlDbType.Int);
				keyColumnsCommand.Parameters.Add(tableIDParam);
				// Prepared once and executed for each table with its TableID.
				keyColumnsCommand.Prepare();

				foreach (DataTable dt in _internalDataSet.Tables)
				{
					tableIDParam.Value = (int)dt.ExtendedProperties["TableID"];
					SqlDataReader colReader = keyColumnsCommand.ExecuteReader();
					while (colReader.Read())
					{
						if (colReader.GetString(1) == "PK")
						{
							string nameVal = colReader.GetString(0);
							if (dt.Columns.IndexOf(nameVal) > -1)
							{
								// only add to prim. key if not there already - this puts
								// the composite prim. key in order depending of how they
								// were arranged in the database:  e.g. 
								// Db definition: ProductID, OrderID decides PK(ProductID,OrderID)
								bool notFound = true;
								// A column already in the key is skipped, so each column appears
								// at most once.
								for (int t = 0; t < dt.PrimaryKey.Length; t++)
								{
									if (dt.PrimaryKey[t].ColumnName == nameVal)
									{
										notFound = false;
										break;
									}
								}
								if (notFound)
								{
									int len = dt.PrimaryKey.Length;
									DataColumn[] newPKeyArray = new DataColumn[len + 1];
									dt.PrimaryKey.CopyTo(newPKeyArray, 0);
									newPKeyArray[newPKeyArray.Length - 1] = dt.Columns[nameVal];
									dt.PrimaryKey = newPKeyArray;
								}
							}
						}
					}
					colReader.Close();
				}
				keyColumnsCommand.Dispose();

				// Foreign Keys - Relations... 
				if (onlyTheseTables == null && _internalDataSet.Tables.Count >= 2)
				{
					// Relations are read only without a table filter and with at least two tables,
					// so a table that references itself is not found when it is the only table.
					Hashtable constraints = new Hashtable();
					SqlCommand fkCommand = sqlConn.CreateCommand();
					fkCommand.CommandText = "SELECT sysobjects.id, sysobjects.name, sysobjects.type FROM sysobjects JOIN sysreferences ON (sysobjects.id = sysreferences.constid) WHERE (sysreferences.fkeyid IN @inlist) AND (sysreferences.rkeyid IN @inlist)";
					// The IN list is text built from the numeric TableIDs, formatted with the
					// invariant culture, and substituted for "@inlist". Example: ids 101 and 202
					// give "(101, 202)". Both the referencing and the referenced table must be in
					// the list.
					string parameterList = "(";
					for (int i = 0; i < _internalDataSet.Tables.Count; i++)
					{
						System.Data.DataTable dt = _internalDataSet.Tables[i];
						if (i > 0) parameterList += ", ";
						// constraints maps each TableID to the table's DbTableName, or to its
						// DataTable name when that property is missing. Relation ends are stored
						// under these names.
						int tableId = (int)dt.ExtendedProperties["TableID"];
						string tableName = dt.TableName;
						if (dt.ExtendedProperties.Contains("DbTableName"))
						{
							tableName = (string)dt.ExtendedProperties["DbTableName"];
						}
						constraints.Add(tableId, tableName);
						parameterList += tableId.ToString(System.Globalization.CultureInfo.InvariantCulture);
					}

					parameterList += ")";

					fkCommand.CommandText = fkCommand.CommandText.Replace("@inlist", parameterList);
					SqlDataReader fkReader = fkCommand.ExecuteReader();
					Hashtable foreignKeyInfo = new Hashtable();
					Hashtable pkeyPositions = new Hashtable();
					Hashtable fkeyPositions = new Hashtable();
					while (fkReader.Read())
					{
						// Only objects of type "F" become RelationInfo entries. They are keyed by
						// id in foreignKeyInfo and by name in _foreignKeysInfo.
						if (fkReader.GetString(2).Trim() == "F")
						{
							RelationInfo fki = new RelationInfo(fkReader.GetString(1));
							fki.relationId = fkReader.GetInt32(0);
							foreignKeyInfo.Add(fki.relationId, fki);
							_foreignKeysInfo.Add(fki.relationName, fki);
						}
					}
					fkReader.Close();

					// The same command object is reused with new SQL that selects the
					// sysreferences rows of the collected constraint ids.
					fkCommand.CommandText = "SELECT * from sysreferences WHERE constid IN @inlist";
					parameterList = "(";

					System.Collections.IDictionaryEnumerator fkEnumerator;
					fkEnumerator = foreignKeyInfo.GetEnumerator();
					while (fkEnumerator.MoveNext())
					{
						if (parameterList.Length > 1)
						{
							parameterList += ", ";
						}
						parameterList += ((int)fkEnumerator.Key).ToString(System.Globalization.CultureInfo.InvariantCulture);
					}
					// When no foreign keys were found, the list is still just "(", so the second
					// query is skipped.
					if (parameterList.Length != 1)
					{
						parameterList += ")";
						fkCommand.CommandText = fkCommand.CommandText.Replace("@inlist", parameterList);

						// Ok lets get the keys structure
						fkReader = fkCommand.ExecuteReader();
						while (fkReader.Read())
						{
							int constraintIDOrd = fkReader.GetOrdinal("constid");
							int constraintID = fkReader.GetInt32(constraintIDOrd);
							RelationInfo fki = (RelationInfo)foreignKeyInfo[constraintID];

							int keyCountOrd = fkReader.GetOrdinal("keycnt");
							int tableIDOrd = fkReader.GetOrdinal("fkeyid");
							int referencedTableIDOrd = fkReader.GetOrdinal("rkeyid");
							fki.parentTableName = (string)constraints[fkReader.GetInt32(referencedTableIDOrd)];
							fki.childTableName = (string)constraints[fkReader.GetInt32(tableIDOrd)];
							ArrayList fkeyLists = new ArrayList();
							ArrayList pkeyLists = new ArrayList();
							// keycnt says how many fkeyN/rkeyN column pairs are filled. Example:
							// keycnt 2 reads fkey1, fkey2, rkey1 and rkey2 as column ids.
							short keys = fkReader.GetInt16(keyCountOrd);
							for (short j = 1; j <= keys; j++)
							{
								// get the numbers here...
								string fkeyName = "fkey" + j.ToString(System.Globalization.CultureInfo.InvariantCulture);
								string pkeyName = "rkey" + j.ToString(System.Globalization.CultureInfo.InvariantCulture);
								int fkeyOrd = fkReader.GetOrdinal(fkeyName);
								int pkeyOrd = fkReader.GetOrdinal(pkeyName);
								fkeyLists.Add(fkReader.GetInt16(fkeyOrd));
								pkeyLists.Add(fkReader.GetInt16(pkeyOrd));
							}
							pkeyPositions.Add(constraintID, pkeyLists);
							fkeyPositions.Add(constraintID, fkeyLists);
						}
						fkReader.Close();

						// ok, ... the relations

						SqlCommand fieldIDCommand = sqlConn.CreateCommand();
						fieldIDCommand.CommandText = "SELECT name FROM syscolumns WHERE id = @tableid AND colid = @columnid";
						SqlParameter fieldIDParam1 = new SqlParameter("@tableid", SqlDbType.Int);
						SqlParameter fieldIDParam2 = new SqlParameter("@columnid", SqlDbType.Int);
						fieldIDCommand.Parameters.Add(fieldIDParam1);
						fieldIDCommand.Parameters.Add(fieldIDParam2);

						// Each relation's table names are turned back into TableIDs, and each
						// column id into a column name, one ExecuteScalar per column.
						IDictionaryEnumerator myEnumerator = _foreignKeysInfo.GetEnumerator();
						while (myEnumerator.MoveNext())
						{
							RelationInfo fki = (RelationInfo)myEnumerator.Value;
							int idx = (int)fki.relationId;
							// parentFieldNames receive the referenced table's columns (the rkey
							// positions) and childFieldNames the referencing table's columns (the
							// fkey positions).
							ArrayList childColumnIds = (ArrayList)fkeyPositions[idx];
							ArrayList parentColumnIds = (ArrayList)pkeyPositions[idx];

							// Table ids are found by comparing the relation's table names with
							// each DataTable's DbTableName property, which every table this method
							// adds carries.
							int parentTableId = -1;
							int childTableId = -1;
							for (int i = 0; i < _internalDataSet.Tables.Count; i++)
							{
								System.Data.DataTable dt = _internalDataSet.Tables[i];
								if (((string)dt.ExtendedProperties["DbTableName"]).Equals(fki.parentTableName))
									parentTableId = (int)dt.ExtendedProperties["TableID"];
								if (((string)dt.ExtendedProperties["DbTableName"]).Equals(fki.childTableName))
									childTableId = (int)dt.ExtendedProperties["TableID"];
							}

							fieldIDCommand.Parameters[0].Value = parentTableId.ToString(System.Globalization.CultureInfo.InvariantCulture);
							// The rkey column ids are resolved against parentTableId, the
							// referenced table. An id with no
							// syscolumns row is skipped, which leaves fewer parent names than
							// child names. Import only joins as many pairs as both lists hold.
							for (int i = 0; i < parentColumnIds.Count; i++)
							{
								fieldIDCommand.Parameters[1].Value = ((short)parentColumnIds[i]).ToString(System.Globalization.CultureInfo.InvariantCulture);
								object columnname = fieldIDCommand.ExecuteScalar();
								if (columnname != null)
								{
									fki.parentFieldNames.Add(columnname.ToString());
								}
							}

							// The child's column ids are resolved the same way against the
							// referencing table.
							fieldIDCommand.Parameters[0].Value = childTableId.ToString(System.Globalization.CultureInfo.InvariantCulture);
							for (int i = 0; i < childColumnIds.Count; i++)
							{
								fieldIDCommand.Parameters[1].Value = ((short)childColumnIds[i]).ToString(System.Globalization.CultureInfo.InvariantCulture);
								object columnname = fieldIDCommand.ExecuteScalar();
								if (columnname != null)
								{
									fki.childFieldNames.Add(columnname.ToString());
								}
							}
						}
						fieldIDCommand.Dispose();
					}
					fkCommand.Dispose();
				}
			}

			// The provider connection is closed and disposed here. Open then closes its wrapper as
			// well.
			sqlConn.Close();
			sqlConn.Dispose();
		}

		/// <summary>
		/// Oracle reader. It lists the user's tables, and views when that option is on, then reads
		/// column schemas, primary keys from USER_CONSTRAINTS and foreign keys within the same
		/// owner.
		/// </summary>
		private void GetTablesOracle(Connection conn, bool tableNamesOnly, ArrayList onlyTheseTables)
		{
			IDbConnection oConn = conn.DbConnection;
			if (oConn == null)
			{
				return;
			}
			IDbCommand infoCommand = oConn.CreateCommand();
			// Tables are listed without consulting ImportEntity. Only views depend on an option.
			infoCommand.CommandText = "SELECT TABLE_NAME FROM USER_TABLES ORDER BY TABLE_NAME";
			IDataReader reader = infoCommand.ExecuteReader();
			while (reader.Read())
			{
				string tableName = reader.GetString(0);
				if (tableNamesOnly || onlyTheseTables == null || ContainsOrRelationNameContains(onlyTheseTables, tableName))
				{
					if (!_internalDataSet.Tables.Contains(tableName))
					{
						_internalDataSet.Tables.Add(tableName);
					}
				}
			}
			reader.Close();

			if (ImportEntity("VIEW"))
			{
				infoCommand.CommandText = "SELECT VIEW_NAME FROM USER_VIEWS ORDER BY VIEW_NAME";
				reader = infoCommand.ExecuteReader();
				while (reader.Read())
				{
					string tableName = reader.GetString(0);
					if (tableNamesOnly || onlyTheseTables == null || ContainsOrRelationNameContains(onlyTheseTables, tableName))
					{
						if (!_internalDataSet.Tables.Contains(tableName))
						{
							_internalDataSet.Tables.Add(tableName);
						}
					}
				}
				reader.Close();
			}
			infoCommand.Dispose();

			// import whole table structure, not only table names (tableNamesOnly==false)
			if (!tableNamesOnly)
			{
				IDbCommand tableCommand = oConn.CreateCommand();
				foreach (System.Data.DataTable dt in _internalDataSet.Tables)
				{
					// The name is double-quoted with any quote doubled, so it is used exactly as
					// stored, including case.
					tableCommand.CommandText = "SELECT * FROM \"" + dt.TableName.Replace("\"", "\"\"") + "\"";
					IDataReader tableReader = tableCommand.ExecuteReader(CommandBehavior.SchemaOnly);
					DataTable schemaTable = tableReader.GetSchemaTable();
					tableReader.Close();
					foreach (DataRow schemaRow in schemaTable.Rows)
					{
						DataColumn dc = dt.Columns.Add((string)schemaRow["ColumnName"]);
						dc.DataType = (Type) schemaRow["DataType"];
						object tryVal;
						tryVal = schemaRow["ColumnSize"];
						if (tryVal != null && !tryVal.Equals(Convert.DBNull))
						{
							try
							{
								dc.ExtendedProperties["MaxLength"] = Convert.ChangeType(tryVal, typeof(int), System.Globalization.CultureInfo.InvariantCulture);
							}
							catch
							{
								dc.ExtendedProperties["MaxLength"] = int.MaxValue;
							}
						}
						// Unlike the SQL Server path, precision and scale are recorded for every
						// column that reports them, with 255 stored as 0.
						tryVal = schemaRow["NumericPrecision"];
						if (tryVal != null && !tryVal.Equals(Convert.DBNull))
						{
							byte ibyte = (byte)Convert.ChangeType(tryVal, typeof(byte), System.Globalization.CultureInfo.InvariantCulture);
							dc.ExtendedProperties["Precision"] = ibyte == 255 ? (byte)0 : ibyte;
						}
						tryVal = schemaRow["NumericScale"];
						if (tryVal != null && !tryVal.Equals(Convert.DBNull))
						{
							byte ibyte = (byte)Convert.ChangeType(tryVal, typeof(byte), System.Globalization.CultureInfo.InvariantCulture);
							dc.ExtendedProperties["Scale"] = ibyte == 255 ? (byte)0 : ibyte;
						}
						tryVal = schemaRow["AllowDBNull"];
						if (tryVal != null && !tryVal.Equals(Convert.DBNull))
						{
							dc.ExtendedProperties["Nullable"] = Convert.ChangeType(tryVal, typeof(bool), System.Globalization.CultureInfo.InvariantCulture);
						}
						tryVal = schemaRow["ProviderType"];
						if (tryVal != null && !tryVal.Equals(Convert.DBNull))
						{
							dc.ExtendedProperties["NativeDbType"] = Convert.ChangeType(tryVal, typeof(int), System.Globalization.CultureInfo.InvariantCulture);
						}
						// IsReadOnly is optional in this provider's schema table. No RowIdentity
						// flag is set on this path.
						if (schemaTable.Columns.Contains("IsReadOnly"))
						{
							tryVal = schemaRow["IsReadOnly"];
							if (tryVal != null && !tryVal.Equals(Convert.DBNull))
							{
								if ((bool)Convert.ChangeType(tryVal, typeof(bool), System.Globalization.CultureInfo.InvariantCulture))
								{
									dc.ExtendedProperties["ReadOnly"] = true;
								}
							}
						}
					}
				}
				tableCommand.Dispose();

				IDbCommand tableConstraintsCommand = oConn.CreateCommand();
				tableConstraintsCommand.CommandText = "SELECT CONSTRAINT_NAME FROM USER_CONSTRAINTS WHERE TABLE_NAME = :p1 AND CONSTRAINT_TYPE = 'P'";
				IDataParameter tableConstraintsParam = conn.CreateParameter();
				tableConstraintsParam.ParameterName = "p1";
				tableConstraintsCommand.Parameters.Add(tableConstraintsParam);

				IDbCommand constraintColumnsCommand = oConn.CreateCommand();
				// Lists each column of the table with its constraint name. Columns of the
				// primary-key constraint found above are appended to the key.
				constraintColumnsCommand.CommandText = "SELECT COLUMN_NAME,CONSTRAINT_NAME FROM USER_CONS_COLUMNS WHERE TABLE_NAME = :p1";
				IDataParameter constraintsParam = conn.CreateParameter();
				constraintsParam.ParameterName = "p1";
				constraintColumnsCommand.Parameters.Add(constraintsParam);

				bool tableConstraintsPrepared = false;
				bool constraintColumnsPrepared = false;

				foreach (System.Data.DataTable dt in _internalDataSet.Tables)
				{
					if (tableConstraintsPrepared == false)
					{
						tableConstraintsCommand.Prepare();
						tableConstraintsPrepared = true;
					}

					string pKeyConstraintName = "";

					tableConstraintsParam.Value = dt.TableName;
					IDataReader colReader = tableConstraintsCommand.ExecuteReader();
					while (colReader.Read())
					{
						pKeyConstraintName = colReader.GetString(0);
						// there can be just one primary key
						break;
					}
					colReader.Close();

					if (constraintColumnsPrepared == false)
					{
						constraintColumnsCommand.Prepare();
						constraintColumnsPrepared = true;
					}
					constraintsParam.Value = dt.TableName;
					colReader = constraintColumnsCommand.ExecuteReader();
					while (colReader.Read())
					{
						string currentColumnName = colReader.GetString(0);
						string currentColumnConstraint = colReader.GetString(1);
						if (currentColumnConstraint == pKeyConstraintName)
						{
							if (dt.Columns.Contains(currentColumnName))
							{
								DataColumn newPkey = dt.Columns[currentColumnName];
								int len = dt.PrimaryKey.GetLength(0);
								DataColumn[] newPKeyArray = new DataColumn[len + 1];
								System.Array.Copy(dt.PrimaryKey, 0, newPKeyArray, 0, len);
								newPKeyArray[len] = newPkey;
								dt.PrimaryKey = newPKeyArray;
							}
						}
					}
					colReader.Close();
				}
				tableConstraintsCommand.Dispose();
				constraintColumnsCommand.Dispose();


				// Foreign Keys - Relations... 
				if (onlyTheseTables == null)
				{
					// get the FK constraints
					ArrayList constraintNames = new ArrayList();
					ArrayList referencedConstraintNames = new ArrayList();
					IDbCommand fkCommand = oConn.CreateCommand();
					// Only referential constraints whose referenced owner equals their own owner
					// are read.
					fkCommand.CommandText = "SELECT CONSTRAINT_NAME,R_CONSTRAINT_NAME FROM USER_CONSTRAINTS WHERE CONSTRAINT_TYPE = 'R' AND OWNER = R_OWNER";
					IDataReader fkReader = fkCommand.ExecuteReader();
					while (fkReader.Read())
					{
						constraintNames.Add(fkReader.GetString(0));
						referencedConstraintNames.Add(fkReader.GetString(1));
					}
					fkReader.Close();
					fkCommand.Dispose();

					IDbCommand relationColumnsCommand = oConn.CreateCommand();
					relationColumnsCommand.CommandText = "SELECT CONSTRAINT_NAME,TABLE_NAME,COLUMN_NAME,POSITION FROM USER_CONS_COLUMNS WHERE CONSTRAINT_NAME = :p1 OR CONSTRAINT_NAME = :p2";
					IDataParameter relationColumnsConstraintParam1 = conn.CreateParameter();
					IDataParameter relationColumnsConstraintParam2 = conn.CreateParameter();
					relationColumnsConstraintParam1.ParameterName = "p1";
					relationColumnsConstraintParam2.ParameterName = "p2";
					relationColumnsCommand.Parameters.Add(relationColumnsConstraintParam1);
					relationColumnsCommand.Parameters.Add(relationColumnsConstraintParam2);

					bool relationColumnsPrepared = false;

					ArrayList keyConstraintNames = new ArrayList();
					ArrayList keyTableNames = new ArrayList();
					ArrayList keyColumnNames = new ArrayList();
					ArrayList keyPositions = new ArrayList();
					for (int i = 0; i < constraintNames.Count; i++)
					{
						if (relationColumnsPrepared == false)
						{
							relationColumnsCommand.Prepare();
							relationColumnsPrepared = true;
						}
						relationColumnsConstraintParam1.Value = constraintNames[i];
						relationColumnsConstraintParam2.Value = referencedConstraintNames[i];
						IDataReader relReader = relationColumnsCommand.ExecuteReader();
						while (relReader.Read())
						{
							keyConstraintNames.Add(relReader.GetString(0));
							keyTableNames.Add(relReader.GetString(1));
							keyColumnNames.Add(relReader.GetString(2));
							// POSITION arrives as a decimal and is converted to a boxed int, so
							// the Equals(currentPos) checks below compare integers.
							keyPositions.Add(System.Convert.ChangeType(relReader.GetDecimal(3), typeof(int), System.Globalization.CultureInfo.InvariantCulture));
						}
						relReader.Close();
					}
					relationColumnsCommand.Dispose();

					for (int i = 0; i < constraintNames.Count; i++)
					{
						// Relations are named by loop index and paired by ordinal position, as on
						// the SQL Server path.
						RelationInfo fki = new RelationInfo((i).ToString(System.Globalization.CultureInfo.InvariantCulture));
						string fkConstraintName = constraintNames[i].ToString();
						string referencedConstraintName = referencedConstraintNames[i].ToString();
						// find all columns for each constraint, in order
						int currentPos = 1;
						while (true)
						{
							int fkRowIndex = -1, referencedRowIndex = -1;
							for (int j = 0; fkRowIndex == -1 && j < keyConstraintNames.Count; j++)
							{
								if (keyConstraintNames[j].Equals(fkConstraintName) && keyPositions[j].Equals(currentPos))
									fkRowIndex = j;
							}
							if (fkRowIndex != -1)
							{
								for (int j = 0; referencedRowIndex == -1 && j < keyConstraintNames.Count; j++)
								{
									if (keyConstraintNames[j].Equals(referencedConstraintName) && keyPositions[j].Equals(currentPos))
										referencedRowIndex = j;
								}
							}

							// The walk ends at the first position missing from either constraint.
							// A table or column not imported also ends it, and pairs found before
							// that are kept.
							if (fkRowIndex == -1 || referencedRowIndex == -1)
								break; // end of TABLE_NAME fields list

							// assumption: every constraint has FOREIGN KEYS AND PRIMARY KEYS
							string tableName = keyTableNames[fkRowIndex].ToString();
							fki.childTableName = tableName;
							if (!_internalDataSet.Tables.Contains(tableName))
								break; // the table was not imported

							// find foreign table (which "has" the foreign key)
							DataTable ft = _internalDataSet.Tables[tableName];

							string columnName = keyColumnNames[fkRowIndex].ToString();
							if (!ft.Columns.Contains(columnName))
								break; // the column was not imported

							tableName = keyTableNames[referencedRowIndex].ToString();
							fki.parentTableName = tableName;
							if (!_internalDataSet.Tables.Contains(tableName))
								break; // the table was not imported
							// get the table name object
							DataTable pt = _internalDataSet.Tables[tableName];
							columnName = keyColumnNames[referencedRowIndex].ToString();
							if (!pt.Columns.Contains(columnName))
								break; // the column was not imported

							fki.parentFieldNames.Add(columnName);
							fki.childFieldNames.Add(keyColumnNames[fkRowIndex].ToString());
							currentPos++;
						}
						if (fki.parentFieldNames.Count != 0)
						{
							_foreignKeysInfo.Add(fki.relationName, fki);
						}
					}
				}
			}

			// The provider connection is closed and disposed here, before Open closes its wrapper.
			oConn.Close();
			oConn.Dispose();
		}
		/// <summary>
		/// Maps a BDP data type code and subtype to a CLR type for DataColumn.DataType and for
		/// parameters. Codes not listed give string.
		/// </summary>
		static private Type ConvertBDPTypeToNativeType(int dataType, int subType)
		{
			Type sType = typeof(string);

			if (dataType == 1) sType = typeof(string);
			if (dataType == 2) sType = typeof(bool);
			if (dataType == 3) sType = typeof(Int16);
			if (dataType == 4) sType = typeof(Int32);
			if (dataType == 5) sType = typeof(long);
			if (dataType == 6) sType = typeof(System.Single);
			if (dataType == 7) sType = typeof(double);
			if (dataType == 8) sType = typeof(decimal);
			if (dataType == 9) sType = typeof(DateTime);
			if (dataType == 10) sType = typeof(DateTime);
			if (dataType == 11) sType = typeof(DateTime);
			if (dataType == 12) sType = typeof(byte[]);
			if (dataType == 13) sType = typeof(byte[]);
			// Code 14 gives byte[], except subtypes 53, 55 and 56, which give char[]. Examples:
			// (4, any) gives Int32, (14, 55) gives char[], and (15, 0) gives string.
			if (dataType == 14)
			{
				sType = typeof(byte[]);
				switch (subType)
				{
					case 53:
					case 55:
					case 56:
						sType = typeof(char[]);
						break;
					default:
						break;
				}
			}
			if (dataType == 16) sType = typeof(System.Guid);

			return sType;
		}

		/// <summary>
		/// BDP reader. Through reflection it lists tables, views and synonyms, then reads columns
		/// and primary-key columns for each. When several schemas appear, names outside UserId's
		/// schema are qualified. It reads no foreign keys.
		/// </summary>
		private void GetTablesBDP(Connection conn, bool tableNamesOnly, ArrayList onlyTheseTables)
		{
			C1BorlandDPConnection bdpConn = conn as C1BorlandDPConnection;
			if (bdpConn == null) return;

			Type bdpType = BdpServices.BdpConnectionType;
			// The metadata object is reached through reflection. Without a GetMetaData method the
			// reader adds nothing.
			System.Reflection.MethodInfo bdpMethodInfo = bdpType.GetMethod("GetMetaData");
			if (bdpMethodInfo == null) return;

			object myMetaData = bdpMethodInfo.Invoke(bdpConn.DbConnection, null);
			object dbName = "";
			System.Reflection.MethodInfo getPropertyInfo = myMetaData.GetType().GetMethod("GetProperty");
			System.Reflection.MethodInfo getTablesMethodInfo = myMetaData.GetType().GetMethod("GetTables");
			System.Reflection.MethodInfo getColumnsMethodInfo = myMetaData.GetType().GetMethod("GetColumns");
			System.Reflection.MethodInfo getIndicesMethodInfo = myMetaData.GetType().GetMethod("GetIndices");
			Type bdpPropsType = BdpServices.CommonAssembly.GetType("Borland.Data.Schema.MetaDataProps");

			object prop = Enum.Parse(bdpPropsType, "DatabaseName", true);
			getPropertyInfo.Invoke(myMetaData, new object[2] { prop, dbName });

			prop = Enum.Parse(bdpPropsType, "SchemaName", true);
			getPropertyInfo.Invoke(myMetaData, new object[2] { prop, "" });

			// singleSchema starts true so view and alias rows are collected too. It is recomputed
			// below from all collected rows.
			bool singleSchema = true;
			DataTable tablesInfo = null;
			DataTable viewsInfo = null;
			DataTable aliasesInfo = null;
			Type bdpTableType = BdpServices.CommonAssembly.GetType("Borland.Data.Schema.TableType");
			Type bdpIndexType = BdpServices.CommonAssembly.GetType("Borland.Data.Schema.IndexType");
			object tt = Enum.Parse(bdpTableType, "Table", true);
			// Each object kind is fetched only when ImportEntity accepts it. Aliases are requested
			// as the "Synonym" table type.
			if (ImportEntity("TABLE"))
				tablesInfo = (DataTable)getTablesMethodInfo.Invoke(myMetaData, new object[2] { "", tt });
			if (ImportEntity("VIEW"))
			{
				tt = Enum.Parse(bdpTableType, "View", true);
				viewsInfo = (DataTable)getTablesMethodInfo.Invoke(myMetaData, new object[2] { "", tt });
			}
			if (ImportEntity("ALIAS"))
			{
				tt = Enum.Parse(bdpTableType, "Synonym", true);
				aliasesInfo = (DataTable)getTablesMethodInfo.Invoke(myMetaData, new object[2] { "", tt });
			}

			StringCollection schemaNames = new StringCollection();
			ArrayList objectInfo = new ArrayList();
			if (tablesInfo != null)
			{
				for (int i = 0; i < tablesInfo.Rows.Count; i++)
				{
					DataRow dataRow = tablesInfo.Rows[i];
					string newName = dataRow["SchemaName"].ToString();
					if (schemaNames.IndexOf(newName) == -1)
					{
						schemaNames.Add(newName);
					}

					objectInfo.Add(dataRow);
				}
			}
			if (viewsInfo != null)
			{
				if (singleSchema)
				{
					for (int i = 0; i < viewsInfo.Rows.Count; i++)
					{
						DataRow dataRow = viewsInfo.Rows[i];
						string newName = dataRow["SchemaName"].ToString();
						if (schemaNames.IndexOf(newName) == -1)
						{
							schemaNames.Add(newName);
						}

						objectInfo.Add(dataRow);
					}
				}
			}
			if (aliasesInfo != null)
			{
				if (singleSchema)
				{
					for (int i = 0; i < aliasesInfo.Rows.Count; i++)
					{
						DataRow dataRow = aliasesInfo.Rows[i];
						string newName = dataRow["SchemaName"].ToString();
						if (schemaNames.IndexOf(newName) == -1)
						{
							schemaNames.Add(newName);
						}

						objectInfo.Add(dataRow);
					}
				}
			}

			// Exactly one distinct schema name across all collected objects counts as a single
			// schema.
			singleSchema = schemaNames.Count == 1;
			Type bdpColumnType = BdpServices.CommonAssembly.GetType("Borland.Data.Schema.ColumnType");

			for (int objInd = 0; objInd < objectInfo.Count; objInd++)
			{
				System.Data.DataRow dataRow = (System.Data.DataRow)objectInfo[objInd];
				string tblName = dataRow["TableName"].ToString();
				string schemaName = dataRow["SchemaName"].ToString();
				string tblNameWithSchema = tblName;
				// With several schemas, objects outside UserId's schema get a database name of the
				// quoted schema, a dot and the quoted table name. Objects in UserId's schema keep
				// the bare name.
				if (schemaName.Length > 0 && !singleSchema && UserId != schemaName)
				{
					string oldTblName = tblName;
					string tmpLeftQM = conn.SqlInfo.LeftNameQuotationMark;
					string tmpRightQM = conn.SqlInfo.RightNameQuotationMark;
					IdentifierHelper.QualifyIdentifier(ref oldTblName, tmpLeftQM, tmpRightQM, false);
					tblNameWithSchema = tmpLeftQM + schemaName + tmpRightQM + "." + oldTblName;
				}
				if (tableNamesOnly || onlyTheseTables == null || ContainsOrRelationNameContains(onlyTheseTables, tblNameWithSchema))
				{
					// Example: table T in schema S2, with several schemas and UserId not S2, gets
					// DataTable name "S2_T", PublishedName "T (S2)" and the qualified DbTableName.
					string myTblName = singleSchema || UserId == schemaName ? tblName : schemaName + "_" + tblName;
					DataTable dt = new DataTable();
					dt.TableName = myTblName;
					dt.ExtendedProperties.Add("PublishedName", singleSchema || UserId == schemaName ? tblName : tblName + " (" + schemaName + ")");
					dt.ExtendedProperties.Add("DbTableName", tblNameWithSchema);
					// The DataTable is added only when its name is new.
					if (!_internalDataSet.Tables.Contains(dt.TableName))
					{
						_internalDataSet.Tables.Add(dt);
					}

					object columnType = Enum.Parse(bdpColumnType, "Unknown", true);
					// Columns are requested by bare table name, and rows from other schemas are
					// skipped.
					DataTable columnsInfo = (DataTable)getColumnsMethodInfo.Invoke(myMetaData, new object[3] { tblName, "", columnType });

					for (int nn = 0; nn < columnsInfo.Rows.Count; nn++)
					{
						System.Data.DataRow columnRow = columnsInfo.Rows[nn];
						if (columnRow["SchemaName"].ToString() != schemaName)
							continue;
						DataColumn dc = dt.Columns.Add();
						dc.ColumnName = columnRow["ColumnName"].ToString();
						// The type code and subtype must be boxed Int16. NativeDbType keeps the
						// raw type code as an int.
						dc.DataType = ConvertBDPTypeToNativeType((Int16)columnRow["ColumnDataType"], (Int16)columnRow["ColumnSubtype"]);

						dc.ExtendedProperties["NativeDbType"] = Convert.ChangeType(columnRow["ColumnDataType"], typeof(int), System.Globalization.CultureInfo.InvariantCulture);

						object columnValue;
						columnValue = columnRow["ColumnLength"];
						if (columnValue != Convert.DBNull && columnValue != null)
						{
							dc.ExtendedProperties["MaxLength"] = (int)columnValue;
						}
						columnValue = columnRow["ColumnNullable"];
						if (columnValue != Convert.DBNull && columnValue != null)
						{
							columnValue = Convert.ChangeType(columnValue, typeof(bool), System.Globalization.CultureInfo.InvariantCulture);
							if (columnValue != null)
							{
								dc.ExtendedProperties["Nullable"] = columnValue;
							}
						}
						columnValue = columnRow["ColumnScale"];
						if (columnValue != Convert.DBNull && columnValue != null)
						{
							columnValue = Convert.ChangeType(columnValue, typeof(int), System.Globalization.CultureInfo.InvariantCulture);
							if (columnValue != null)
							{
								dc.ExtendedProperties["NumericScale"] = columnValue;
							}
						}

						columnValue = columnRow["ColumnPrecision"];
						if (columnValue != Convert.DBNull && columnValue != null)
						{
							columnValue = Convert.ChangeType(columnValue, typeof(int), System.Globalization.CultureInfo.InvariantCulture);
							if (columnValue != null)
							{
								dc.ExtendedProperties["NumericPrecision"] = columnValue;
							}
						}
					}

					Object indexType = Enum.Parse(bdpIndexType, "PrimaryKey", true);
					DataTable indicesInfo = (DataTable)getIndicesMethodInfo.Invoke(myMetaData, new object[2] { tblName, indexType });

					for (int nn = 0; nn < indicesInfo.Rows.Count; nn++)
					{
						System.Data.DataRow indexRow = indicesInfo.Rows[nn];
						// Primary-key columns from the same schema are appended in the order of
						// the index rows.
						if (indexRow["SchemaName"].ToString() != schemaName)
							continue;
						string nameVal = (string)indexRow["ColumnName"];
						if (dt.Columns.Contains(nameVal))
						{
							DataColumn col = dt.Columns[nameVal];
							DataColumn[] oldPKeys = dt.PrimaryKey;
							DataColumn[] newPKeys = new DataColumn[oldPKeys.Length + 1];
							oldPKeys.CopyTo(newPKeys, 0);
							newPKeys[oldPKeys.Length] = col;
							dt.PrimaryKey = newPKeys;
						}
					}
				}
			}
		}

		/// <exclude/>
		public static StringCollection GetStoredProcedures(ConnectionTypeEnum connectionType, string connectionStr)
		{
			// Returns distinct procedure names, or an empty collection for an empty connection
			// string or a custom connection.
			StringCollection sc = new StringCollection();
			if (DbValueHelper.IsNullOrEmpty(connectionStr) || connectionType == ConnectionTypeEnum.CustomConnection) return sc;
			// Any exception ends the listing quietly. The names collected so far are returned.
			try
			{
				Connection conn;
				switch (connectionType)
				{
					case ConnectionTypeEnum.SQLConnection:
						conn = new C1SqlServerConnection();
						break;
					case ConnectionTypeEnum.OracleConnection:
						conn = new C1OracleConnection();
						break;
					case ConnectionTypeEnum.MSOracleConnection:
						conn = new C1MSOracleConnection();
						break;
					case ConnectionTypeEnum.BorDPConnection:
						conn = new C1BorlandDPConnection();
						break;
					default:
						conn = new C1OleDbConnection();
						break;
				}
				conn.ConnectionString = connectionStr;
				conn.Open();
				try
				{
					switch (connectionType)
					{
						case ConnectionTypeEnum.OleDBConnection:
							OleDbConnection oleDbConn = conn.DbConnection as OleDbConnection;
							if (oleDbConn != null)
							{
								object[] restrictions = new object[] 
								{ 
									oleDbConn.Database
								};
								// The rowset is first restricted to the current database, and an
								// empty result falls back to all procedures.
								DataTable procs = oleDbConn.GetOleDbSchemaTable(OleDbSchemaGuid.Procedures, restrictions);
								if (procs.Rows.Count == 0)
								{
									procs = oleDbConn.GetOleDbSchemaTable(OleDbSchemaGuid.Procedures, new object[0]);
								}

								foreach (DataRow row in procs.Rows)
								{
									string procName = row["PROCEDURE_NAME"].ToString();
									if (sc.Contains(procName) == false)
									{
										sc.Add(procName);
									}
								}
								procs.Dispose();
							}
							break;
						case ConnectionTypeEnum.SQLConnection:
							IDbConnection sconn = conn.DbConnection;
							if (sconn != null)
							{
								IDbCommand infoCommand = sconn.CreateCommand();
								// Lists routine names in the schema returned by USER_NAME(),
								// sorted by name.
								infoCommand.CommandText = "SELECT ROUTINE_NAME FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_SCHEMA=USER_NAME() ORDER BY ROUTINE_NAME";
								IDataReader reader = infoCommand.ExecuteReader();
								while (reader.Read())
								{
									string name = reader.GetString(0);
									if (sc.Contains(name) == false)
									{
										sc.Add(name);
									}
								}
								reader.Close();
								infoCommand.Dispose();
							}
							break;
						case ConnectionTypeEnum.OracleConnection:
						case ConnectionTypeEnum.MSOracleConnection:
							IDbConnection conn1 = conn.DbConnection;
							if (conn1 != null)
							{
								IDbCommand infoCommand = conn1.CreateCommand();
								// Names are built as "PACKAGE.OBJECT", or as "OBJECT" for
								// standalone routines. This is the same form GetSqlSchemaTable
								// splits on '.'.
								infoCommand.CommandText = "SELECT DISTINCT PACKAGE_NAME,OBJECT_NAME FROM USER_ARGUMENTS";
								IDataReader reader = infoCommand.ExecuteReader();
								while (reader.Read())
								{
									string packageName = "";
									object packageValue = reader.GetValue(0);
									if (!DbValueHelper.IsNullOrEmpty(packageValue))
									{
										packageName = packageValue.ToString();
									}
									object objectNameValue = reader.GetValue(1);
									// Reading stops at the first row with no object name.
									if (DbValueHelper.IsNullOrEmpty(objectNameValue))
										break;
									string nsName = objectNameValue.ToString();
									if (packageName.Length != 0)
										nsName = packageName + "." + nsName;
									if (sc.Contains(nsName) == false)
									{
										sc.Add(nsName);
									}
								}
								reader.Close();
								infoCommand.Dispose();
							}
							break;
						case ConnectionTypeEnum.BorDPConnection:
							C1.Data.BdpServices.Init();
							Type bdpType = C1.Data.BdpServices.BdpConnectionType;
							System.Reflection.MethodInfo bdpMethodInfo = bdpType.GetMethod("GetMetaData");
							// Without a GetMetaData method an empty collection is returned. The
							// finally block still closes the connection.
							if (bdpMethodInfo == null) return new StringCollection();
							object myMetaData = bdpMethodInfo.Invoke(conn.DbConnection, null);

							Type bdpProcType = C1.Data.BdpServices.CommonAssembly.GetType("Borland.Data.Schema.ProcedureType");
							object pt = Enum.Parse(bdpProcType, "Procedure", true);
							System.Reflection.MethodInfo getProceduresInfo = myMetaData.GetType().GetMethod("GetProcedures");
							DataTable proceduresInfo = (DataTable)getProceduresInfo.Invoke(myMetaData, new object[2] {"",pt});
							for (int nn = 0 ; nn < proceduresInfo.Rows.Count ; nn++)
							{
								string name = proceduresInfo.Rows[nn]["ProcedureName"].ToString();
								if (sc.Contains(name) == false)
								{
									sc.Add(name) ;
								}
							}

							break;
					}
				}
				finally
				{
					// The connection is closed on every path out of the inner try.
					conn.Close();
				}
			}
			catch
			{
			}

			return sc;
		}

		/// <exclude/>
		public void FormatTablePositions(int x, int y)
		{
			// Walks the tables from the last Import level by level, starting from the first
			// imported table that is not a child in any schema relation. Tables linked to the
			// current level through a relation, in either direction, form the next level, and
			// tables already placed are skipped. The walk ends when a level is empty.
			ArrayList levelTables = new ArrayList();
			ArrayList placedTables = new ArrayList();
			// dX and dY are the steps between levels and between tables of one level.
			int dX = 190;
			int dY = 150;

			// find the table(s) that is/are not a child of any relations
			for (int i = 0; i < _importedTables.Count; i++)
			{
				Table curTable = (Table)_importedTables[i];
				bool isChild = false;
				for (int j = 0; j < _schema.Relations.Count; j++)
				{
					if (_schema.Relations[j].Child == curTable)
					{
						isChild = true;
						break;
					}
				}
				// Only one root is taken. When every imported table is a child, the level list
				// starts empty and the loop below runs once.
				if (!isChild)
				{
					// this table will be the first level table
					levelTables.Add(curTable);
					placedTables.Add(curTable);
					break;
				}
			}

			int origPos = x;

			do
			{
				// origPos moves right by dX for each level, and tmpY moves down by dY for each
				// table added to the next level.
				origPos = origPos + dX;
				int tmpY = y;
				bool loopFinished = false;
				ArrayList nextLevelTables = new ArrayList();
				// The scan restarts after each table it adds and finishes after a full pass over
				// the relations adds none.
				while (!loopFinished)
				{
					loopFinished = true;
					for (int j = 0; j < _schema.Relations.Count; j++)
					{
						Table theChild = _schema.Relations[j].Child;
						Table theParent = _schema.Relations[j].Parent;
						Table toAdd = null;

						// Tables are reached from the current level through relations in both
						// directions. placedTables holds every table already placed, which
						// stops the walk from looping on cycles.
						if (levelTables.IndexOf(theParent) > -1)
							if (placedTables.IndexOf(theChild) == -1)
								if (nextLevelTables.IndexOf(theChild) == -1)
									toAdd = theChild;

						// When a relation qualifies in both directions, the parent overrides the
						// child as the table added.
						if (levelTables.IndexOf(theChild) > -1)
							if (placedTables.IndexOf(theParent) == -1)
								if (nextLevelTables.IndexOf(theParent) == -1)
									toAdd = theParent;

						if (toAdd != null)
						{
							nextLevelTables.Add(toAdd);
							tmpY = tmpY + dY;
							loopFinished = false;
							break;
						}
					}
				}
				// The next level becomes the current one, and its tables join placedTables.
				levelTables.Clear();
				for (int j = 0; j < nextLevelTables.Count; j++)
				{
					levelTables.Add(nextLevelTables[j]);
					placedTables.Add(nextLevelTables[j]);
				}
			}
			while (levelTables.Count != 0);

			return;
		}

		/// <summary>
		/// The foreign-key information collected by the readers, keyed by relation name.
		/// </summary>
		internal Hashtable Relations
		{
			get
			{
				return _foreignKeysInfo;
			}
		}

		/// <summary>
		/// The option list that ImportEntity consults. RetrieveFields switches every entry on
		/// through it.
		/// </summary>
		internal SchemaImporter.TableTypeOptionCollection TableTypes
		{
			get
			{
				return _tableTypes;
			}
		}

		/// <summary>
		/// One foreign key: its name, the parent (referenced) and child (referencing) table names,
		/// and two column lists paired by index.
		/// </summary>
		internal class RelationInfo
		{
			/// <summary>
			/// Set only by the SQL Server sysobjects reader, as a boxed int constraint id used to
			/// find the key column ids.
			/// </summary>
			internal object relationId = null;
			internal string relationName = "";
			internal string parentTableName = "";
			internal string childTableName = "";
			internal StringCollection parentFieldNames = new StringCollection();
			internal StringCollection childFieldNames = new StringCollection();
			internal RelationInfo(string relName)
			{
				relationName = relName;
			}
		}

		/// <summary>
		/// A published name with its DataTable name. ToString returns the published name.
		/// </summary>
		internal class ImportedTableInfo
		{
			internal string dbName = "";
			internal string publishedName = "";
			internal ImportedTableInfo(string publishedName, string dbName)
			{
				this.dbName = dbName;
				this.publishedName = publishedName;
			}
			public override string ToString()
			{
				return publishedName;
			}
		}

		/// <summary>
		/// One checkable table type: the internal type string that ImportEntity compares, a display
		/// text and whether that type is imported.
		/// </summary>
		internal class TableTypeOption
		{
			private bool _import = false;
			private string _publishedName = "";
			private string _internalType = "";
			internal TableTypeOption(string typeName, string publishedName, bool importIt)
			{
				_import = importIt;
				_publishedName = publishedName;
				_internalType = typeName;
			}
			internal bool IsImported
			{
				get
				{
					return _import;
				}
				set
				{
					_import = value;
				}
			}
			internal string DisplayName
			{
				get
				{
					return _publishedName;
				}
				set
				{
					_publishedName = value;
				}
			}
			internal string TableTypeName
			{
				get
				{
					return _internalType;
				}
				set
				{
					_internalType = value;
				}
			}
		}

		/// <summary>
		/// The options for one connection type, in the same order as the list box built by
		/// PopulateCheckedListBox, so an option index matches a list-box index.
		/// </summary>
		internal class TableTypeOptionCollection : System.Collections.CollectionBase
		{
			internal void AddTableTypeOption(SchemaImporter.TableTypeOption rt)
			{
				this.List.Add(rt);
			}

			/// <summary>
			/// Linear search with an exact, case-sensitive match, returning the first index or -1.
			/// </summary>
			internal int IndexOfTableType(string type)
			{
				for (int i = 0; i < Count; i++)
				{
					SchemaImporter.TableTypeOption rt = (SchemaImporter.TableTypeOption)List[i];
					if (rt.TableTypeName == type) return i;
				}
				return -1;
			}


			/// <summary>
			/// Rebuilds the options for a connection type, with only the first option checked by
			/// default. A custom connection gets no options, so ImportEntity accepts only "LINK".
			/// </summary>
			internal void InitializeTableTypes(ConnectionTypeEnum type)
			{
				this.Clear();
				if (type == ConnectionTypeEnum.SQLConnection)
				{
					AddTableTypeOption(new SchemaImporter.TableTypeOption("TABLE", CommonConst.strTablesOwnedByUser, true));
					AddTableTypeOption(new SchemaImporter.TableTypeOption("TABLE", CommonConst.strTablesAccessedByUser, false));
					AddTableTypeOption(new SchemaImporter.TableTypeOption("VIEW", CommonConst.strViews, false));
				}
				else
					if (type == ConnectionTypeEnum.OleDBConnection)
				{
					AddTableTypeOption(new SchemaImporter.TableTypeOption("TABLE", CommonConst.strTables, true));
					AddTableTypeOption(new SchemaImporter.TableTypeOption("VIEW", CommonConst.strViews, false));
					AddTableTypeOption(new SchemaImporter.TableTypeOption("ALIAS", CommonConst.strAliases, false));
				}
				else
						if (type == ConnectionTypeEnum.MSOracleConnection || type == ConnectionTypeEnum.OracleConnection)
				{
					AddTableTypeOption(new SchemaImporter.TableTypeOption("TABLE", CommonConst.strTables, true));
					AddTableTypeOption(new SchemaImporter.TableTypeOption("VIEW", CommonConst.strViews, false));
				}
				else
					if (type == ConnectionTypeEnum.BorDPConnection)
				{
					AddTableTypeOption(new SchemaImporter.TableTypeOption("TABLE", CommonConst.strTables, true));
					AddTableTypeOption(new SchemaImporter.TableTypeOption("VIEW", CommonConst.strViews, false));
					AddTableTypeOption(new SchemaImporter.TableTypeOption("ALIAS", CommonConst.strAliases, false));
				}
			}

			internal void ApplyCheckedState(CheckedListBox chkbox)
			{
				// Copies the checked states only when the list box has exactly one item per
				// option. Otherwise nothing changes.
				if (chkbox.Items.Count != Count) return;
				for (int i = 0; i < Count; i++)
				{
					this[i].IsImported = chkbox.CheckedIndices.IndexOf(i) > -1;
				}
			}

			internal void SetCheckedIndices(ArrayList indexesToImport)
			{
				// Every option is switched off, then the listed indices are switched on. Each
				// index must be in range for the indexer.
				for (int i = 0; i < Count; i++)
				{
					this[i].IsImported = false;
				}
				for (int i = 0; i < indexesToImport.Count; i++)
				{
					this[(int)indexesToImport[i]].IsImported = true;
				}
			}

			/// <summary>
			/// Returns the list box's checked indices as boxed ints, in a form that
			/// SetCheckedIndices accepts.
			/// </summary>
			internal static ArrayList GetCheckedIndices(CheckedListBox chkbox)
			{
				ArrayList al = new ArrayList();
				for (int i = 0; i < chkbox.CheckedIndices.Count; i++)
				{
					al.Add(chkbox.CheckedIndices[i]);
				}
				return al;
			}

			/// <summary>
			/// Fills the list box with the same texts, order and default checks as
			/// InitializeTableTypes for that connection type.
			/// </summary>
			internal static void PopulateCheckedListBox(CheckedListBox chkBox, ConnectionTypeEnum connectionType)
			{
				chkBox.Items.Clear();
				if (connectionType == ConnectionTypeEnum.SQLConnection)
				{
					chkBox.Items.Add(CommonConst.strTablesOwnedByUser, true);
					chkBox.Items.Add(CommonConst.strTablesAccessedByUser, false);
					chkBox.Items.Add(CommonConst.strViews, false);
				}
				else
						if (connectionType == ConnectionTypeEnum.OleDBConnection)
				{
					chkBox.Items.Add(CommonConst.strTables, true);
					chkBox.Items.Add(CommonConst.strViews, false);
					chkBox.Items.Add(CommonConst.strAliases, false);
				}
				else
						if (connectionType == ConnectionTypeEnum.MSOracleConnection || connectionType == ConnectionTypeEnum.OracleConnection)
				{
					chkBox.Items.Add(CommonConst.strTables, true);
					chkBox.Items.Add(CommonConst.strViews, false);
				}
				else
						if (connectionType == ConnectionTypeEnum.BorDPConnection)
				{
					chkBox.Items.Add(CommonConst.strTables, true);
					chkBox.Items.Add(CommonConst.strViews, false);
					chkBox.Items.Add(CommonConst.strAliases, false);
				}
				return;
			}

			internal SchemaImporter.TableTypeOption this[int i]
			{
				get
				{
					return (SchemaImporter.TableTypeOption)List[i];
				}
			}
			/// <summary>
			/// Returns the first option with that type name, or null. For SQL Server, "TABLE"
			/// returns the owned-tables option at index 0.
			/// </summary>
			internal SchemaImporter.TableTypeOption this[string type]
			{
				get
				{
					int index = IndexOfTableType(type);
					if (index > -1)
						return (SchemaImporter.TableTypeOption)List[index];
					return null;
				}
			}
		}
	}
}
