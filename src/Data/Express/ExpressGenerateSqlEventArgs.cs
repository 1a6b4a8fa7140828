using C1.Data.SchemaObjects;

namespace C1.Data.Express
{
	/// <summary>
	/// Provides data for the DataExpress BeforeGenerateSql and AfterGenerateSql events.
	/// </summary>
	public class ExpressGenerateSqlEventArgs : GenerateSqlEventArgs
	{
		/// <summary>
		/// For internal use
		/// </summary>
		/// <param name="diagEntity">Schema entity for which SQL is being generated</param>
		/// <param name="filter">Filter (MasterDetail) conditions</param>
		/// <param name="status">Data set event status</param>
		/// <param name="command">IDbCommand object to send to database; null, if none has been created yet</param>
		/// <param name="sql">SQL string to send to database; null, if none has been created yet</param>
		internal ExpressGenerateSqlEventArgs(SchemaObjects.TableView diagEntity,
							 FilterConditions filter, DataSetEventStatusEnum status,
							 object command, string sql) : base(diagEntity, filter, status, command, sql) {}


		/// <summary>
		/// For internal use
		/// </summary>
		/// <param name="diagEntity">Schema entity for which SQL is being generated</param>
		/// <param name="filter">Filter (MasterDetail) conditions</param>
		/// <param name="status">Data set event status</param>
		/// <param name="command">IDbCommand object to send to database; null, if none has been created yet</param>
		/// <param name="sql">SQL string to send to database; null, if none has been created yet</param>
		/// <param name="clauseFields">A string containing fields to be selected in the SELECT statement</param>
		/// <param name="clauseFrom">A string containing tables for FROM clause</param>
		/// <param name="clauseWhere">A string containing WHERE clause, or binary relations, if any</param>
		/// <param name="clauseOrderBy">A string containing ORDER BY clause, or sorting order</param>
		internal ExpressGenerateSqlEventArgs(SchemaObjects.TableView diagEntity,
							 FilterConditions filter, DataSetEventStatusEnum status,
							 object command, string sql,
							 string clauseFields, string clauseFrom, string clauseWhere, string clauseOrderBy) : 
							 base(diagEntity, filter, status, command, sql, clauseFields, clauseFrom, clauseWhere, clauseOrderBy) {}

		/// <summary>
		/// Retrieves the name of the table for which the SQL 
		/// statement is being generated.
		/// </summary>
		public string TableName
		{
			// Reads TableView, so it throws if the event was raised without a table view.
			get {return TableView.Name;}
		}

		/// <summary>
		/// Retrieves table schema information for which the SQL 
		/// statement is being generated.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public override C1.Data.SchemaObjects.TableView TableView
		{
			// Overridden only to hide the member from IntelliSense; the value is the base one
			// unchanged.
			get { return base.TableView;}
		}
	}
}
