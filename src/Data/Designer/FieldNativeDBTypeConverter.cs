/*
 * Turns native database type codes into text of the form Name(code) and back, using an enum type
 * read from the Connection property (public or non-public) of the object being edited. Conversion,
 * parsing and the standard-values list all rely on GetEnumType, so when no connection or enum is
 * found, codes show as ?(code), parsing falls back to plain integers, and the list offers only -1
 * without being exclusive.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Globalization;

using C1.Data.SchemaObjects;

namespace C1.Data.Designer
{
	/// <summary>
	/// Converts native database type codes to and from their names.
	/// </summary>
	public class FieldNativeDBTypeConverter : Int32Converter
	{
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == null)
			{
				throw new ArgumentNullException("destinationType");
			}

			if ((destinationType == typeof(string)) && (value is Int32))
			{
				// -1 is shown as Any(-1) before any enum lookup, so it needs no connection.
				if (value.Equals(-1))
				{
					return "Any(-1)";
				}
				else
				{
					Type enumType = this.GetEnumType(context);
					if (enumType == null)
					{
						return "?(" + value.ToString() + ")";
					}
					else
						return Enum.GetName(enumType, value) + "(" + value.ToString() + ")";
				}
			}

			return base.ConvertTo(context, culture, value, destinationType);
		}
		
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string s = value as string;
			if (s != null)
			{
				s = s.Trim();
				// Text such as "Int(4)" is cut to what lies between the first '(' and the final
				// ')', giving "4"; text without that shape is parsed as an enum member name when
				// an enum type is known.
				int pos = s.IndexOf('(');
				if (pos != -1 && s.Length > 2 && s[s.Length-1] == ')')
					s = s.Substring(pos+1, s.Length-pos-2);
				else
				{
					Type enumType = this.GetEnumType(context);
					if (enumType != null)
						return Enum.Parse(enumType, s);
				}
			}
			return base.ConvertFrom(context, culture, s);
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}
 
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return this.GetEnumType(context) != null;
		}
		
		public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			ArrayList al = new ArrayList();
			al.Add(-1);
			Type enumType = this.GetEnumType(context);
			if (enumType != null)
				al.AddRange(Enum.GetValues(enumType));
			return new TypeConverter.StandardValuesCollection(al);
		}

		private Type GetEnumType(ITypeDescriptorContext context)
		{
			if (context == null || context.Instance == null)
				return null;
			// The public property is tried first, then a non-public instance one.
			System.Reflection.PropertyInfo p = context.Instance.GetType().GetProperty("Connection");
			if (p == null)
				p = context.Instance.GetType().GetProperty("Connection", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance);
			if (p == null)
				return null;
			Connection connection = p.GetValue(context.Instance, null) as Connection;
			if (connection == null)
				return null;

			// Any exception thrown while reading the enum type counts as having no enum type.
			try
			{
				return connection.NativeDBTypeEnum;
			}
			catch
			{
				return null;
			}
		}
	}
}
