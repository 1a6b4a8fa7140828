/*
 * Gives design tools static pass-through access to internal members of express tables,
 * connections, relations and relation collections. Each method hands its arguments unchanged to
 * one internal member and returns that member's result, with no checks of its own, so a null
 * argument ends in a NullReferenceException. The private constructor and the all-static members
 * mean the class is used only through its type name, and every public method is hidden from editor
 * member lists.
 */
using C1.Data.Express;

namespace C1.Data.Express.Designers
{
	/// <summary>
	/// This helper class is used by design tools to be able to access internal
	/// members of DataExpress classes without changing their public API.
	/// Do not use it otherwise!
	/// </summary>
	public sealed class C1ExpressDesignTimeHelper
	{
		// prevent class from being instantiated
		private C1ExpressDesignTimeHelper() { }

		/// <summary>
		/// IsCompositeTable is the switch C1ExpressField uses: when true, DbTableName must name one
		/// of the composite's table views and DbFieldName may create a new composite field.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public static bool IsComposite(C1ExpressTable expressTable)
		{
			return expressTable.IsCompositeTable;
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public static bool IsSqlBased(C1ExpressTable expressTable)
		{
			return expressTable.IsSqlTable;
		}

		/// <summary>
		/// The two Schema overloads differ only by argument type, so the table or connection
		/// version is chosen at compile time.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public static C1.Data.SchemaObjects.Schema Schema(C1ExpressTable expressTable)
		{
			return expressTable.Schema;
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public static C1.Data.SchemaObjects.Schema Schema(C1ExpressConnection connection)
		{
			return connection.Schema;
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public static string InternalConnectionString(C1ExpressTable expressTable)
		{
			return expressTable.InternalConnectionString;
		}

		/// <summary>
		/// Despite its name, this forwards the given composite definition to RefreshCompositeTable.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public static void SetCompositeTable(C1ExpressTable expressTable, C1.Data.SchemaObjects.CompositeTable ct)
		{
			expressTable.RefreshCompositeTable(ct);
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public static void RefreshExpressFields(C1ExpressTable expressTable)
		{
			expressTable.RefreshFields();
		}

		/// <summary>
		/// ExpressDataSet.RefreshStructure also calls RefreshDataSet on the owning connection, but
		/// only on its first refresh, when no schema definition is attached yet.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public static void RefreshDataSet(C1ExpressConnection connection)
		{
			connection.RefreshDataSet();
		}
		
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public static System.Collections.ArrayList ExpressTablesArray(C1ExpressConnection expressConnection)
		{
			return expressConnection.ExpressTablesArray;
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public static void RefreshSchemaRelationName(C1ExpressRelation expressRelation)
		{
			expressRelation.RefreshSchemaRelationName();
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public static string ParentTableName(C1ExpressRelation expressRelation)
		{
			return expressRelation.ParentTableName;
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public static string ChildTableName(C1ExpressRelation expressRelation)
		{
			return expressRelation.ChildTableName;
		}

		/// <summary>
		/// Passes the connection and the three names to the relation constructor in the same order.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public static C1ExpressRelation NewC1ExpressRelation(
			C1ExpressConnection conn, string schemaRelName, string parentName, string childName)
		{

			return new C1ExpressRelation(conn, schemaRelName, parentName, childName);
		}
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public static void SetNewlyAdded(C1ExpressRelation expressRelation, bool value)
		{
			expressRelation.NewlyAdded = value;
		}

		/// <summary>
		/// Both indices go straight to the collection's Swap, and any range checking is left to
		/// that method.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public static void Swap(C1ExpressRelationCollection relations, int idx1, int idx2)
		{
			relations.Swap(idx1, idx2);
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public static System.ComponentModel.IComponent OwnDBConnection(C1ExpressConnection expressConnection)
		{
			return expressConnection.DbConnectionComponent;
		}

		/// <summary>
		/// Saving needs only the schema and uses a static serializer on the connection type, while
		/// loading below goes through a connection instance.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public static string SaveExpressSchemaToString(C1.Data.SchemaObjects.Schema schema)
		{
			return C1ExpressConnection.SerializeSchema(schema);
		}


		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public static C1.Data.SchemaObjects.Schema LoadSchemaFromString(C1ExpressConnection expressConnection, string schemaXml)
		{
			return expressConnection.LoadSchemaFromXml(schemaXml);
		}
		
		/// <summary>
		/// Forwards to SetSchema, which attaches an already built schema, such as one from
		/// LoadSchemaFromString, to the connection.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public static void AttachToSchema(C1ExpressConnection expressConnection, C1.Data.SchemaObjects.Schema schema)
		{
			expressConnection.SetSchema(schema);
		}
	}
}
