// OLE DB stand-in over ODBC for non-Windows builds: Mono has no OLE DB, so the library is built
// with these System.Data.OleDb types off Windows. Here: OleDbType, OleDbParameter and
// OleDbParameterCollection, plus the type mappings used when parameters are handed to ODBC.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Odbc;
using System.Globalization;

namespace System.Data.OleDb
{
    /// <summary>OLE DB data types; the values are the DBTYPE constants of the OLE DB specification.</summary>
    public enum OleDbType
    {
        Empty = 0, SmallInt = 2, Integer = 3, Single = 4, Double = 5, Currency = 6, Date = 7, BSTR = 8,
        IDispatch = 9, Error = 10, Boolean = 11, Variant = 12, IUnknown = 13, Decimal = 14, TinyInt = 16,
        UnsignedTinyInt = 17, UnsignedSmallInt = 18, UnsignedInt = 19, BigInt = 20, UnsignedBigInt = 21,
        Filetime = 64, Guid = 72, Binary = 128, Char = 129, WChar = 130, Numeric = 131, DBDate = 133,
        DBTime = 134, DBTimeStamp = 135, PropVariant = 138, VarNumeric = 139, VarChar = 200,
        LongVarChar = 201, VarWChar = 202, LongVarWChar = 203, VarBinary = 204, LongVarBinary = 205,
    }

    /// <summary>A command parameter; bound to a '?' marker by position.</summary>
    public sealed class OleDbParameter : DbParameter
    {
        // Pairs OleDbType <-> DbType. The first pair naming a type gives its mapping either way.
        static readonly object[,] TypeMap =
        {
            { OleDbType.VarWChar, DbType.String }, { OleDbType.VarChar, DbType.AnsiString },
            { OleDbType.WChar, DbType.StringFixedLength }, { OleDbType.Char, DbType.AnsiStringFixedLength },
            { OleDbType.VarBinary, DbType.Binary }, { OleDbType.UnsignedTinyInt, DbType.Byte },
            { OleDbType.Boolean, DbType.Boolean }, { OleDbType.Currency, DbType.Currency },
            { OleDbType.DBDate, DbType.Date }, { OleDbType.DBTimeStamp, DbType.DateTime },
            { OleDbType.Decimal, DbType.Decimal }, { OleDbType.Double, DbType.Double },
            { OleDbType.Guid, DbType.Guid }, { OleDbType.SmallInt, DbType.Int16 },
            { OleDbType.Integer, DbType.Int32 }, { OleDbType.BigInt, DbType.Int64 },
            { OleDbType.Variant, DbType.Object }, { OleDbType.TinyInt, DbType.SByte },
            { OleDbType.Single, DbType.Single }, { OleDbType.DBTime, DbType.Time },
            { OleDbType.UnsignedSmallInt, DbType.UInt16 }, { OleDbType.UnsignedInt, DbType.UInt32 },
            { OleDbType.UnsignedBigInt, DbType.UInt64 }, { OleDbType.VarNumeric, DbType.VarNumeric },
            { OleDbType.BSTR, DbType.String }, { OleDbType.LongVarWChar, DbType.String },
            { OleDbType.LongVarChar, DbType.AnsiString }, { OleDbType.Binary, DbType.Binary },
            { OleDbType.LongVarBinary, DbType.Binary }, { OleDbType.Date, DbType.DateTime },
            { OleDbType.Filetime, DbType.DateTime }, { OleDbType.Numeric, DbType.Decimal },
            { OleDbType.Empty, DbType.Object }, { OleDbType.IDispatch, DbType.Object },
            { OleDbType.IUnknown, DbType.Object }, { OleDbType.PropVariant, DbType.Object },
            { OleDbType.Error, DbType.Int32 }, { OleDbType.LongVarWChar, DbType.Xml },
            { OleDbType.DBTimeStamp, DbType.DateTime2 }, { OleDbType.DBTimeStamp, DbType.DateTimeOffset },
        };

        OleDbType _type = OleDbType.VarWChar;
        bool _typeSet;
        object _value;
        string _name = "", _sourceColumn = "";
        ParameterDirection _direction = ParameterDirection.Input;
        DataRowVersion _sourceVersion = DataRowVersion.Current;

        public OleDbParameter() { }
        public OleDbParameter(string name, object value) { ParameterName = name; _value = value; }
        public OleDbParameter(string name, OleDbType dataType) { ParameterName = name; OleDbType = dataType; }
        public OleDbParameter(string name, OleDbType dataType, int size) : this(name, dataType) { Size = size; }
        public OleDbParameter(string name, OleDbType dataType, int size, string sourceColumn)
            : this(name, dataType, size) { SourceColumn = sourceColumn; }

