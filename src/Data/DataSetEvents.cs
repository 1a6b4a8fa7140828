using System;
using System.Collections;
using System.ComponentModel;
using C1.Data.InternalImpl;
using C1.Data.SchemaObjects;

namespace C1.Data
{
	/// <summary>
	/// What a handler of a data set event asks for: NotImplemented lets the data set go on as it
	/// would without a handler, Skip leaves the action out, Handled says the handler did it.
	/// </summary>
	public enum DataSetEventStatusEnum
	{
		NotImplemented,
		Skip,
		Handled
	}

	/// <summary>
	/// The same choice for one row: NotImplemented runs the row's command, Skip leaves the row
	/// as it is, Handled takes the row as written by the handler.
	/// </summary>
	public enum RowEventStatusEnum
	{
		NotImplemented,
		Skip,
		Handled
	}

	/// <summary>
	/// What became of the SQL statement of a row.
	/// </summary>
	public enum SqlResultStatusEnum
	{
		NotExecuted,
		Succeeded,
		Failed
	}

	/// <summary>
	/// Row states, as System.Data.DataRowState has them.
	/// </summary>
	[Flags]
	public enum DataRowStateEnum
	{
		Detached = 1,
		Unchanged = 2,
		Added = 4,
		Deleted = 8,
		Modified = 16
	}

	/// <summary>
	/// Whether actions asked for while another action is handled run at once or after it.
	/// </summary>
	public enum ExecutionModeEnum
	{
		Immediate,
		Deferred
	}

