using System.ComponentModel;

namespace C1.Data.Express
{
	/// <summary>
	/// Data set used internally by DataExpress connections and tables.
	/// </summary>
	internal class ExpressDataSet : C1DataSet
	{
		/// <summary>
		/// Passed to the base data set constructor; ExpressSchemaDef passes the same value.
		/// </summary>
		private const string ComponentKey = "WgGkAWYBqgDWAcMAdQCuAMwA";

		internal ExpressDataSet(IComponent owner) : base(ComponentKey, owner)
		{
		}

		protected override void RefreshStructure()
		{
			// Must be sampled before SetSchema, which assigns the schema definition and makes this
			// test always false afterwards.
			bool firstRefresh = SchemaDefComp == null;
			// The connection's schema has to be attached before the base refresh builds the
			// structure from it.
			SetSchema(OwnerConnection.Schema);
			base.RefreshStructure();
			// Only on the first refresh is the connection told to rebuild its data set; later
			// refreshes skip it.
			if(firstRefresh) OwnerConnection.RefreshDataSet();
		}

		/// <summary>
		/// Returns the express connection that owns this data set, directly or through an express table.
		/// </summary>
		internal C1ExpressConnection OwnerConnection
		{
			get
			{
				// The owner may be the connection itself or a table; anything else yields null.
				C1ExpressConnection connection = Owner as C1ExpressConnection;
				if(connection != null) return connection;
				C1ExpressTable table = Owner as C1ExpressTable;
				if(table != null) return table.ExpressConnection;
				return null;
			}
		}

		internal bool AppInfoEnabled
		{
			get {return WAppInfoEnabled;}
			set {WAppInfoEnabled = value;}
		}
	}
}
