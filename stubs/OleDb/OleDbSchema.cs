// OLE DB stand-in over ODBC for non-Windows builds: Mono has no OLE DB, so the library is built
// with these System.Data.OleDb types off Windows. Here: OleDbSchemaGuid and
// OleDbConnection.GetOleDbSchemaTable, whose rowsets are computed by INFORMATION_SCHEMA and
// pg_catalog queries on PostgreSQL, limited to the user schemas.
using System.Data.Odbc;
using System.Globalization;
using System.Text;

namespace System.Data.OleDb
{
    /// <summary>The schema rowsets answered by GetOleDbSchemaTable (OLE DB DBSCHEMA_* GUIDs).</summary>
    public sealed class OleDbSchemaGuid
    {
        /// <summary>
        /// This OleDbSchemaGuid holds only six fields; System.Data.OleDb's class has many more,
        /// such as Catalogs, Schemata, Indexes and Views.
        /// </summary>
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
        public static readonly Guid Columns = new Guid("c8b52214-5cf3-11ce-ade5-00aa0044773d");
        public static readonly Guid Primary_Keys = new Guid("c8b5224a-5cf3-11ce-ade5-00aa0044773d");
        public static readonly Guid Foreign_Keys = new Guid("c8b522c4-5cf3-11ce-ade5-00aa0044773d");
        public static readonly Guid Procedures = new Guid("c8b52224-5cf3-11ce-ade5-00aa0044773d");
        public static readonly Guid Procedure_Parameters = new Guid("c8b522b8-5cf3-11ce-ade5-00aa0044773d");
    }

    public sealed partial class OleDbConnection
    {
        static string UserSchema(string column)
        {
            return column + " NOT IN ('pg_catalog', 'information_schema') AND left(" + column + ", 3) <> 'pg_'";
        }

        // PostgreSQL type name (as INFORMATION_SCHEMA spells it) -> OleDbType; others are VarWChar.
        static string TypeOf(string column)
        {
            object[,] map =
            {
                { "integer", OleDbType.Integer }, { "smallint", OleDbType.SmallInt }, { "bigint", OleDbType.BigInt },
                { "numeric", OleDbType.Numeric }, { "real", OleDbType.Single }, { "double precision", OleDbType.Double },
                { "boolean", OleDbType.Boolean }, { "character varying", OleDbType.VarWChar },
                { "character", OleDbType.WChar }, { "text", OleDbType.LongVarWChar }, { "date", OleDbType.DBDate },
                { "time without time zone", OleDbType.DBTime }, { "time with time zone", OleDbType.DBTime },
                { "timestamp without time zone", OleDbType.DBTimeStamp },
                { "timestamp with time zone", OleDbType.DBTimeStamp }, { "bytea", OleDbType.LongVarBinary },
                { "uuid", OleDbType.Guid }, { "money", OleDbType.Currency },
            };
            var sb = new StringBuilder("CASE ").Append(column);
            for (int i = 0; i < map.GetLength(0); i++) sb.AppendFormat(" WHEN '{0}' THEN {1:d}", map[i, 0], map[i, 1]);
            return sb.AppendFormat(" ELSE {0:d} END", OleDbType.VarWChar).ToString();
        }