	public delegate void FillEventHandler(object sender, FillEventArgs e);
	public delegate void DataSetEventHandler(object sender, DataSetEventArgs e);
	public delegate void RowUpdateEventHandler(object sender, RowUpdateEventArgs e);
	public delegate void GetListEventHandler(object sender, GetListEventArgs e);
	public delegate void CurrentRowChangedEventHandler(object sender, CurrentRowChangedEventArgs e);
	public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);

	/// <summary>
	/// A fill of some table views (all of them when TableViewNames is null), with the conditions
	/// that limit their rows.
	/// </summary>
	public class FillEventArgs : EventArgs
	{
		private ICollection tableViewNames;
		private FilterConditions filter;

		public FillEventArgs(ICollection tableViewNames, FilterConditions filter)
		{
			this.tableViewNames = tableViewNames;
			this.filter = filter;
		}

		public ICollection TableViewNames {get {return tableViewNames;}}
		public FilterConditions Filter {get {return filter;}}
	}

	public class DataSetEventArgs : EventArgs
	{
		private C1DataSet dataSet;
		private DataSetEventStatusEnum status;
		private Exception error;

		public DataSetEventArgs(C1DataSet dataSet, DataSetEventStatusEnum status, Exception error)
		{
			this.dataSet = dataSet;
			this.status = status;
			this.error = error;
		}

		public C1DataSet DataSet {get {return dataSet;}}
		public DataSetEventStatusEnum Status {get {return status;} set {status = value;}}
		public Exception Error {get {return error;}}
	}

	/// <summary>
	/// The commands of one changed row; a handler may replace them and set the status.
	/// </summary>
	public class RowUpdateEventArgs : EventArgs
	{
		private DiagramSession session;
		private C1DataRow row;
		private RowEventStatusEnum status;
		private Exception error;
		private SqlResultStatusEnum sqlStatus;
		private object insertCommand, deleteCommand, updateCommand, selectCommand;

		public RowUpdateEventArgs(DiagramSession session, C1DataRow row, RowEventStatusEnum status, Exception error, SqlResultStatusEnum sqlStatus,
			object insertCommand, object deleteCommand, object updateCommand, object selectCommand)
		{
			this.session = session;
			this.row = row;
			this.status = status;
			this.error = error;
			this.sqlStatus = sqlStatus;
			this.insertCommand = insertCommand;
			this.deleteCommand = deleteCommand;
			this.updateCommand = updateCommand;
			this.selectCommand = selectCommand;
		}

		public DiagramSession Session {get {return session;}}
		public C1DataRow Row {get {return row;}}
		public RowEventStatusEnum Status {get {return status;} set {status = value;}}
		public Exception Error {get {return error;} set {error = value;}}
		public SqlResultStatusEnum SqlStatus {get {return sqlStatus;} set {sqlStatus = value;}}
		public object InsertCommand {get {return insertCommand;} set {insertCommand = value;}}
		public object DeleteCommand {get {return deleteCommand;} set {deleteCommand = value;}}
		public object UpdateCommand {get {return updateCommand;} set {updateCommand = value;}}
		public object SelectCommand {get {return selectCommand;} set {selectCommand = value;}}
	}

	/// <summary>
	/// The child rows of a row through a relation; a handler may replace the list.
	/// </summary>
	public class GetListEventArgs : EventArgs
	{
		private ArrayList list;
		private C1DataRow row;
		private string relationName;

		public GetListEventArgs(ArrayList list, C1DataRow row, string relationName)
		{
			this.list = list;
			this.row = row;
			this.relationName = relationName;
		}

		public ArrayList List {get {return list;} set {list = value;}}
		public C1DataRow Row {get {return row;}}
		public string RelationName {get {return relationName;}}
	}

	/// <summary>
	/// The SQL that fills a table view: before it is generated (Command and Sql still null)
	/// and after, with its clauses. A handler may replace the command or the SQL.
	/// </summary>
	public class GenerateSqlEventArgs : EventArgs
	{
		private TableView tableView;
		private FilterConditions filter;
		private DataSetEventStatusEnum status;
		private object command;
		private string sql;
		private string clauseFields, clauseFrom, clauseWhere, clauseOrderBy;

		public GenerateSqlEventArgs(TableView tableView, FilterConditions filter, DataSetEventStatusEnum status, object command, string sql)
			: this(tableView, filter, status, command, sql, null, null, null, null)
		{
		}

		public GenerateSqlEventArgs(TableView tableView, FilterConditions filter, DataSetEventStatusEnum status, object command, string sql,
			string clauseFields, string clauseFrom, string clauseWhere, string clauseOrderBy)
		{
			this.tableView = tableView;
			this.filter = filter;
			this.status = status;
			this.command = command;
			this.sql = sql;
			this.clauseFields = clauseFields;
			this.clauseFrom = clauseFrom;
			this.clauseWhere = clauseWhere;
			this.clauseOrderBy = clauseOrderBy;
		}

		public virtual TableView TableView {get {return tableView;}}
		public FilterConditions Filter {get {return filter;}}
		public DataSetEventStatusEnum Status {get {return status;} set {status = value;}}
		public object Command {get {return command;} set {command = value;}}
		public string Sql {get {return sql;} set {sql = value;}}
		public string ClauseFields {get {return clauseFields;}}
		public string ClauseFrom {get {return clauseFrom;}}
		public string ClauseWhere {get {return clauseWhere;}}
		public string ClauseOrderBy {get {return clauseOrderBy;}}
	}

	/// <summary>
	/// The current row of a bound table moved or changed.
	/// </summary>
	public class CurrentRowChangedEventArgs : EventArgs
	{
		private bool positionChanged;
		private ListChangedType changeType;
		private int rowIndex;
		private System.Windows.Forms.CurrencyManager currencyManager;
		private string tableName;
		private string tableViewName;
		private string dataMember;

		internal CurrentRowChangedEventArgs(bool positionChanged, ListChangedType changeType, int rowIndex, System.Windows.Forms.CurrencyManager currencyManager,
			string tableName, string tableViewName, string dataMember)
		{
			this.positionChanged = positionChanged;
			this.changeType = changeType;
			this.rowIndex = rowIndex;
			this.currencyManager = currencyManager;
			this.tableName = tableName;
			this.tableViewName = tableViewName;
			this.dataMember = dataMember;
		}

		public bool PositionChanged {get {return positionChanged;}}
		public ListChangedType ChangeType {get {return changeType;}}
		public int RowIndex {get {return rowIndex;}}
		public System.Windows.Forms.CurrencyManager CurrencyManager {get {return currencyManager;}}
		public string TableName {get {return tableName;}}
		public string TableViewName {get {return tableViewName;}}
		public string DataMember {get {return dataMember;}}
	}

	/// <summary>
	/// An update error of a bound table; Handled stops the error from being thrown.
	/// </summary>
	public class ErrorEventArgs : EventArgs
	{
		private Exception exception;
		private bool handled;

		public ErrorEventArgs(Exception exception)
		{
			this.exception = exception;
		}

		public Exception Exception {get {return exception;}}
		public bool Handled {get {return handled;} set {handled = value;}}
	}
}
