/*
 * Keeps a schema, a diagram session pool and an initializing flag, and gives the data set hooks it
 * calls before and after SQL generation, a whole update and each row's update. Each internal Raise
 * method only forwards its arguments to the matching protected virtual On method, so a subclass
 * changes behaviour by overriding the On methods alone. Without overrides, the before-update hooks
 * for the data set and for a row return NotImplemented. The after hooks and both SQL hooks hand
 * back the status they were given.
 */
using System;
using System.ComponentModel;
using C1.Data.InternalImpl;
using C1.Data.SchemaObjects;

namespace C1.Data
{
	/// <summary>
	/// Holds the schema a data set works on; the data set asks it before and after it generates
	/// SQL and updates the database, and subclasses answer.
	/// </summary>
	public class C1SchemaDef : Component, ISupportInitialize
	{
		private string componentKey;
		private IComponent owner;
		private Schema schema;
		private DiagramSessionPools objectPool;
		private bool initializing;

		/// <summary>
		/// Only subclasses and this assembly can construct it. Both arguments are stored as given,
		/// with no null check.
		/// </summary>
		protected internal C1SchemaDef(string componentKey, IComponent owner)
		{
			this.componentKey = componentKey;
			this.owner = owner;
		}

		protected object Owner {get {return owner;}}
		internal Schema Schema {get {return schema;}}
		internal bool Initializing {get {return initializing;}}

		/// <summary>
		/// Replaces the schema without any check, so passing null makes the Schema property read
		/// null afterwards.
		/// </summary>
		public void SetSchema(Schema schema)
		{
			this.schema = schema;
		}

		public void BeginInit()
		{
			initializing = true;
		}

		/// <summary>
		/// BeginInit calls are not counted, so a single EndInit clears the flag however many
		/// BeginInit calls came before it.
		/// </summary>
		public void EndInit()
		{
			initializing = false;
		}

		/// <summary>
		/// The pool the data set takes its diagram session from.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual DiagramSessionPools ObjectPool
		{
			get {return objectPool;}
			set {objectPool = value;}
		}

		// The data set reaches the protected hooks through these.
		internal DataSetEventStatusEnum RaiseBeforeUpdate(string diagramName, DiagramSession session) {return OnBeforeUpdate(diagramName, session);}
		internal DataSetEventStatusEnum RaiseAfterUpdate(string diagramName, DiagramSession session, DataSetEventStatusEnum status, Exception errors) {return OnAfterUpdate(diagramName, session, status, errors);}
		/// <summary>
		/// The four commands are passed by ref, so any command an override assigns reaches the
		/// caller in place of the one it passed in.
		/// </summary>
		internal RowEventStatusEnum RaiseBeforeUpdateRow(DiagramSession session, string diagramName, C1DataRow row, ref object insertCommand, ref object deleteCommand, ref object updateCommand, ref object selectCommand)
		{
			return OnBeforeUpdateRow(session, diagramName, row, ref insertCommand, ref deleteCommand, ref updateCommand, ref selectCommand);
		}
		internal RowEventStatusEnum RaiseAfterUpdateRow(DiagramSession session, string diagramName, C1DataRow row, RowEventStatusEnum status, ref Exception errors, ref SqlResultStatusEnum sqlStatus, object insertCommand, object deleteCommand, object updateCommand, object selectCommand)
		{
			return OnAfterUpdateRow(session, diagramName, row, status, ref errors, ref sqlStatus, insertCommand, deleteCommand, updateCommand, selectCommand);
		}
		internal DataSetEventStatusEnum RaiseBeforeGenerateSql(TableView view, FilterConditions filter, DataSetEventStatusEnum status, ref object command, ref string sql)
		{
			return OnBeforeGenerateSql(view, filter, status, ref command, ref sql);
		}
		internal DataSetEventStatusEnum RaiseAfterGenerateSql(TableView view, FilterConditions filter, DataSetEventStatusEnum status, ref object command, ref string sql, string clauseFields, string clauseFrom, string clauseWhere, string clauseOrderBy)
		{
			return OnAfterGenerateSql(view, filter, status, ref command, ref sql, clauseFields, clauseFrom, clauseWhere, clauseOrderBy);
		}

		protected virtual DataSetEventStatusEnum OnBeforeUpdate(string diagramName, DiagramSession diagramSession)
		{
			return DataSetEventStatusEnum.NotImplemented;
		}

		protected virtual DataSetEventStatusEnum OnAfterUpdate(string diagramName, DiagramSession diagramSession, DataSetEventStatusEnum status, Exception errors)
		{
			// The default ignores errors and returns the incoming status. The outcome of the
			// update therefore stays as the data set reported it.
			return status;
		}

		protected virtual RowEventStatusEnum OnBeforeUpdateRow(DiagramSession diagramSession, string diagramName, C1DataRow row, ref object insertCommand, ref object deleteCommand, ref object updateCommand, ref object selectCommand)
		{
			return RowEventStatusEnum.NotImplemented;
		}

		protected virtual RowEventStatusEnum OnAfterUpdateRow(DiagramSession diagramSession, string diagramName, C1DataRow row, RowEventStatusEnum status, ref Exception errors, ref SqlResultStatusEnum sqlStatus, object insertCommand, object deleteCommand, object updateCommand, object selectCommand)
		{
			return status;
		}

		protected virtual DataSetEventStatusEnum OnBeforeGenerateSql(TableView diagEntity, FilterConditions filter, DataSetEventStatusEnum status, ref object command, ref string sql)
		{
			// The default returns status and leaves command and sql untouched, so the caller's
			// generated SQL comes back through the ref arguments unchanged.
			return status;
		}

		protected virtual DataSetEventStatusEnum OnAfterGenerateSql(TableView diagEntity, FilterConditions filter, DataSetEventStatusEnum status, ref object command, ref string sql, string clauseFields, string clauseFrom, string clauseWhere, string clauseOrderBy)
		{
			return status;
		}
	}
}
