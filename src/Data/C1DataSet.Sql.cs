using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;
using C1.Data.InternalImpl;
using C1.Data.SchemaObjects;

namespace C1.Data
{
	/// <summary>
	/// Fill and Update: the SQL is built from the schema, names quoted as the connection's
	/// SqlInfo says, values always passed as parameters.
	/// </summary>
	public partial class C1DataSet
	{
		#region Fill

		/// <summary>
		/// Fills every table from the database.
		/// </summary>
		public void Fill()
		{
			Run(FillNow);
		}

		private void FillNow()
		{
			EnsureStructure();
			FillEventArgs e = new FillEventArgs(null, new FilterConditions());
			if (BeforeFill != null)
				BeforeFill(this, e);
			try
			{
				foreach (C1DataTable t in tables)
					if (IsNamed(e.TableViewNames, t.Name))
						FillTable(t, e.Filter);
			}
			catch (Exception ex)
			{
				if (!RaiseError(Error, ex))
					throw;
			}
			if (AfterFill != null)
				AfterFill(this, e);
		}

		private static bool IsNamed(ICollection names, string name)
		{
			if (names == null)
				return true;
			foreach (string n in names)
				if (n == name)
					return true;
			return false;
		}

		private void FillTable(C1DataTable t, FilterConditions filter)
		{
			TableView view = t.TableView;
			DbTable table = view.Table as DbTable;
			CompositeTable composite = view.Table as CompositeTable;
			if (view.Table == null)
				return;
			object command = null;
			string sql = null;
			DataSetEventStatusEnum status = schemaDef.RaiseBeforeGenerateSql(view, filter, DataSetEventStatusEnum.NotImplemented, ref command, ref sql);
			if (status == DataSetEventStatusEnum.Skip)
				return;
			string fields = "", from = "", where = "", orderBy = "";
			if (command == null && sql == null && (composite != null || table.DataMode == DataModeEnum.Connected))
				sql = BuildSelect(view, filter, out fields, out from, out where, out orderBy);
			else if (command == null && sql == null && table.DataAdapter == null)
				sql = table.SelectCommandText;
			status = schemaDef.RaiseAfterGenerateSql(view, filter, status, ref command, ref sql, fields, from, where, orderBy);

			DataTable dt = t.DataTable;
			dt.Clear();
			if (command == null && sql == null)
			{
				// A SQL table filled through its data adapter.
				DataTable result = new DataTable();
				((DbDataAdapter)table.DataAdapter).Fill(result);
				using (IDataReader reader = result.CreateDataReader())
					LoadRows(t, reader);
			}
			else
			{
				Connection conn = ConnectionOf(view);
				conn.Open();
				try
				{
					IDbCommand cmd = command as IDbCommand;
					if (cmd == null)
					{
						CommandTypeEnum type = table == null || table.DataMode == DataModeEnum.Connected ? CommandTypeEnum.Text : table.SelectCommandType;
						cmd = conn.CreateCommand(type, sql, false);
					}
					else if (cmd.Connection == null)
						cmd.Connection = conn.DbConnection;
					using (IDataReader reader = cmd.ExecuteReader())
						LoadRows(t, reader);
				}
				finally
				{
					conn.Close();
				}
			}
			t.Filled = true;
		}

		/// <summary>
		/// Adds each row of the reader to the table; columns are matched by the database name of
		/// the view field's table field, then by its name.
		/// </summary>
		private void LoadRows(C1DataTable t, IDataReader reader)
		{
			Hashtable ordinals = new Hashtable(StringComparer.OrdinalIgnoreCase);
			for (int i = 0; i < reader.FieldCount; i++)
				if (!ordinals.Contains(reader.GetName(i)))
					ordinals[reader.GetName(i)] = i;
			DataTable dt = t.DataTable;
			int[] map = new int[dt.Columns.Count];
			for (int c = 0; c < map.Length; c++)
			{
				TableViewField f = t.TableView.Fields[dt.Columns[c].ColumnName];
				object ordinal = null;
				DbTableField df = f == null ? null : f.TableField as DbTableField;
				if (df != null && df.DbFieldName.Length != 0)
					ordinal = ordinals[df.DbFieldName];
				if (ordinal == null && f != null && f.TableField != null)
					ordinal = ordinals[f.TableField.Name];
				map[c] = ordinal == null ? -1 : (int)ordinal;
			}
			dt.BeginLoadData();
			try
			{
				object[] values = new object[map.Length];
				while (reader.Read())
				{
					for (int c = 0; c < map.Length; c++)
					{
						object v = map[c] < 0 ? DBNull.Value : reader.GetValue(map[c]);
						DbValueHelper.CoerceValue(ref v, dt.Columns[c].DataType, CultureInfo.InvariantCulture);
						values[c] = v;
					}
					dt.LoadDataRow(values, true);
				}
			}
			finally
			{
				dt.EndLoadData();
			}
		}

