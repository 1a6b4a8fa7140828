using System.Data;
using System.Data.Common;
using C1.Data.SchemaObjects;

namespace C1.Data.Design
{
	/// <summary>
	/// Helpers that keep schema objects in step with each other.
	/// </summary>
	public class DesignTimeHelper
	{
		private DesignTimeHelper()
		{
		}

		/// <summary>
		/// Maps the adapter's source table and columns to the table and its fields.
		/// </summary>
		public static void UpdateAdapterTableMappings(IDbDataAdapter adapter, DbTable table)
		{
			ITableMappingCollection mappings = adapter.TableMappings;
			if (mappings.Contains(DbDataAdapter.DefaultSourceTableName))
				mappings.RemoveAt(DbDataAdapter.DefaultSourceTableName);
			ITableMapping mapping = mappings.Add(DbDataAdapter.DefaultSourceTableName, table.Name);
			foreach (TableField f in table.Fields)
			{
				DbTableField df = f as DbTableField;
				mapping.ColumnMappings.Add(df != null && df.DbFieldName.Length != 0 ? df.DbFieldName : f.Name, f.Name);
			}
		}

		/// <summary>
		/// Adds a copy of the field, with all its settings, to the table.
		/// </summary>
		public static void CopyTableFieldTo(TableField field, DbTable table)
		{
			DbTableField copy = new DbTableField(table);
			Schema.CopySimpleProperties(field, copy);
		}

		/// <summary>
		/// Attaches a view field that belongs to no view yet to the view.
		/// </summary>
		public static void SetTableView(TableViewField field, TableView view)
		{
			field.SetTableView(view);
		}

		/// <summary>
		/// Points the view at the table; a view that showed another table gets the new table's
		/// fields.
		/// </summary>
		public static void AttachTableViewToTable(TableView view, Table table)
		{
			if (view.Table != table)
			{
				view.Fields.Clear();
				view.Table = table;
			}
			AddMissingViewFields(view);
		}

		/// <summary>
		/// Gives each field of the view's table that the view does not show a view field.
		/// </summary>
		internal static void AddMissingViewFields(TableView view)
		{
			if (view.Table == null)
				return;
			foreach (TableField f in view.Table.Fields)
			{
				bool shown = false;
				foreach (TableViewField vf in view.Fields)
					shown |= vf.TableField == f;
				if (!shown)
				{
					TableViewField vf = new TableViewField(view);
					vf.Name = Schema.GetUniqueName(view.Fields, f.Name + "_", f.Name, vf);
					vf.TableField = f;
				}
			}
		}
	}
}