        public OleDbType OleDbType
        {
            // Not set explicitly: inferred from the value, as OLE DB does.
            get { return _typeSet || _value == null || _value is DBNull ? _type : Map<DbType, OleDbType>(Infer(_value)); }
            set { _type = value; _typeSet = true; }
        }
        public override DbType DbType
        {
            get { return Map<OleDbType, DbType>(OleDbType); }
            set { _type = Map<DbType, OleDbType>(value); _typeSet = true; }
        }
        public override void ResetDbType() { _type = OleDbType.VarWChar; _typeSet = false; }
        public override string ParameterName { get { return _name; } set { _name = value ?? ""; } }
        public override object Value { get { return _value; } set { _value = value; } }
        public override ParameterDirection Direction { get { return _direction; } set { _direction = value; } }
        public override bool IsNullable { get; set; }
        public override int Size { get; set; }
        public override byte Precision { get; set; }
        public override byte Scale { get; set; }
        public override string SourceColumn { get { return _sourceColumn; } set { _sourceColumn = value ?? ""; } }
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get { return _sourceVersion; } set { _sourceVersion = value; } }
        public override string ToString() { return _name; }

        static TTo Map<TFrom, TTo>(TFrom from)
        {
            int fromColumn = typeof(TFrom) == typeof(OleDbType) ? 0 : 1;
            for (int i = 0; i < TypeMap.GetLength(0); i++)
                if (TypeMap[i, fromColumn].Equals(from)) return (TTo)TypeMap[i, 1 - fromColumn];
            throw new ArgumentOutOfRangeException("value", from, "Unsupported type.");
        }

        static DbType Infer(object v)
        {
            if (v is Guid) return DbType.Guid;
            if (v is byte[]) return DbType.Binary;
            if (v is TimeSpan) return DbType.Time;
            if (v is DateTimeOffset) return DbType.DateTimeOffset;
            switch (Type.GetTypeCode(v.GetType()))
            {
                case TypeCode.Boolean: return DbType.Boolean;
                case TypeCode.Byte: return DbType.Byte;
                case TypeCode.SByte: return DbType.SByte;
                case TypeCode.Int16: return DbType.Int16;
                case TypeCode.UInt16: return DbType.UInt16;
                case TypeCode.Int32: return DbType.Int32;
                case TypeCode.UInt32: return DbType.UInt32;
                case TypeCode.Int64: return DbType.Int64;
                case TypeCode.UInt64: return DbType.UInt64;
                case TypeCode.Single: return DbType.Single;
                case TypeCode.Double: return DbType.Double;
                case TypeCode.Decimal: return DbType.Decimal;
                case TypeCode.DateTime: return DbType.DateTime;
                case TypeCode.Char: return DbType.StringFixedLength;
                case TypeCode.String: return DbType.String;
                default: return DbType.Object;
            }
        }

        // The ODBC parameter bound at execution: ODBC type from OleDbType, value converted to
        // the CLR type that ODBC type binds (so an int given for a bigint column still binds).
        internal OdbcParameter ToOdbc()
        {
            object v = _value ?? DBNull.Value;
            var p = new OdbcParameter { ParameterName = _name, Direction = _direction, IsNullable = IsNullable };
            if (Size > 0) p.Size = Size;
            if (Precision > 0) p.Precision = Precision;
            if (Scale > 0) p.Scale = Scale;
            OdbcType odbcType; Type clr;
            if (OdbcTypeOf(OleDbType, out odbcType, out clr))
            {
                p.OdbcType = odbcType;
                if (!(v is DBNull) && v.GetType() != clr)
                {
                    try
                    {
                        if (clr == typeof(Guid)) v = new Guid(v.ToString());
                        else if (clr == typeof(TimeSpan)) v = v is DateTime ? ((DateTime)v).TimeOfDay : TimeSpan.Parse(v.ToString(), CultureInfo.InvariantCulture);
                        else if (clr == typeof(DateTime) && v is DateTimeOffset) v = ((DateTimeOffset)v).DateTime;
                        else if (clr != typeof(byte[])) v = Convert.ChangeType(v, clr, CultureInfo.InvariantCulture);
                    }
                    catch (Exception) { /* left as given; the driver reports a mismatch */ }
                }
            }
            p.Value = v;
            return p;
        }