		/// <summary>
		/// SELECT of the view's mapped fields with the view's filter conditions and its
		/// FillSort: from the database table, or for a composite table from its member tables,
		/// each under its view's name, joined through the view relations of its definition.
		/// </summary>
		private static string BuildSelect(TableView view, FilterConditions filter,
			out string fields, out string from, out string where, out string orderBy)
		{
			Connection conn = ConnectionOf(view);
			StringBuilder sb = new StringBuilder();
			foreach (TableViewField f in view.Fields)
			{
				string column = ColumnOf(conn, f);
				if (column == null)
					continue;
				if (sb.Length != 0)
					sb.Append(", ");
				sb.Append(column);
				if (f.TableField is CompositeTableField)
					sb.Append(" AS ").Append(Quote(conn, f.TableField.Name));
			}
			fields = sb.ToString();
			CompositeTable composite = view.Table as CompositeTable;
			from = composite == null ? Quote(conn, ((DbTable)view.Table).DbTableName) : CompositeFrom(conn, composite.CompositeTableDef);
			sb = new StringBuilder();
			foreach (FilterCondition fc in filter)
			{
				if (fc.TableView != view || fc.ConditionText.Trim().Length == 0)
					continue;
				if (sb.Length != 0)
					sb.Append(" AND ");
				sb.Append('(').Append(fc.ConditionText).Append(')');
			}
			where = sb.ToString();
			orderBy = BuildOrderBy(conn, view);
			string sql = "SELECT " + fields + " FROM " + from;
			if (where.Length != 0)
				sql += " WHERE " + where;
			if (orderBy.Length != 0)
				sql += " ORDER BY " + orderBy;
			return sql;
		}

