/*
 * Routes the update and SQL generation hooks of the schema definition to the express connection
 * that owns it, either directly or through an express table. Each override drops the diagram name,
 * hands the rest to a Raise method on that connection and returns that method's status. The owner
 * must therefore resolve to a connection before any hook fires. The object pool is also taken from
 * that connection when it supplies one.
 */
using System;
using System.ComponentModel;
using C1.Data.InternalImpl;
using C1.Data.SchemaObjects;

namespace C1.Data.Express
{
	/// <summary>
	/// Schema definition used internally by DataExpress; forwards update and SQL generation
	/// notifications to the owning express connection.
	/// </summary>
	internal class ExpressSchemaDef : C1SchemaDef
	{
		/// <summary>
		/// ExpressDataSet uses the same key value, and here it is passed to the base constructor
		/// along with the owner.
		/// </summary>
		private const string ComponentKey = "WgGkAWYBqgDWAcMAdQCuAMwA";

		internal ExpressSchemaDef(IComponent owner) : base(ComponentKey, owner)
		{
		}

		protected override DataSetEventStatusEnum OnBeforeUpdate(string diagramName, DiagramSession diagramSession)
		{
			return OwnerConnection.RaiseBeforeUpdate();
		}

		protected override DataSetEventStatusEnum OnAfterUpdate(string diagramName, DiagramSession diagramSession, DataSetEventStatusEnum status, Exception errors)
		{
			return OwnerConnection.RaiseAfterUpdate(status, errors);
		}

		protected override RowEventStatusEnum OnBeforeUpdateRow(DiagramSession diagramSession, string diagramName, C1DataRow row, ref object insertCommand, ref object deleteCommand, ref object updateCommand, ref object selectCommand)
		{
			// The four command objects are passed by ref, so any command the connection assigns
			// flows back to the caller.
			return OwnerConnection.RaiseBeforeUpdateRow(diagramSession, row, ref insertCommand, ref deleteCommand, ref updateCommand, ref selectCommand);
		}

		protected override RowEventStatusEnum OnAfterUpdateRow(DiagramSession diagramSession, string diagramName, C1DataRow row, RowEventStatusEnum status, ref Exception errors, ref SqlResultStatusEnum sqlStatus, object insertCommand, object deleteCommand, object updateCommand, object selectCommand)
		{
			// Here the errors and the SQL status are passed by ref while the commands go by value,
			// so after the row update only the error and the status can be replaced.
			return OwnerConnection.RaiseAfterUpdateRow(diagramSession, row, status, ref errors, ref sqlStatus, insertCommand, deleteCommand, updateCommand, selectCommand);
		}

		protected override DataSetEventStatusEnum OnBeforeGenerateSql(TableView diagEntity, FilterConditions filter, DataSetEventStatusEnum status, ref object command, ref string sql)
		{
			return OwnerConnection.RaiseGenerateSql(diagEntity, filter, status, ref command, ref sql);
		}

		protected override DataSetEventStatusEnum OnAfterGenerateSql(TableView diagEntity, FilterConditions filter, DataSetEventStatusEnum status, ref object command, ref string sql, string clauseFields, string clauseFrom, string clauseWhere, string clauseOrderBy)
		{
			// The after hook also carries the field list, FROM, WHERE and ORDER BY clause strings.
			return OwnerConnection.RaiseGenerateSqlWithCommands(diagEntity, filter, status, ref command, ref sql, clauseFields, clauseFrom, clauseWhere, clauseOrderBy);
		}

		/// <summary>
		/// Returns the express connection that owns this schema definition, directly or through an express table.
		/// </summary>
		internal C1ExpressConnection OwnerConnection
		{
			get
			{
				C1ExpressConnection connection = Owner as C1ExpressConnection;
				if(connection != null) return connection;
				C1ExpressTable table = Owner as C1ExpressTable;
				if(table != null) return table.ExpressConnection;
				return null;
			}
		}

		/// <summary>
		/// Uses the object pool of the owning connection when it has one.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override DiagramSessionPools ObjectPool
		{
			get
			{
				// The connection's pool takes priority: a value stored through the setter is
				// returned only while the connection's ObjectPool is null.
				if(OwnerConnection.ObjectPool != null) return OwnerConnection.ObjectPool;
				return base.ObjectPool;
			}
			set {base.ObjectPool = value;}
		}
	}
}