        // Per rowset: the query (output columns named as the rowset's), the restriction columns
        // in OLE DB order, and the sort order.
        static string[] Rowset(Guid schema)
        {
            // Each rowset has only the columns selected here. The OLE DB TABLES rowset also
            // carries TABLE_GUID, DESCRIPTION, TABLE_PROPID, DATE_CREATED and DATE_MODIFIED.
            if (schema == OleDbSchemaGuid.Tables) return new[] {
                "SELECT table_catalog::varchar AS \"TABLE_CATALOG\", table_schema::varchar AS \"TABLE_SCHEMA\", " +
                "table_name::varchar AS \"TABLE_NAME\", CASE table_type WHEN 'VIEW' THEN 'VIEW' ELSE 'TABLE' END::varchar AS \"TABLE_TYPE\" " +
                "FROM information_schema.tables WHERE " + UserSchema("table_schema"),
                "TABLE_CATALOG,TABLE_SCHEMA,TABLE_NAME,TABLE_TYPE", "TABLE_TYPE,TABLE_SCHEMA,TABLE_NAME" };
            // The OLE DB COLUMNS rowset also has COLUMN_GUID, COLUMN_PROPID, COLUMN_HASDEFAULT,
            // TYPE_GUID, CHARACTER_OCTET_LENGTH, DATETIME_PRECISION and the character set,
            // collation, domain and DESCRIPTION columns, none of which appear here.
            if (schema == OleDbSchemaGuid.Columns) return new[] {
                "SELECT table_catalog::varchar AS \"TABLE_CATALOG\", table_schema::varchar AS \"TABLE_SCHEMA\", " +
                "table_name::varchar AS \"TABLE_NAME\", column_name::varchar AS \"COLUMN_NAME\", " +
                "ordinal_position::int AS \"ORDINAL_POSITION\", column_default::varchar AS \"COLUMN_DEFAULT\", " +
                // identity/serial: ISROWID (0x100) and no write bit; else WRITEUNKNOWN (0x8) when
                // writable; ISNULLABLE (0x20) when nullable
                "CASE WHEN is_identity = 'YES' OR column_default LIKE 'nextval(%' THEN 256 " +
                "WHEN is_updatable = 'YES' AND is_generated <> 'ALWAYS' THEN 8 ELSE 0 END + " +
                "CASE WHEN is_nullable = 'YES' THEN 32 ELSE 0 END AS \"COLUMN_FLAGS\", " +
                "CASE WHEN is_nullable = 'YES' THEN 1 ELSE 0 END AS \"IS_NULLABLE\", " +
                TypeOf("data_type") + " AS \"DATA_TYPE\", character_maximum_length::int AS \"CHARACTER_MAXIMUM_LENGTH\", " +
                "CASE WHEN data_type = 'numeric' THEN numeric_precision::int END AS \"NUMERIC_PRECISION\", " +
                "CASE WHEN data_type = 'numeric' THEN numeric_scale::int END AS \"NUMERIC_SCALE\" " +
                "FROM information_schema.columns WHERE " + UserSchema("table_schema"),
                "TABLE_CATALOG,TABLE_SCHEMA,TABLE_NAME,COLUMN_NAME", "TABLE_SCHEMA,TABLE_NAME,ORDINAL_POSITION" };
            // Keys come from pg_constraint: constraint names are unique only per table, which
            // makes the INFORMATION_SCHEMA key views ambiguous; columns pair by key position.
            if (schema == OleDbSchemaGuid.Primary_Keys) return new[] {
                "SELECT current_database()::varchar AS \"TABLE_CATALOG\", n.nspname::varchar AS \"TABLE_SCHEMA\", " +
                "c.relname::varchar AS \"TABLE_NAME\", a.attname::varchar AS \"COLUMN_NAME\", k.ord::int AS \"ORDINAL\", " +
                "con.conname::varchar AS \"PK_NAME\" FROM pg_constraint con " +
                "JOIN pg_class c ON c.oid = con.conrelid JOIN pg_namespace n ON n.oid = c.relnamespace " +
                "CROSS JOIN LATERAL unnest(con.conkey) WITH ORDINALITY AS k(att, ord) " +
                "JOIN pg_attribute a ON a.attrelid = c.oid AND a.attnum = k.att " +
                "WHERE con.contype = 'p' AND " + UserSchema("n.nspname"),
                "TABLE_CATALOG,TABLE_SCHEMA,TABLE_NAME", "TABLE_SCHEMA,TABLE_NAME,ORDINAL" };
            // The OLE DB FOREIGN_KEYS rowset also has UPDATE_RULE, DELETE_RULE, PK_NAME,
            // DEFERRABILITY and the column GUID and PROPID columns, all absent here.
            if (schema == OleDbSchemaGuid.Foreign_Keys) return new[] {
                "SELECT current_database()::varchar AS \"PK_TABLE_CATALOG\", pn.nspname::varchar AS \"PK_TABLE_SCHEMA\", " +
                "pc.relname::varchar AS \"PK_TABLE_NAME\", pa.attname::varchar AS \"PK_COLUMN_NAME\", " +
                "current_database()::varchar AS \"FK_TABLE_CATALOG\", fn.nspname::varchar AS \"FK_TABLE_SCHEMA\", " +
                "fc.relname::varchar AS \"FK_TABLE_NAME\", fa.attname::varchar AS \"FK_COLUMN_NAME\", " +
                "k.ord::int AS \"ORDINAL\", con.conname::varchar AS \"FK_NAME\" FROM pg_constraint con " +
                "CROSS JOIN LATERAL unnest(con.conkey, con.confkey) WITH ORDINALITY AS k(fatt, patt, ord) " +
                "JOIN pg_class fc ON fc.oid = con.conrelid JOIN pg_namespace fn ON fn.oid = fc.relnamespace " +
                "JOIN pg_class pc ON pc.oid = con.confrelid JOIN pg_namespace pn ON pn.oid = pc.relnamespace " +
                "JOIN pg_attribute fa ON fa.attrelid = fc.oid AND fa.attnum = k.fatt " +
                "JOIN pg_attribute pa ON pa.attrelid = pc.oid AND pa.attnum = k.patt " +
                "WHERE con.contype = 'f' AND " + UserSchema("fn.nspname") + " AND " + UserSchema("pn.nspname"),
                "PK_TABLE_CATALOG,PK_TABLE_SCHEMA,PK_TABLE_NAME,FK_TABLE_CATALOG,FK_TABLE_SCHEMA,FK_TABLE_NAME",
                "FK_TABLE_SCHEMA,FK_TABLE_NAME,FK_NAME,ORDINAL" };
            // Procedures are the functions of the user schemas (trigger functions left out);
            // PROCEDURE_TYPE 3 is DB_PT_FUNCTION.
            string functions = "FROM information_schema.routines r {0}WHERE r.routine_type = 'FUNCTION' " +
                "AND r.data_type NOT IN ('trigger', 'event_trigger') AND " + UserSchema("r.routine_schema");
            string names = "SELECT {0}r.routine_catalog::varchar AS \"PROCEDURE_CATALOG\", r.routine_schema::varchar AS \"PROCEDURE_SCHEMA\", " +
                "r.routine_name::varchar AS \"PROCEDURE_NAME\"";
            // The OLE DB PROCEDURES rowset also has PROCEDURE_DEFINITION, DESCRIPTION,
            // DATE_CREATED and DATE_MODIFIED, all absent here.
            if (schema == OleDbSchemaGuid.Procedures) return new[] {
                string.Format(names, "DISTINCT ") + ", 3 AS \"PROCEDURE_TYPE\" " + string.Format(functions, ""),
                "PROCEDURE_CATALOG,PROCEDURE_SCHEMA,PROCEDURE_NAME,PROCEDURE_TYPE", "PROCEDURE_SCHEMA,PROCEDURE_NAME" };
            if (schema == OleDbSchemaGuid.Procedure_Parameters) return new[] {
                string.Format(names, "") + ", p.parameter_name::varchar AS \"PARAMETER_NAME\", " +
                "p.ordinal_position::int AS \"ORDINAL_POSITION\", " +
                "CASE p.parameter_mode WHEN 'IN' THEN 1 WHEN 'INOUT' THEN 2 ELSE 3 END AS \"PARAMETER_TYPE\", " +
                TypeOf("p.data_type") + " AS \"DATA_TYPE\", p.character_maximum_length::int AS \"CHARACTER_MAXIMUM_LENGTH\" " +
                string.Format(functions, "JOIN information_schema.parameters p ON p.specific_schema = r.specific_schema " +
                    "AND p.specific_name = r.specific_name "),
                "PROCEDURE_CATALOG,PROCEDURE_SCHEMA,PROCEDURE_NAME,PARAMETER_NAME",
                "PROCEDURE_SCHEMA,PROCEDURE_NAME,ORDINAL_POSITION" };
            throw new ArgumentException("The schema rowset " + schema + " is not supported.", "schema");
        }

