/*
 * Holds the captions, error texts and fixed tags shared by the DataExpress components as static
 * readonly strings, so each value is computed once, when the class is first used, and then reused.
 * The user-facing texts go through Localizer.GetString with their English wording as the argument.
 * The names and tags from ExpressTableName on are plain literals and stay the same under any
 * culture.
 */
using C1.Util.Localization;

namespace C1.Data.Express
{
	/// <summary>
	/// Messages, captions and names used by DataExpress components.
	/// </summary>
	internal class ExpressMessages
	{
		internal static readonly string ProductName = Localizer.GetString("VelteNor DataExpress");
		internal static readonly string ProductTitle = Localizer.GetString("VelteNor DataExpress");
		/// <summary>
		/// C1ExpressField.DbTableName throws this when a composite table is given a non-empty name
		/// that matches none of its table views.
		/// </summary>
		internal static readonly string InvalidTableNameMessage = Localizer.GetString("Invalid table name");
		internal static readonly string TableNameNotUniqueMessage = Localizer.GetString("Table name is not unique");
		/// <summary>
		/// Field names are compared case-insensitively with the invariant culture, so a name that
		/// differs from an existing field's name only in case also gets this message.
		/// </summary>
		internal static readonly string FieldNameNotUniqueMessage = Localizer.GetString("Field name is not unique");
		internal static readonly string RelationNameNotUniqueMessage = Localizer.GetString("Relation name is not unique");
		internal static readonly string EmptyTableNameMessage = Localizer.GetString("Please specify non-empty table name");
		internal static readonly string EmptyFieldNameMessage = Localizer.GetString("Please specify non-empty field name");
		/// <summary>
		/// DbFieldName throws this when the name is not found, or when it is a hidden related field
		/// of the chosen composite table view.
		/// </summary>
		internal static readonly string InvalidFieldNameMessage = Localizer.GetString("Invalid field name");
		internal static readonly string InvalidDatabaseTableNameMessage = Localizer.GetString("Invalid database table name");
		internal static readonly string UniqueTableNameMessage = Localizer.GetString("Please enter a unique name for this table");
		internal static readonly string DbTableNameNotSpecifiedMessage = Localizer.GetString("DbTableName property not specified.");
		internal static readonly string TableBelongsToOtherConnectionMessage = Localizer.GetString("C1ExpressTable belongs to a different C1ExpressConnection.");
		internal static readonly string TableNotInCompositeMessage = Localizer.GetString("Table does not belong to the composite table.");
		internal static readonly string TableAlreadyInCompositeMessage = Localizer.GetString("Selected table already exists in this composite table.");
		/// <summary>
		/// C1ExpressFieldCollection raises this from Remove and RemoveAt, before anything is
		/// removed, when IsTheOnlyPrimary reports that the field is the only primary key.
		/// </summary>
		internal static readonly string PrimaryKeyDeleteNotAllowedMessage = Localizer.GetString("Deleting a PrimaryKey field is not allowed.");
		internal static readonly string EditTableTitle = Localizer.GetString("Edit table");
		internal static readonly string SchemaTableMissingMessage = Localizer.GetString("Internal error (normally, you should not see this message): Specified table does not exists in schema.");
		internal static readonly string RetrieveFieldsConfirmMessage = Localizer.GetString("Do you want to retrieve fields (existing fields will be deleted)?");
		internal static readonly string RetrieveFieldsFailedMessage = Localizer.GetString("Could not retrieve fields. Check ConnectionString and DbTableName or SelectCommandText properties.");
		internal static readonly string DataAdapterTypeMessage = Localizer.GetString("C1ExpressTable.DataAdapter must inherit from System.Data.Common.DbDataAdapter.");
		internal static readonly string DataAdapterRequiresSelectMessage = Localizer.GetString("C1ExpressTable.DataAdapter property can be specified only if C1ExpressTable.SelectCommandText is not empty.");
		internal static readonly string ExpressTableName = "ExpressTable";
		internal static readonly string NewRelationName = "NewRelation";
		internal static readonly string CompositeTableLabel = "<Composite...>";
		internal static readonly string CompositeTableTag = "C1_DATAEXPRESS_COMPOSITE";
		/// <summary>
		/// Base name for generated field names: EnsureViewField and OnInsertComplete pass it to
		/// Schema.GetUniqueName both with and without a trailing underscore.
		/// </summary>
		internal static readonly string ExpressFieldPrefix = "ExpressField";
		internal static readonly string SqlTableTag = "C1_SQLTABLE";
		internal static readonly string NoneLabel = "(none)";
	}
}
