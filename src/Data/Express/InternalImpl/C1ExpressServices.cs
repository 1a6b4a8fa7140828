#region Imports

using System;
using System.Xml;
using System.Data;
using System.Data.Common;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;

using C1.Util.Xml.Serialization;
using C1.Data;
using C1.Data.Design;
using C1.Data.Express;

using C1.Data.SchemaObjects;

#endregion Imports

namespace C1.Data.Express.InternalImpl
{
	/// <summary>
	/// This class provides internal C1.Data.Express services. It is part of the toolkit implementation. 
	/// This class is subject to be updated with a new versions of the toolkit.
	/// </summary>
	public sealed class C1ExpressServices
	{
		private C1ExpressServices()
		{
		}

		#region Schema manipulation services

		/// <summary>  
		/// This method refreshes the schema using data from the C1.Data.Design.SchemaImporter.
		/// This synchronizes the schema with the database reality. 
		/// Fields of the table are also updated.   
		/// Only simple tables (those that are not bound to sql statement) are synchronized.
		/// </summary>
		/// <param name="schema">The schema to refresh.</param>
		/// <param name="importer">The importer that holds the actual database schema.</param>
		/// <param name="tableName">the name of the table.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		static public C1.Data.SchemaObjects.DbTable RefreshSimpleTable(
			C1.Data.SchemaObjects.Schema schema, 
			C1.Data.Design.SchemaImporter importer, 
			string tableName)
		{
			// make sure that we have this table in dataset:
			System.Data.DataTable impTable = importer.InternalDataSet.Tables[tableName];
			if(impTable == null)
			{
				// if there is no table with such a name - it can be among db tables:
				for(int i=0; i<importer.Tables.Count; i++)
				{
					DataTable dt = importer.InternalDataSet.Tables[i];
					// This comparison is case-insensitive and culture-invariant, so "orders"
					// matches a table imported as "Orders".
					if(dt.ExtendedProperties.Contains("DbTableName") && 
						string.Compare((string)dt.ExtendedProperties["DbTableName"], tableName, true, CultureInfo.InvariantCulture)==0)
					{
						impTable = dt;
						break;
					}
				}
			}
			// A name found neither way returns null, and the schema is left untouched.
			if(impTable == null) 
				return null;

			// first get or create DbTable with the same name:
			C1.Data.SchemaObjects.DbTable t = (C1.Data.SchemaObjects.DbTable)schema.Tables[tableName];
			// An existing schema table keeps its current settings. A new one gets tableName as
			// both its schema name and its database name.
			if(t == null)
			{
				t = new C1.Data.SchemaObjects.DbTable(schema);
				t.Name = tableName;
				t.DbTableName = tableName;
			}

			// The table is always bound to the schema's first connection, whether it was found or
			// just created.
			t.Connection = schema.Connections[0];

			// now loop through data table columns:
			for(int j=0; j<impTable.Columns.Count; j++)
			{
				DataColumn importedColumn = impTable.Columns[j];
				// Fields are matched to columns by exact name. A matched field is updated in
				// place; a column with no matching field gets a new field.
				C1.Data.SchemaObjects.DbTableField field = (C1.Data.SchemaObjects.DbTableField)t.Fields[importedColumn.ColumnName];
				if(field == null)
				{
					field = new C1.Data.SchemaObjects.DbTableField(t);
				}
				C1.Data.Design.SchemaImporter.AssignFieldProperties(field, impTable.Columns[j]);
			}

			// remove fields that have no matching column:
			int fieldIndex = 0;
			// The index only advances when a field is kept, because RemoveAt shifts the following
			// fields down. This pass compares names case-sensitively, so a field whose name
			// differs from its column only in case is removed.
			while(fieldIndex < t.Fields.Count)
			{
				bool found = false;
				string fieldName = t.Fields[fieldIndex].Name;
				for(int k=0; k<impTable.Columns.Count; k++)
				{
					DataColumn column = impTable.Columns[k];
					if(column.ColumnName == fieldName)
					{
						found = true;
						break;
					}
				}
				if(!found)
					t.Fields.RemoveAt(fieldIndex);
				else
					fieldIndex++;
			}

			// The returned table has exactly one field per imported column, and every field is
			// refreshed from its column.
			return t;
		}