        /// <summary>
        /// Returns the rowset named by schema (an OleDbSchemaGuid field); restrictions are matched
        /// in OLE DB order, null entries leaving that column unrestricted.
        /// </summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            string[] rowset = Rowset(schema);
            string[] restrictionColumns = rowset[1].Split(',');
            if (restrictions != null && restrictions.Length > restrictionColumns.Length)
                throw new ArgumentException("Too many restrictions for the schema rowset.", "restrictions");
            using (OdbcCommand cmd = NewOdbcCommand(null, null))
            {
                var sql = new StringBuilder("SELECT * FROM (").Append(rowset[0]).Append(") AS r WHERE 1 = 1");
                for (int i = 0; restrictions != null && i < restrictions.Length; i++)
                {
                    if (restrictions[i] == null || restrictions[i] is DBNull) continue;
                    sql.Append(" AND \"").Append(restrictionColumns[i]).Append("\" = ?");
                    cmd.Parameters.Add(new OdbcParameter("p" + i, restrictions[i]));
                }
                cmd.CommandText = sql.Append(" ORDER BY \"").Append(rowset[2].Replace(",", "\", \"")).Append('"').ToString();
                var table = new DataTable(RowsetName(schema)) { Locale = CultureInfo.InvariantCulture };
                using (OdbcDataReader reader = cmd.ExecuteReader())
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        string name = reader.GetName(i);
                        table.Columns.Add(name, name == "IS_NULLABLE" ? typeof(bool)
                            : name.EndsWith("NAME") || name.EndsWith("CATALOG") || name.EndsWith("SCHEMA")
                              || name == "TABLE_TYPE" || name == "COLUMN_DEFAULT" ? typeof(string) : typeof(int));
                    }
                    var values = new object[reader.FieldCount];
                    while (reader.Read())
                    {
                        for (int i = 0; i < values.Length; i++)
                        {
                            object v = reader.GetValue(i);
                            values[i] = v is DBNull ? v : Convert.ChangeType(v, table.Columns[i].DataType, CultureInfo.InvariantCulture);
                        }
                        table.Rows.Add(values);
                    }
                }
                return table;
            }
        }

        static string RowsetName(Guid schema)
        {
            foreach (var f in typeof(OleDbSchemaGuid).GetFields())
                if (schema.Equals(f.GetValue(null))) return f.Name;
            return "";
        }
    }
}