		/// <summary>
		/// The member tables of a composite definition, each under its view's name: the view that
		/// is parent of no view relation first, the others joined to it through the relations.
		/// </summary>
		private static string CompositeFrom(Connection conn, CompositeTableDef def)
		{
			TableView root = def.TableViews[0];
			foreach (TableView v in def.TableViews)
			{
				bool isParent = false;
				foreach (ViewRelation vr in def.ViewRelations)
					isParent |= vr.Parent == v;
				if (!isParent)
				{
					root = v;
					break;
				}
			}
			StringBuilder sb = new StringBuilder(Quote(conn, ((DbTable)root.Table).DbTableName) + " " + Quote(conn, root.Name));
			ArrayList joined = new ArrayList();
			joined.Add(root);
			for (bool added = true; added; )
			{
				added = false;
				foreach (ViewRelation vr in def.ViewRelations)
				{
					if (vr.Parent == null || vr.Child == null || joined.Contains(vr.Parent) == joined.Contains(vr.Child))
						continue;
					TableView next = joined.Contains(vr.Parent) ? vr.Child : vr.Parent;
					sb.Append(" LEFT OUTER JOIN ").Append(Quote(conn, ((DbTable)next.Table).DbTableName)).Append(' ').Append(Quote(conn, next.Name)).Append(" ON ");
					for (int i = 0; i < vr.Joins.Count; i++)
					{
						JoinCondition j = vr.Joins[i];
						sb.Append(i == 0 ? "" : " AND ")
							.Append(Quote(conn, vr.Parent.Name)).Append('.').Append(Quote(conn, ((DbTableField)j.ParentField).DbFieldName)).Append(" = ")
							.Append(Quote(conn, vr.Child.Name)).Append('.').Append(Quote(conn, ((DbTableField)j.ChildField).DbFieldName));
					}
					joined.Add(next);
					added = true;
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// The column of a view field in generated SQL, or null when it is mapped to none.
		/// </summary>
		private static string ColumnOf(Connection conn, TableViewField f)
		{
			TableViewField member;
			DbTableField df = DbFieldOf(f, out member);
			if (df == null)
				return null;
			return member == null ? Quote(conn, df.DbFieldName) : Quote(conn, member.TableView.Name) + "." + Quote(conn, df.DbFieldName);
		}

		/// <summary>
		/// The database field a view field shows: its table field, or for a composite table the
		/// table field of the member view field (member), which is null otherwise.
		/// </summary>
		private static DbTableField DbFieldOf(TableViewField f, out TableViewField member)
		{
			CompositeTableField cf = f == null ? null : f.TableField as CompositeTableField;
			member = cf == null ? null : cf.TableViewField;
			return (member != null ? member.TableField : f == null ? null : f.TableField) as DbTableField;
		}

		/// <summary>
		/// The connection a table view's rows come through: its database table's, or the first
		/// member table's of a composite table.
		/// </summary>
		private static Connection ConnectionOf(TableView view)
		{
			DbTable table = view.Table as DbTable;
			if (table != null)
				return table.Connection;
			return ((DbTable)((CompositeTable)view.Table).CompositeTableDef.TableViews[0].Table).Connection;
		}

		/// <summary>
		/// FillSort as a list of view field names, each optionally followed by ASC or DESC,
		/// turned into column names.
		/// </summary>
		private static string BuildOrderBy(Connection conn, TableView view)
		{
			string sort = view.FillSort;
			StringBuilder sb = new StringBuilder();
			int k = IdentifierHelper.SkipWhitespace(sort, 0);
			while (k < sort.Length)
			{
				bool isDesc;
				string name = IdentifierHelper.ReadOrderByItem(sort, ref k, out isDesc);
				TableViewField f = view.Fields[name];
				string column = f == null ? null : ColumnOf(conn, f);
				if (column == null)
					throw new C1DataException("Invalid sort field: " + name);
				if (sb.Length != 0)
					sb.Append(", ");
				sb.Append(column);
				if (isDesc)
					sb.Append(" DESC");
				k = IdentifierHelper.SkipWhitespace(sort, k);
				if (k < sort.Length && sort[k] == ',')
					k = IdentifierHelper.SkipWhitespace(sort, k + 1);
				else if (k < sort.Length)
					throw new C1DataException("Invalid sort: " + sort);
			}
			return sb.ToString();
		}

		private static string Quote(Connection conn, string name)
		{
			SqlInfo info = conn.SqlInfo;
			IdentifierHelper.QualifyIdentifier(ref name, info.LeftNameQuotationMark, info.RightNameQuotationMark, info.AlwaysEscapeNames);
			return name;
		}

		#endregion

		#region Update

		/// <summary>
		/// Writes the changed rows to the database: deleted rows first (child tables before their
		/// parents), then added and modified ones.
		/// </summary>
		public void Update()
		{
			Run(UpdateNow);
		}

		private void UpdateNow()
		{
			EnsureStructure();
			EndEdits();
			DiagramSession s = Session;
			DataSetEventStatusEnum status = schemaDef.RaiseBeforeUpdate(DefName, s);
			Exception error = null;
			if (status == DataSetEventStatusEnum.NotImplemented)
			{
				ArrayList connections = new ArrayList();
				try
				{
					for (int i = tables.Count - 1; i >= 0; i--)
						UpdateRows(s, tables[i], DataViewRowState.Deleted, connections);
					foreach (C1DataTable t in tables)
						UpdateRows(s, t, DataViewRowState.Added | DataViewRowState.ModifiedCurrent, connections);
				}
				catch (Exception ex)
				{
					error = ex;
				}
				finally
				{
					foreach (Connection c in connections)
						c.Close();
				}
			}
			else if (status == DataSetEventStatusEnum.Handled)
				data.AcceptChanges();
			schemaDef.RaiseAfterUpdate(DefName, s, status, error);
			if (error != null && !RaiseError(UpdateError, error))
				throw error;
		}

		/// <summary>
		/// Ends the edits in progress, so that they are written too.
		/// </summary>
		private void EndEdits()
		{
			foreach (C1DataTable t in tables)
				foreach (DataRow r in t.DataTable.Rows)
					if (r.HasVersion(DataRowVersion.Proposed))
						r.EndEdit();
		}

		private void UpdateRows(DiagramSession s, C1DataTable t, DataViewRowState states, ArrayList connections)
		{
			if (t.TableView.ReadOnly || t.TableView.Table == null)
				return;
			foreach (Connection c in ConnectionsOf(t))
				if (!connections.Contains(c))
				{
					c.Open();
					connections.Add(c);
				}
			foreach (DataRow r in t.DataTable.Select(null, null, states))
				UpdateRow(s, t, r);
		}

		/// <summary>
		/// The connections an update of the table runs commands on: none for a table updated
		/// through its data adapter.
		/// </summary>
		private static ArrayList ConnectionsOf(C1DataTable t)
		{
			ArrayList list = new ArrayList();
			foreach (DbTable table in TablesOf(t))
				if (table.DataAdapter == null && !list.Contains(table.Connection))
					list.Add(table.Connection);
			return list;
		}

		/// <summary>
		/// The database tables a table's rows are written to: its own, or a composite table's
		/// member tables.
		/// </summary>
		private static ArrayList TablesOf(C1DataTable t)
		{
			ArrayList list = new ArrayList();
			CompositeTable composite = t.TableView.Table as CompositeTable;
			if (composite == null)
				list.Add(t.TableView.Table);
			else
				foreach (TableView v in composite.CompositeTableDef.TableViews)
					if (!list.Contains(v.Table))
						list.Add(v.Table);
			return list;
		}

		/// <summary>
		/// Commits a row that a bound list left, with its row events.
		/// </summary>
		internal void UpdateLeftRow(DataRow r)
		{
			C1DataTable t = TableOf(r.Table);
			ArrayList connections = ConnectionsOf(t);
			try
			{
				foreach (Connection c in connections)
					c.Open();
				UpdateRow(Session, t, r);
			}
			finally
			{
				foreach (Connection c in connections)
					c.Close();
			}
		}

		/// <summary>
		/// Writes one row: builds its commands, lets the row events see or replace them, and runs
		/// the one for the row's state. A modified composite row is written to each member table
		/// whose fields changed, located there by that table's key.
		/// </summary>
		internal void UpdateRow(DiagramSession s, C1DataTable t, DataRow r)
		{
			RowEventStatusEnum status = RowEventStatusEnum.NotImplemented;
			DataRowState state = r.RowState;
			if (t.TableView.Table is CompositeTable)
			{
				if (state != DataRowState.Modified)
					throw new C1DataException("Rows can be added to or deleted from a composite table's member tables only.");
				foreach (DbTable member in TablesOf(t))
				{
					IDbCommand cmd = BuildUpdate(t, r, member, true);
					if (cmd != null && RunRow(s, t, r, member, null, null, cmd, null) == RowEventStatusEnum.Skip)
						status = RowEventStatusEnum.Skip;
				}
			}
			else
			{
				DbTable table = (DbTable)t.TableView.Table;
				IDbDataAdapter adapter = table.DataAdapter;
				object selectCommand = null;
				if (adapter != null)
					status = RunRow(s, t, r, table, adapter.InsertCommand, adapter.DeleteCommand, adapter.UpdateCommand, null);
				else if (state == DataRowState.Added)
					status = RunRow(s, t, r, table, BuildInsert(t, r, out selectCommand), null, null, selectCommand);
				else if (state == DataRowState.Deleted)
					status = RunRow(s, t, r, table, null, BuildDelete(t, r), null, null);
				else
					status = RunRow(s, t, r, table, null, null, BuildUpdate(t, r, table, false), null);
			}
			if (status != RowEventStatusEnum.Skip && r.RowState != DataRowState.Unchanged && r.RowState != DataRowState.Detached)
				r.AcceptChanges();
		}

		/// <summary>
		/// Raises the row events around the command for the row's state and runs it, through the
		/// table's data adapter when it has one; reads back auto-increment values of an added row.
		/// </summary>
		private RowEventStatusEnum RunRow(DiagramSession s, C1DataTable t, DataRow r, DbTable table,
			object insertCommand, object deleteCommand, object updateCommand, object selectCommand)
		{
			C1DataRow row = new C1DataRow(t, r);
			DataRowState state = r.RowState;
			IDbDataAdapter adapter = table.DataAdapter;
			RowEventStatusEnum status = schemaDef.RaiseBeforeUpdateRow(s, DefName, row, ref insertCommand, ref deleteCommand, ref updateCommand, ref selectCommand);
			Exception error = null;
			SqlResultStatusEnum sqlStatus = SqlResultStatusEnum.NotExecuted;
			if (status == RowEventStatusEnum.NotImplemented)
			{
				try
				{
					if (adapter != null)
					{
						adapter.InsertCommand = (IDbCommand)insertCommand;
						adapter.DeleteCommand = (IDbCommand)deleteCommand;
						adapter.UpdateCommand = (IDbCommand)updateCommand;
						((DbDataAdapter)adapter).Update(new DataRow[] {r});
						sqlStatus = SqlResultStatusEnum.Succeeded;
					}
					else
					{
						IDbCommand cmd = (IDbCommand)(state == DataRowState.Added ? insertCommand : state == DataRowState.Deleted ? deleteCommand : updateCommand);
						if (cmd != null)
						{
							if (cmd.ExecuteNonQuery() == 0 && state != DataRowState.Added)
								throw new DBConcurrencyException("The row was not found in the database table " + table.DbTableName + ".");
							sqlStatus = SqlResultStatusEnum.Succeeded;
							if (selectCommand != null)
								ReadBack((IDbCommand)selectCommand, t, r);
						}
					}
				}
				catch (Exception ex)
				{
					error = ex;
					sqlStatus = SqlResultStatusEnum.Failed;
				}
			}
			status = schemaDef.RaiseAfterUpdateRow(s, DefName, row, status, ref error, ref sqlStatus, insertCommand, deleteCommand, updateCommand, selectCommand);
			if (error != null)
				throw error;
			return status;
		}

		/// <summary>
		/// The database fields of the table's columns that belong to the database table; null
		/// for a column with none.
		/// </summary>
		private static DbTableField[] DbFieldsOf(C1DataTable t, DbTable table)
		{
			DataTable dt = t.DataTable;
			DbTableField[] fields = new DbTableField[dt.Columns.Count];
			for (int c = 0; c < fields.Length; c++)
			{
				TableViewField member;
				DbTableField df = DbFieldOf(t.TableView.Fields[dt.Columns[c].ColumnName], out member);
				if (df != null && df.Table == table && !df.UpdateIgnore && df.DbFieldName.Length != 0)
					fields[c] = df;
			}
			return fields;
		}

		/// <summary>
		/// INSERT of the fields that have a value and may be set; selectCommand reads back the
		/// auto-increment value, if the table has such a field.
		/// </summary>
		private static IDbCommand BuildInsert(C1DataTable t, DataRow r, out object selectCommand)
		{
			DbTable table = (DbTable)t.TableView.Table;
			Connection conn = table.Connection;
			IDbCommand cmd = conn.CreateCommand(CommandTypeEnum.Text, "", false);
			DbTableField[] fields = DbFieldsOf(t, table);
			StringBuilder names = new StringBuilder(), values = new StringBuilder();
			selectCommand = null;
			for (int c = 0; c < fields.Length; c++)
			{
				DbTableField f = fields[c];
				if (f == null)
					continue;
				if (f.AutoIncrement == AutoIncrementEnum.OnInsert)
				{
					selectCommand = conn.CreateCommand(CommandTypeEnum.Text, conn.IdentitySql(f), false);
					continue;
				}
				if (f.DataSourceReadOnly || f.UpdateSet == FieldUpdateSetModeEnum.No || r.IsNull(c))
					continue;
				if (names.Length != 0)
				{
					names.Append(", ");
					values.Append(", ");
				}
				names.Append(Quote(conn, f.DbFieldName));
				values.Append(AddParameter(conn, cmd, f, r[c]));
			}
			cmd.CommandText = names.Length == 0 ? "INSERT INTO " + Quote(conn, table.DbTableName) + " DEFAULT VALUES"
				: "INSERT INTO " + Quote(conn, table.DbTableName) + " (" + names + ") VALUES (" + values + ")";
			return cmd;
		}

		/// <summary>
		/// UPDATE of the table's modified fields that may be set, located by the original values
		/// of its UpdateLocate fields, or of its key fields; null when nothing is to be set.
		/// </summary>
		private static IDbCommand BuildUpdate(C1DataTable t, DataRow r, DbTable table, bool byKey)
		{
			Connection conn = table.Connection;
			IDbCommand cmd = conn.CreateCommand(CommandTypeEnum.Text, "", false);
			DbTableField[] fields = DbFieldsOf(t, table);
			StringBuilder set = new StringBuilder();
			for (int c = 0; c < fields.Length; c++)
			{
				DbTableField f = fields[c];
				if (f == null || f.DataSourceReadOnly || f.UpdateSet == FieldUpdateSetModeEnum.No
					|| object.Equals(r[c, DataRowVersion.Original], r[c, DataRowVersion.Current]))
					continue;
				if (set.Length != 0)
					set.Append(", ");
				set.Append(Quote(conn, f.DbFieldName)).Append(" = ").Append(AddParameter(conn, cmd, f, r[c]));
			}
			if (set.Length == 0)
				return null;
			cmd.CommandText = "UPDATE " + Quote(conn, table.DbTableName) + " SET " + set + LocateClause(conn, cmd, table, fields, r, byKey);
			return cmd;
		}

		private static IDbCommand BuildDelete(C1DataTable t, DataRow r)
		{
			DbTable table = (DbTable)t.TableView.Table;
			Connection conn = table.Connection;
			IDbCommand cmd = conn.CreateCommand(CommandTypeEnum.Text, "", false);
			cmd.CommandText = "DELETE FROM " + Quote(conn, table.DbTableName) + LocateClause(conn, cmd, table, DbFieldsOf(t, table), r, false);
			return cmd;
		}

		private static string LocateClause(Connection conn, IDbCommand cmd, DbTable table, DbTableField[] fields, DataRow r, bool byKey)
		{
			StringBuilder where = new StringBuilder();
			for (int c = 0; c < fields.Length; c++)
			{
				DbTableField f = fields[c];
				if (f == null || !(byKey ? f.PrimaryKey : f.UpdateLocate))
					continue;
				where.Append(where.Length == 0 ? " WHERE " : " AND ").Append(Quote(conn, f.DbFieldName));
				object value = r[c, DataRowVersion.Original];
				if (value == DBNull.Value)
					where.Append(" IS NULL");
				else
					where.Append(" = ").Append(AddParameter(conn, cmd, f, value));
			}
			if (where.Length == 0)
				throw new C1DataException("No field locates the row in " + table.DbTableName + ".");
			return where.ToString();
		}

		private static string AddParameter(Connection conn, IDbCommand cmd, DbTableField f, object value)
		{
			IDbDataParameter p = cmd.CreateParameter();
			p.ParameterName = "p" + (cmd.Parameters.Count + 1).ToString(CultureInfo.InvariantCulture);
			conn.SetNativeDBType(p, f.NativeDbType, f.ClrType);
			DbValueHelper.NormalizeTimeSpan(ref value, p.DbType);
			p.Value = value;
			cmd.Parameters.Add(p);
			return conn.ParameterMarker(p.ParameterName);
		}

		/// <summary>
		/// Puts the auto-increment value the database gave the added row into it.
		/// </summary>
		private static void ReadBack(IDbCommand select, C1DataTable t, DataRow r)
		{
			object value = select.ExecuteScalar();
			DbTableField[] fields = DbFieldsOf(t, (DbTable)t.TableView.Table);
			for (int c = 0; c < fields.Length; c++)
				if (fields[c] != null && fields[c].AutoIncrement == AutoIncrementEnum.OnInsert && value != null && value != DBNull.Value)
				{
					DataColumn column = t.DataTable.Columns[c];
					bool readOnly = column.ReadOnly;
					column.ReadOnly = false;
					object v = value;
					DbValueHelper.CoerceValue(ref v, column.DataType, CultureInfo.InvariantCulture);
					r[c] = v;
					column.ReadOnly = readOnly;
				}
		}

		#endregion
	}
}