        static bool OdbcTypeOf(OleDbType t, out OdbcType o, out Type clr)
        {
            // Unsigned types bind as wider signed ODBC types here: UnsignedInt as BigInt,
            // UnsignedSmallInt as Int, UnsignedTinyInt as SmallInt and UnsignedBigInt as Numeric.
            // Every character type, the ANSI ones included, binds as NVarChar. A Windows OLE DB
            // provider instead receives each type under its own DBTYPE.
            switch (t)
            {
                case OleDbType.BigInt: case OleDbType.UnsignedInt: o = OdbcType.BigInt; clr = typeof(long); break;
                case OleDbType.Integer: case OleDbType.UnsignedSmallInt: case OleDbType.Error: o = OdbcType.Int; clr = typeof(int); break;
                case OleDbType.SmallInt: case OleDbType.TinyInt: case OleDbType.UnsignedTinyInt: o = OdbcType.SmallInt; clr = typeof(short); break;
                case OleDbType.Boolean: o = OdbcType.Bit; clr = typeof(bool); break;
                case OleDbType.Currency: case OleDbType.Decimal: case OleDbType.Numeric:
                case OleDbType.VarNumeric: case OleDbType.UnsignedBigInt: o = OdbcType.Numeric; clr = typeof(decimal); break;
                case OleDbType.Double: o = OdbcType.Double; clr = typeof(double); break;
                case OleDbType.Single: o = OdbcType.Real; clr = typeof(float); break;
                case OleDbType.Date: case OleDbType.DBTimeStamp: case OleDbType.Filetime: o = OdbcType.DateTime; clr = typeof(DateTime); break;
                case OleDbType.DBDate: o = OdbcType.Date; clr = typeof(DateTime); break;
                case OleDbType.DBTime: o = OdbcType.Time; clr = typeof(TimeSpan); break;
                case OleDbType.Guid: o = OdbcType.UniqueIdentifier; clr = typeof(Guid); break;
                case OleDbType.Binary: case OleDbType.VarBinary: case OleDbType.LongVarBinary: o = OdbcType.VarBinary; clr = typeof(byte[]); break;
                case OleDbType.Char: case OleDbType.VarChar: case OleDbType.LongVarChar: case OleDbType.WChar:
                case OleDbType.VarWChar: case OleDbType.BSTR: case OleDbType.LongVarWChar: o = OdbcType.NVarChar; clr = typeof(string); break;
                default: o = OdbcType.NVarChar; clr = null; return false;  // Variant etc.: ODBC infers from the value
            }
            return true;
        }
    }

    /// <summary>The parameters of an OleDbCommand, in marker order.</summary>
    public sealed class OleDbParameterCollection : DbParameterCollection
    {
        readonly List<OleDbParameter> _items = new List<OleDbParameter>();

        /// <summary>
        /// The typed index setter stores the value without Check, so a null can go in here.
        /// System.Data.OleDb's collection throws ArgumentNullException for a null parameter.
        /// </summary>
        public new OleDbParameter this[int index] { get { return _items[index]; } set { _items[index] = value; } }
        public new OleDbParameter this[string name] { get { return (OleDbParameter)GetParameter(name); } set { SetParameter(name, value); } }
        public OleDbParameter Add(OleDbParameter value) { Add((object)value); return value; }
        public OleDbParameter Add(string name, object value) { return Add(new OleDbParameter(name, value)); }
        public OleDbParameter Add(string name, OleDbType dataType) { return Add(new OleDbParameter(name, dataType)); }

        public override int Add(object value) { _items.Add(Check(value)); return _items.Count - 1; }
        public override void AddRange(Array values) { foreach (object v in values) Add(v); }
        public override void Clear() { _items.Clear(); }
        public override bool Contains(object value) { return IndexOf(value) >= 0; }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)_items).CopyTo(array, index); }
        public override int Count { get { return _items.Count; } }
        public override IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
        public override int IndexOf(object value) { return _items.IndexOf(value as OleDbParameter); }
        public override int IndexOf(string parameterName)
        {
            return _items.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase));
        }
        public override void Insert(int index, object value) { _items.Insert(index, Check(value)); }
        public override bool IsFixedSize { get { return false; } }
        public override bool IsReadOnly { get { return false; } }
        public override bool IsSynchronized { get { return false; } }
        /// <summary>
        /// A parameter that is not in the list is silently ignored here, whereas System.Data.OleDb
        /// throws an ArgumentException.
        /// </summary>
        public override void Remove(object value) { _items.Remove(value as OleDbParameter); }
        public override void RemoveAt(int index) { _items.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { _items.RemoveAt(Find(parameterName)); }
        public override object SyncRoot { get { return ((ICollection)_items).SyncRoot; } }
        protected override DbParameter GetParameter(int index) { return _items[index]; }
        protected override DbParameter GetParameter(string parameterName) { return _items[Find(parameterName)]; }
        protected override void SetParameter(int index, DbParameter value) { _items[index] = Check(value); }
        protected override void SetParameter(string parameterName, DbParameter value) { _items[Find(parameterName)] = Check(value); }

        int Find(string name)
        {
            int i = IndexOf(name);
            if (i < 0) throw new IndexOutOfRangeException("No parameter named '" + name + "'.");
            return i;
        }
        static OleDbParameter Check(object value)
        {
            var p = value as OleDbParameter;
            // Null is refused here with InvalidCastException, where System.Data.OleDb throws
            // ArgumentNullException. This stub also accepts a parameter that another collection
            // already holds, which System.Data.OleDb rejects with ArgumentException.
            if (p == null) throw new InvalidCastException("Only OleDbParameter objects can be added.");
            return p;
        }
    }
}
