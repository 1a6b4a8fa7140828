/*
 * Static helpers that test for missing database values, coerce an object to a target type, map
 * TimeSpan values onto text or numeric DbTypes, and supply default values per type. CoerceValue
 * and NormalizeTimeSpan change their argument in place through ref, and NormalizeTimeSpan uses
 * IsTextDbType and IsNumericDbType to pick the target form. GetDefaultValue builds a new nested
 * DefaultValues instance on each call, so its DateTime default reflects the day of that call.
 */
using System;
using System.Data;
using System.Globalization;
using System.ComponentModel;
namespace C1.Data
{
	/// <summary>
	/// DbValueHelper class provides static methods to check,
	/// convert and default database values.
	/// </summary>
	internal class DbValueHelper
	{
		/// <summary>
		/// Null, DBNull and a zero-length string count as empty; a string of spaces does not.
		/// </summary>
		internal static bool IsNullOrEmpty(object o)
		{
			if (o==null || o==DBNull.Value) return true;
			if (o is string && ((string)o).Length==0) return true;
			return false;
		}

		/// <summary>
		/// Tries each step in turn. Null becomes DBNull. DBNull, and a value already of or derived
		/// from the target type, is kept. TimeSpan targets are handled on their own. Otherwise the
		/// source type's converter is tried, then the target type's converter, then
		/// Convert.ChangeType. If none applies, o is left as it was.
		/// </summary>
		internal static void CoerceValue(ref object o, Type desiredType,
			CultureInfo culture)
		{
			if (o==null)
			{
				o = DBNull.Value;
				return;
			}
			if (o.Equals(DBNull.Value))
				return;
			Type srcType = o.GetType();
			if (srcType==desiredType || srcType.IsSubclassOf(desiredType))
				return;
			if (desiredType==typeof(TimeSpan))
			{
				if (srcType==typeof(string))
				{
					// A parse failure here propagates to the caller, unlike the numeric path
					// below.
					o = TimeSpan.Parse((string)o);
					return;
				}
				try
				{
					// The number is taken as ticks, e.g. 10000000 becomes one second; if the
					// conversion throws, o keeps its original value.
					o = TimeSpan.FromTicks(Convert.ToInt64(o,CultureInfo.InvariantCulture));
				}
				catch
				{
				}
				return;
			}
			TypeConverter tc = TypeDescriptor.GetConverter(srcType);
			if (tc!=null && tc.CanConvertTo(desiredType))
			{
				// The culture is passed through, so formatting and parsing follow it, e.g. the
				// decimal separator when a number is converted to string.
				o = tc.ConvertTo(null,culture,o,desiredType);
				return;
			}
			tc = TypeDescriptor.GetConverter(desiredType);
			if (tc!=null && tc.CanConvertFrom(srcType))
			{
				o = tc.ConvertFrom(null,culture,o);
				return;
			}
			if (o is IConvertible)
				o = Convert.ChangeType(o,desiredType,culture);
		}

		/// <summary>
		/// Only a boxed TimeSpan is changed. Text DbTypes get its ToString form (one and a half
		/// hours becomes "01:30:00"), numeric DbTypes get its tick count as a long, and any other
		/// DbType keeps the TimeSpan.
		/// </summary>
		internal static void NormalizeTimeSpan(ref object value, DbType valueType)
		{
			if (value==null) return;
			if (value.GetType()==typeof(TimeSpan))
			{
				if (IsTextDbType(valueType))
					value = value.ToString();
				else if (IsNumericDbType(valueType))
					value = ((TimeSpan)value).Ticks;
			}
		}
		internal static bool IsTextDbType(DbType valueType)
		{
			switch (valueType)
			{
				case System.Data.DbType.AnsiString:
				case System.Data.DbType.String:
				case System.Data.DbType.AnsiStringFixedLength:
				case System.Data.DbType.StringFixedLength:
					return true;
				default:
					return false;
			}
		}
		internal static bool IsNumericDbType(DbType valueType)
		{
			switch (valueType)
			{
				case System.Data.DbType.Decimal:
				case System.Data.DbType.Double:
				case System.Data.DbType.Int16:
				case System.Data.DbType.Int32:
				case System.Data.DbType.Int64:
				case System.Data.DbType.Single:
				case System.Data.DbType.UInt16:
				case System.Data.DbType.UInt32:
				case System.Data.DbType.UInt64:
				case System.Data.DbType.VarNumeric:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Guid and TimeSpan report TypeCode.Object, so they are singled out; other object types,
		/// including nullable types, get DBNull, and type codes with no case, such as DBNull or
		/// Empty, fall through to null.
		/// </summary>
		internal static object GetDefaultValue(Type type)
		{
			TypeCode typeCode = Type.GetTypeCode(type);
			switch (typeCode)
			{
				case TypeCode.Boolean:
					return new DefaultValues().DefaultBool;
				case TypeCode.Byte:
					return new DefaultValues().DefaultByte;
				case TypeCode.Char:
					return new DefaultValues().DefaultChar;
				case TypeCode.DateTime:
					return new DefaultValues().DefaultDateTime;
				case TypeCode.Decimal:
					return new DefaultValues().DefaultDecimal;
				case TypeCode.Double:
					return new DefaultValues().DefaultDouble;
				case TypeCode.Int16:
					return new DefaultValues().DefaultShort;
				case TypeCode.Int32:
					return new DefaultValues().DefaultInt;
				case TypeCode.Int64:
					return new DefaultValues().DefaultLong;
				case TypeCode.Object:
					if (type == typeof(Guid))
						return Guid.Empty;
					if (type == typeof(TimeSpan))
						return TimeSpan.Zero;
					return DBNull.Value;
				case TypeCode.String:
					return new DefaultValues().DefaultString;
				case TypeCode.SByte:
					return new DefaultValues().DefaultSByte;
				case TypeCode.Single:
					return new DefaultValues().DefaultFloat;
				case TypeCode.UInt16:
					return new DefaultValues().DefaultUShort;
				case TypeCode.UInt32:
					return new DefaultValues().DefaultUInt;
				case TypeCode.UInt64:
					return new DefaultValues().DefaultULong;
			}
			return null;
		}

		private class DefaultValues
		{
			internal bool DefaultBool = false;
			internal byte DefaultByte = 0;
			internal char DefaultChar = '\0';
			/// <summary>
			/// This is evaluated when each instance is created, so it gives midnight of the current
			/// local day at the time of the GetDefaultValue call.
			/// </summary>
			internal DateTime DefaultDateTime = DateTime.Today;
			internal decimal DefaultDecimal = 0;
			internal double DefaultDouble = 0;
			internal Int16 DefaultShort = 0;
			internal Int32 DefaultInt = 0;
			internal Int64 DefaultLong = 0;
			internal sbyte DefaultSByte = 0;
			internal Single DefaultFloat = 0;
			internal string DefaultString = "";
			internal UInt16 DefaultUShort = 0;
			internal UInt32 DefaultUInt = 0;
			internal UInt64 DefaultULong = 0;
		}
	}
}