		/// <summary>  
		/// This method refreshes the schema using data from the database. 
		/// This synchronizes the schema with the database reality. 
		/// Fields of the table are also updated.   
		/// Only sql tables (those that are bound to sql statement) are synchronized.
		/// </summary>
		/// <param name="t">Express table to synchronize.</param>
		/// <param name="sql">sql to synchronize with.</param>
		///  <param name="retrieveFields">Indicates if the fields should be retrieved.</param>
		[EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
		static public C1.Data.SchemaObjects.DbTable RefreshSqlTable(C1ExpressTable t, string sql, bool retrieveFields)
		{
			TableView tv = t.TableView;
			C1.Data.SchemaObjects.DbTable st = null;
			if(tv != null)
				st = tv.Table as C1.Data.SchemaObjects.DbTable;

			// The view's current table is reused only when it is already SQL-based. Otherwise a
			// new SQL-based table is created, and the previous table stays in the schema for
			// RemoveUnusedSchemaElements to prune.
			if(st == null || (st != null && st.DataMode != C1.Data.SchemaObjects.DataModeEnum.SqlBased))
			{
				string prefix = ExpressMessages.SqlTableTag;
				st = new C1.Data.SchemaObjects.DbTable(t.Schema);
				// The name is made unique within the schema tables and built from the SQL table
				// tag as prefix.
				st.Name = C1.Data.SchemaObjects.Schema.GetUniqueName(t.Schema.Tables, prefix + "_", prefix, st);
				st.DataMode = C1.Data.SchemaObjects.DataModeEnum.SqlBased;
				st.Connection = t.Schema.Connections[0];
			}

			// The express table is pointed at the schema table by name before its fields are
			// retrieved.
			t.SchemaTableName = st.Name;

			// The command type is copied even when retrieveFields is false, so the table's mode
			// matches the express table.
			st.SelectCommandType = t.SelectCommandType;
			if(retrieveFields)
				C1.Data.Design.SchemaImporter.RetrieveSqlFields(st, sql, t.SelectCommandType);

			return st;
		}
		/// <summary>
		/// This method removes relations that are pointing to non existent tables.
		/// </summary>
		/// <param name="conn"></param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		static public void RemoveUnusedRelations(C1ExpressConnection conn)
		{
			if(conn == null) 
				return;

			C1.Data.SchemaObjects.Schema schema = conn.Schema;

			// Express relations whose schema relation has lost its parent or child are dropped
			// first. Otherwise they would still count as references in the next loop and keep the
			// dead schema relations alive.
			for(int t=0; t<conn.Relations.Count; )
			{
				C1.Data.Express.C1ExpressRelation ert = conn.Relations[t];
				Relation sr = ert.GetSchemaRelation();
				if(sr.Parent == null || sr.Child == null)
				{
					conn.Relations.RemoveAt(t);
				}
				else
				{
					t++;
				}
			}

			// A schema relation is kept only if it is used by a view relation of a composite
			// table, or by a remaining express relation. An express relation counts if it matches
			// by name or by object identity.
			for(int i=0; i<schema.Relations.Count; )
			{
				bool isUsed = false;
				C1.Data.SchemaObjects.Relation r = schema.Relations[i];

				for(int j=0; j<schema.Tables.Count; j++)
				{
					// Every table that is not a DbTable is cast to CompositeTable here.
					if(!(schema.Tables[j] is C1.Data.SchemaObjects.DbTable))
					{
						C1.Data.SchemaObjects.CompositeTable ctable = (C1.Data.SchemaObjects.CompositeTable)schema.Tables[j];
						for(int k=0; k<ctable.CompositeTableDef.ViewRelations.Count; k++)
						{
							if (ctable.CompositeTableDef.ViewRelations[k].Relation == r)
							{
								isUsed = true;
								break;
							}
						}
						if(isUsed) 
							break;
					}
				}

				for(int j=0; j<conn.Relations.Count; j++)
				{
					if(conn.Relations[j].SchemaRelationName == r.Name)
					{
						isUsed = true;
						break;
					}
					if(conn.Relations[j].GetSchemaRelation() == r)
					{
						isUsed = true;
						break;
					}
				}

				if(!isUsed)
				{
					schema.Relations.RemoveAt(i);
					// After RemoveAt, the same index already holds the next relation, so the index
					// is not advanced.
					continue;
				}
				i++;
			}
		}
		/// <summary>
		/// Removes unused tables, relations, table views in given connection.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		static public void RemoveUnusedSchemaElements(C1ExpressConnection conn)
		{
			// A composite table survives only if some express table names it in SchemaTableName.
			for(int i=0; i< conn.Schema.Tables.Count; )
			{
				if(conn.Schema.Tables[i] is C1.Data.SchemaObjects.CompositeTable)
				{
					bool isInUse = false;
					for(int j=0; j< conn.ExpressTablesArray.Count; j++)
					{
						C1ExpressTable ert = conn.ExpressTablesArray[j] as C1ExpressTable;
						if(ert.SchemaTableName == conn.Schema.Tables[i].Name)
						{
							isInUse = true;
							break;
						}
					}
					if(isInUse)
					{
						i++;
						continue;
					}
					else
					{
						conn.Schema.Tables.RemoveAt(i);
						continue;
					}

				}
				else
				{
					// A DbTable survives if any express table uses it. That can be a plain table
					// with the same DbTableName, a SQL table whose view points at this exact
					// object, or a composite table with a view over a table that has the same
					// DbTableName.
					C1.Data.SchemaObjects.DbTable dt = conn.Schema.Tables[i] as C1.Data.SchemaObjects.DbTable;
					bool removeTable = true;

					for(int j=0; j< conn.ExpressTablesArray.Count; j++)
					{
						C1ExpressTable ert = conn.ExpressTablesArray[j] as C1ExpressTable;

						// Plain tables match by DbTableName, not by object. Two schema tables that
						// share a database name keep each other alive.
						if(!ert.IsCompositeTable && ert.DbTableName == dt.DbTableName)
						{
							removeTable = false;
							break;
						}
						else if(ert.IsSqlTable)
						{
							if(ert.TableView.Table == dt)
							{
								removeTable = false;
								break;
							}
							else
								continue;

						}
						else if(ert.IsCompositeTable)
						{
							C1.Data.SchemaObjects.CompositeTable comptable = conn.Schema.Tables[ert.SchemaTableName] as C1.Data.SchemaObjects.CompositeTable;
							for(int k=0; k<comptable.CompositeTableDef.TableViews.Count; k++)
							{
								C1.Data.SchemaObjects.DbTable dtFromC1 = comptable.CompositeTableDef.TableViews[k].Table as C1.Data.SchemaObjects.DbTable;
								if(dtFromC1.DbTableName == dt.DbTableName)
								{
									removeTable = false;
									break;
								}
							}

							if(removeTable==false)
								break;
						}
					}
					if(removeTable)
					{
						conn.Schema.Tables.RemoveAt(i);
						continue;
					}
					else
					{
						i++;
						continue;
					}
				}
			}//end of removing tables
			// Relations are pruned after tables, so relations that lost an end table in the loop
			// above are removed in the same call.
			RemoveUnusedRelations(conn);


			// Only the first DataSetDef is pruned: any view there that no express table owns is
			// removed.
			for(int i=0; i<conn.Schema.DataSetDefs[0].TableViews.Count; )
			{
				C1ExpressTable ert = GetExpressTableByTableView(conn, conn.Schema.DataSetDefs[0].TableViews[i]);
				if(ert == null)
				{
					conn.Schema.DataSetDefs[0].TableViews.RemoveAt(i);
					continue;
				}
				i++;
			}

		}
		#endregion Schema manipulation services

		#region Copying services
		/// <summary>
		/// Copies a table and returns it.
		/// </summary>
		/// <param name="t">Source table.</param>
		/// <returns></returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		static public C1.Data.SchemaObjects.Table CopyTable(C1.Data.SchemaObjects.Table t)
		{
			return CopyTable(t, t.Schema);
		}		/// <summary>
		/// Copies a table to given schema and returns it.
		/// </summary>
		/// <param name="t">Source table.</param>
		/// <param name="destSchema">Destination schema.</param>
		/// <returns>Copied table.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		static public C1.Data.SchemaObjects.Table CopyTable(C1.Data.SchemaObjects.Table t, C1.Data.SchemaObjects.Schema destSchema)
		{
			if(t is C1.Data.SchemaObjects.CompositeTable)
			{
				C1.Data.SchemaObjects.CompositeTable srcTable = (C1.Data.SchemaObjects.CompositeTable)t;
				C1.Data.SchemaObjects.CompositeTable destTable = new C1.Data.SchemaObjects.CompositeTable(destSchema);
				// The copy gets a new unique name built from the composite tag. The source name is
				// not reused.
				destTable.Name = C1.Data.SchemaObjects.Schema.GetUniqueName(destSchema.Tables, ExpressMessages.CompositeTableTag + "_", ExpressMessages.CompositeTableTag);
				// Views must be created before relations and fields, because both look up their
				// views by name further down.
				for(int k=0; k<srcTable.CompositeTableDef.TableViews.Count; k++)
				{
					C1.Data.SchemaObjects.TableView srcTableView = srcTable.CompositeTableDef.TableViews[k];
					C1.Data.SchemaObjects.TableView destTableView = new C1.Data.SchemaObjects.CompositeDefView(destTable.CompositeTableDef, null);
					destTableView.Name = srcTableView.Name;
					// A view's underlying table is reused from destSchema if one with the same
					// name already exists there. Otherwise it is copied recursively.
					C1.Data.SchemaObjects.Table refTable = destSchema.Tables[srcTableView.Table.Name];
					if(refTable == null)
						refTable = CopyTable(srcTableView.Table, destSchema);
					CopyTableView(srcTableView, destTableView, refTable);
				}
				for(int i=0; i<srcTable.CompositeTableDef.ViewRelations.Count; i++)
				{
					C1.Data.SchemaObjects.ViewRelation rel = srcTable.CompositeTableDef.ViewRelations[i];
					C1.Data.SchemaObjects.ViewRelation destRel = new C1.Data.SchemaObjects.CompositeDefRelation(destTable.CompositeTableDef, null);

					if(rel.Parent != null)
						destRel.Parent = destTable.CompositeTableDef.TableViews[rel.Parent.Name];
					if(rel.Child != null)
						destRel.Child = destTable.CompositeTableDef.TableViews[rel.Child.Name];

					// Each view relation gets its own copy of the schema relation. Copying the
					// same composite table twice therefore adds new relations to destSchema each
					// time.
					destRel.Relation = CopyRelation(rel.Relation, destSchema);
					destRel.Name = srcTable.CompositeTableDef.ViewRelations[i].Name;
				}
				
				//copying fields
				destTable.Fields.Clear();
				for(int i=0; i<srcTable.Fields.Count; i++)
				{
					CompositeTableField destF = new CompositeTableField(destTable);
					CompositeTableField srcF = (CompositeTableField)srcTable.Fields[i];
					destF.Name = srcF.Name;
					string destTVname = srcF.TableViewField.TableView.Name;
					string destTVFieldname = srcF.TableViewField.Name;
					// A field is rebound to the view and view field with the same names in the
					// copy. This expects every source field's view to have been copied above.
					destF.TableViewField = destTable.CompositeTableDef.TableViews[destTVname].Fields[destTVFieldname];
				}
				return destTable;
			}
			else if(t is DbTable)
			{
				C1.Data.SchemaObjects.DbTable dt = t as C1.Data.SchemaObjects.DbTable;
				C1.Data.SchemaObjects.DbTable destTable = new C1.Data.SchemaObjects.DbTable(destSchema);
				destTable.DbTableName = dt.DbTableName;
				// The name is built from DbTableName and made unique, so copying into the same
				// schema yields a second table with the same database name.
				destTable.Name = C1.Data.SchemaObjects.Schema.GetUniqueName(destSchema.Tables, destTable.DbTableName + "_", destTable.DbTableName);
				destTable.DataMode = dt.DataMode;
				destTable.SelectCommandText = dt.SelectCommandText;
				destTable.SelectCommandType = dt.SelectCommandType;
				// With no connection in destSchema, the copy is left without one.
				if(destSchema.Connections.Count > 0)
					destTable.Connection = destSchema.Connections[0]; // set connection
				for(int i=0; i<dt.Fields.Count; i++)
				{
					C1.Data.Design.DesignTimeHelper.CopyTableFieldTo(dt.Fields[i], destTable);
				}
				return destTable;
			}
			return null;
		}
		/// <summary>
		/// Copies a relation given schema and returns it.
		/// </summary>
		/// <param name="r">Source relation.</param>
		/// <param name="destSchema">Destination schema.</param>
		/// <returns>Copied relation.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		static public C1.Data.SchemaObjects.Relation CopyRelation(C1.Data.SchemaObjects.Relation r, C1.Data.SchemaObjects.Schema destSchema)
		{
			if(r == null)
				return null;

			if(r is C1.Data.SchemaObjects.SimpleRelation)
			{
				C1.Data.SchemaObjects.SimpleRelation destRelation = new C1.Data.SchemaObjects.SimpleRelation(destSchema);
				C1.Data.SchemaObjects.SimpleRelation srcRelation = r as C1.Data.SchemaObjects.SimpleRelation;

				// Parent and child are looked up by name in destSchema, so the end tables must be
				// copied there first. A missing end table leaves that side null.
				if(srcRelation.Parent!=null)
					destRelation.Parent = destSchema.Tables[srcRelation.Parent.Name];
				if(srcRelation.Child!=null)
					destRelation.Child = destSchema.Tables[srcRelation.Child.Name];
				destRelation.Cardinality = srcRelation.Cardinality;
				destRelation.EnforceConstraints = srcRelation.EnforceConstraints;
				destRelation.UpdateCascadeRule = srcRelation.UpdateCascadeRule;
				destRelation.DeleteCascadeRule = srcRelation.DeleteCascadeRule;
				destRelation.UpdateCascadeServer = srcRelation.UpdateCascadeServer;
				destRelation.Overridable = srcRelation.Overridable;
				destRelation.Name = C1.Data.SchemaObjects.Schema.GetUniqueName(destSchema.Relations, ExpressMessages.NewRelationName + "_", ExpressMessages.NewRelationName);


				// A join is copied only when both ends resolve and both fields exist by name in
				// the destination tables. Joins that cannot be resolved are dropped without
				// notice.
				for(int i=0; i<srcRelation.Joins.Count; i++)
				{
					if(destRelation.Parent != null && destRelation.Child != null && srcRelation.Joins[i].ParentField != null && srcRelation.Joins[i].ChildField != null)
					{
						C1.Data.SchemaObjects.TableField parentField = destRelation.Parent.Fields[srcRelation.Joins[i].ParentField.Name];
						C1.Data.SchemaObjects.TableField childField = destRelation.Child.Fields[srcRelation.Joins[i].ChildField.Name];
						if(parentField != null && childField != null)
						{
							C1.Data.SchemaObjects.JoinCondition jc = new C1.Data.SchemaObjects.JoinCondition(destRelation.Joins);
							jc.ParentField = parentField;
							jc.ChildField = childField;
						}
					}
				}
				return destRelation;
			}
			else if(r is C1.Data.SchemaObjects.CompositeRelation)
			{
				C1.Data.SchemaObjects.CompositeRelation compRelation = r as C1.Data.SchemaObjects.CompositeRelation;
				C1.Data.SchemaObjects.CompositeRelation destRelation = new C1.Data.SchemaObjects.CompositeRelation(destSchema);
				// Parent, child and the table views are the same objects as in the source. They
				// are not looked up in destSchema; only the inner simple relation is copied.
				destRelation.Parent = compRelation.Parent;
				destRelation.Child = compRelation.Child;

				if(destRelation.Parent is C1.Data.SchemaObjects.CompositeTable)
				{
					destRelation.ParentTableView = compRelation.ParentTableView;
				}
				if(destRelation.Child is C1.Data.SchemaObjects.CompositeTable)
				{
					destRelation.ChildTableView = compRelation.ChildTableView;
				}
				destRelation.Name = C1.Data.SchemaObjects.Schema.GetUniqueName(destSchema.Relations, ExpressMessages.NewRelationName + "_", ExpressMessages.NewRelationName);
				
				if(compRelation.SimpleRelation != null)
				{
					C1.Data.SchemaObjects.SimpleRelation newRelation = CopyRelation(compRelation.SimpleRelation, destSchema) as C1.Data.SchemaObjects.SimpleRelation;
					destRelation.SimpleRelation = newRelation;
				}

				return destRelation;
			}
			// Relation types other than simple and composite are not copied, and null is returned.
			return null;
		}
		/// <summary>
		/// Copies a table view to another using given schema table.
		/// </summary>
		/// <param name="tvSrc">Source table view</param>
		/// <param name="tvDest">Destination table view</param>
		/// <param name="refTable">Schema table.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		static public void CopyTableView(
			C1.Data.SchemaObjects.TableView tvSrc, 
			C1.Data.SchemaObjects.TableView tvDest, 
			C1.Data.SchemaObjects.Table refTable)
		{
			//copying table
			tvDest.Table = refTable;
			// The destination view takes refTable as its table, even when it differs from the
			// source's table.
			tvDest.ReadOnly = tvSrc.ReadOnly;

			//copying fields
			tvDest.Fields.Clear();
			for(int i=0; i<tvSrc.Fields.Count; i++)
			{
				CopyTableViewField(tvSrc.Fields[i], tvDest, refTable);
			}
		}
		/// <summary>
		/// Copies a table view to another.
		/// </summary>
		/// <param name="tvSrc">Source table view.</param>
		/// <param name="tvDest">Destination table view.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		static public void CopyTableView(C1.Data.SchemaObjects.TableView tvSrc, C1.Data.SchemaObjects.TableView tvDest)
		{
			CopyTableView(tvSrc, tvDest, tvSrc.Table);
		}
		/// <summary>
		/// Copies a table view field to another.
		/// </summary>
		/// <param name="src">Source table view field.</param>
		/// <param name="newParent">Destination table view.</param>
		/// <param name="refTable">Table to reference.</param>
		/// <returns>New table field.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		static public C1.Data.SchemaObjects.TableViewField CopyTableViewField(
			C1.Data.SchemaObjects.TableViewField src, 
			C1.Data.SchemaObjects.TableView newParent, C1.Data.SchemaObjects.Table refTable)
		{
			// The field is deep-copied by serializing it and deserializing it again as the same
			// runtime type. The writer the serializer created is closed afterwards.
			MemoryStream strm = new MemoryStream();
			XmlTextWriter writer = null;
			Serializer srzr = new Serializer();
			srzr.Serialize(strm, src, null, ref writer);
			Type type = src.GetType();
			strm.Position = 0;
			object res = srzr.Deserialize(strm, type);
			writer.Close();
			C1.Data.SchemaObjects.TableViewField tvfDest = res as C1.Data.SchemaObjects.TableViewField;
			DesignTimeHelper.SetTableView(tvfDest, newParent);
			// The copy's table field is rebound by name to refTable. This is null when refTable
			// has no field with that name.
			if(src.TableField != null)
				tvfDest.TableField = refTable.Fields[src.TableField.Name];
			return tvfDest;
		}
		#endregion Copying services

		#region Miscellaneous services

		/// <summary>
		///  Returns an C1ExpressTable corresponding to given pair of schema table view and connection.
		/// </summary>
		/// <param name="conn">Express connection</param>
		/// <param name="tv">Schema table view</param>
		/// <returns></returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		static public C1ExpressTable GetExpressTableByTableView(C1ExpressConnection conn, C1.Data.SchemaObjects.TableView tv)
		{
			// ExpressTables entries are cast directly; null entries are skipped. Matching is by
			// reference to the view.
			for(int i=0; i<conn.ExpressTables.Count; i++)
			{
				C1ExpressTable et = (C1ExpressTable)conn.ExpressTables[i];
				if(et != null && et.TableView == tv)
					return et;
			}
			return null;
		}

		/// <summary>
		/// Checks that given field is the only primary key field in its parent table.
		/// </summary>
		/// <param name="field">Express field.</param>
		/// <returns>True if field is the only primary key.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		static public bool IsTheOnlyPrimary(C1ExpressField field)
		{
			if(field == null)
				return false;
			if(field.PrimaryKey)
			{
				// The count covers all express fields in the table that map to the same schema
				// table field, the given field included. Example: if two express fields map to the
				// key column, ct is 2 and the result is false. Other key fields mapped to
				// different columns do not affect the result.
				C1.Data.SchemaObjects.TableField keyTableField = field.ViewField.TableField;
				int ct = 0;
				for(int i=0; i<field.Table.Fields.Count; i++)
				{
					if(field.Table.Fields[i].ViewField.TableField ==  keyTableField)
					{
						ct++;
					}
				}
				if(ct == 1)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Removes a relation from its parent schema in a correct way.
		/// </summary>
		/// <param name="r">Schema relation.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		static public void RemoveRelation(C1.Data.SchemaObjects.Relation r)
		{
			int index = -1;
			C1.Data.SchemaObjects.Relation sr = null;
			// A composite relation's inner simple relation is removed as well, using the same
			// schema as the composite relation.
			if(r is C1.Data.SchemaObjects.CompositeRelation)
			{
				sr = ((C1.Data.SchemaObjects.CompositeRelation)r).SimpleRelation;
			}
			// A null relation is ignored. A relation that is not in its schema's list is skipped
			// without error.
			if(r != null)
			{
				index = r.Schema.Relations.IndexOf(r);
				if(index > -1)
					r.Schema.Relations.RemoveAt(index);
			}
			if(sr != null)
			{
				index = r.Schema.Relations.IndexOf(sr);
				if(index > -1)
					r.Schema.Relations.RemoveAt(index);
			}
		}
		/// <summary>
		/// Refreshes Express table table view according to a schema table.
		/// </summary>
		/// <param name="t">Express table.</param>
		/// <param name="table">Schema table.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		static public void RefreshTableView(C1ExpressTable t, C1.Data.SchemaObjects.Table table)
		{
			TableView tv = t.TableView;
			// When the express table has no view yet, one is created in the first DataSetDef. Its
			// name is made unique from TableViewName.
			if(tv == null)
			{
				// create new
				tv = new TableView(t.Schema.DataSetDefs[0], null);
				tv.Name = C1.Data.SchemaObjects.Schema.GetUniqueName(t.Schema.DataSetDefs[0].TableViews, t.TableViewName + "_", t.TableViewName);
			}
			// With a null table, the view is only ensured to exist and is not attached.
			if(table!=null)
				DesignTimeHelper.AttachTableViewToTable(tv, table);
		}

		/// <summary>
		/// Retrieves fields for a given express table.
		/// </summary>
		/// <param name="t"></param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		static public void RetrieveFields(C1ExpressTable t)
		{
			if(t.TableView == null)
				RefreshTableView(t, null);
			// Existing fields are cleared first, so the retrieved set replaces them rather than
			// being appended.
			t.TableView.Fields.Clear();
			t.TableView.RetrieveFields();
		}
		#endregion
	}
}
