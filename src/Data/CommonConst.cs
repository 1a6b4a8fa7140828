namespace C1.Data
{
	/// <summary>
	/// Names shared by the schema importer and the identifier helpers.
	/// </summary>
	internal class CommonConst
	{
		internal const string StrAliasPrefix = "Alias";
		internal const string strTables = "Tables";
		internal const string strViews = "Views";
		internal const string strAliases = "Aliases";
		internal const string strTablesOwnedByUser = "Tables owned by user";
		internal const string strTablesAccessedByUser = "Tables accessible by user";
	}
}
