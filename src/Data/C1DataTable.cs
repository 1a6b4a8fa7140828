using System.Collections;
using System.Data;
using C1.Data.SchemaObjects;

namespace C1.Data
{
	/// <summary>
	/// The rows of one table view of a data set.
	/// </summary>
	public class C1DataTable
	{
		private C1DataSet dataSet;
		private TableView tableView;
		private DataTable dataTable;

		internal C1DataTable(C1DataSet dataSet, TableView tableView, DataTable dataTable)
		{
			this.dataSet = dataSet;
			this.tableView = tableView;
			this.dataTable = dataTable;
		}

		public C1DataSet DataSet {get {return dataSet;}}
		public string Name {get {return tableView.Name;}}
		public TableView TableView {get {return tableView;}}

		/// <summary>
		/// The schema table the rows come from.
		/// </summary>
		public BaseTable SchemaTable {get {return tableView.Table;}}

		internal DataTable DataTable {get {return dataTable;}}
		internal bool Filled;

		internal void SetTableView(TableView view)
		{
			tableView = view;
		}

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// The tables of a data set, by index or by table view name.
	/// </summary>
	public class C1DataTableCollection : ReadOnlyCollectionBase
	{
		internal void Set(ArrayList tables)
		{
			InnerList.Clear();
			InnerList.AddRange(tables);
		}

		public C1DataTable this[int index] {get {return (C1DataTable)InnerList[index];}}

		public C1DataTable this[string name]
		{
			get
			{
				foreach (C1DataTable t in InnerList)
					if (t.Name == name)
						return t;
				return null;
			}
		}
	}

	/// <summary>
	/// One row of a data set table.
	/// </summary>
	public class C1DataRow
	{
		private C1DataTable table;
		private DataRow row;

		internal C1DataRow(C1DataTable table, DataRow row)
		{
			this.table = table;
			this.row = row;
		}

		public C1DataTable DataTable {get {return table;}}
		public DataRowStateEnum RowState {get {return (DataRowStateEnum)row.RowState;}}

		/// <summary>
		/// The value of a field: the original one of a deleted row.
		/// </summary>
		public object this[string fieldName]
		{
			get {return row.RowState == DataRowState.Deleted ? row[fieldName, DataRowVersion.Original] : row[fieldName];}
			set {row[fieldName] = value;}
		}

		internal DataRow Row {get {return row;}}
	}
}
