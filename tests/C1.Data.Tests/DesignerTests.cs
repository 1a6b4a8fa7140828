using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using C1.Data.Designer;
using C1.Data.Express;
using C1.Data.SchemaObjects;
using Xunit;

namespace C1.Data.Tests
{
	public class DesignerTests
	{
		/// <summary>
		/// A designer context: only Instance and the editor service matter.
		/// </summary>
		class Context : ITypeDescriptorContext
		{
			public object Instance {get; set;}
			public IWindowsFormsEditorService Service;
			public IContainer Container {get {return null;}}
			public PropertyDescriptor PropertyDescriptor {get {return null;}}
			public bool OnComponentChanging() {return true;}
			public void OnComponentChanged() {}
			/// <summary>
			/// Only the editor service is offered; every other service request gets null.
			/// </summary>
			public object GetService(Type type) {return type == typeof(IWindowsFormsEditorService) ? Service : null;}
		}

		/// <summary>
		/// Notes the list it is shown and selects Pick in it (none when Pick is null).
		/// </summary>
		class EditorService : IWindowsFormsEditorService
		{
			public string Pick;
			public string[] Items;
			public object Current;

			public void DropDownControl(Control control)
			{
				ListBox list = (ListBox)control;
				Items = new string[list.Items.Count];
				list.Items.CopyTo(Items, 0);
				Current = list.SelectedItem;
				// A SelectedIndex of -1 stands for closing the list with no choice; the second
				// EditValue call checks the editor's result for that case.
				list.SelectedIndex = Pick == null ? -1 : list.Items.IndexOf(Pick);
			}

			public void CloseDropDown() {}
			public DialogResult ShowDialog(Form dialog) {return DialogResult.None;}
		}

		public DesignerTests()
		{
			Db.Reset();
		}

		[Fact]
		public void NativeDbTypeConverterNamesCodesOfTheFieldsConnection()
		{
			C1ExpressTable table = new C1ExpressTable {ConnectionString = Db.OleDb, DbTableName = "customers"};
			C1ExpressField field = table.Fields["name"];
			Type enumType = field.Connection.NativeDBTypeEnum;
			Assert.Equal("OleDbType", enumType.Name);
			FieldNativeDBTypeConverter converter = new FieldNativeDBTypeConverter();
			Context context = new Context {Instance = field};

			// The name column of customers is VarWChar. The text takes the form of the enum name
			// followed by the code in parentheses.
			Assert.Equal("VarWChar(202)", converter.ConvertTo(context, CultureInfo.InvariantCulture, field.NativeDbType, typeof(string)));
			Assert.Equal(Enum.GetName(enumType, 3) + "(3)", converter.ConvertTo(context, null, 3, typeof(string)));
			// -1 is not an OleDbType value and is shown as Any.
			Assert.Equal("Any(-1)", converter.ConvertTo(context, null, -1, typeof(string)));
			// Without a field as the instance, or with no context at all, the enum is unknown, so
			// the name part becomes ?.
			Assert.Equal("?(202)", converter.ConvertTo(new Context {Instance = new object()}, null, 202, typeof(string)));
			Assert.Equal("?(202)", converter.ConvertTo(null, null, 202, typeof(string)));

			// Parsing trims the text and returns the code as a boxed int. -1 parses even without a
			// context.
			Assert.Equal(202, converter.ConvertFrom(context, null, " VarWChar(202) "));
			Assert.Equal(-1, converter.ConvertFrom(null, null, "Any(-1)"));
			// The bare name needs the field's enum to resolve. Its result goes through
			// Convert.ToInt32, so unlike the two results above it need not be a boxed int.
			Assert.Equal(202, Convert.ToInt32(converter.ConvertFrom(context, null, "VarWChar")));

			TypeConverter.StandardValuesCollection values = converter.GetStandardValues(context);
			// The standard values are -1 first, then every enum value in declaration order.
			// Without a context only one value remains, and the list is no longer exclusive.
			Assert.Equal(Enum.GetValues(enumType).Length + 1, values.Count);
			Assert.Equal(-1, values[0]);
			Assert.Equal(Enum.GetValues(enumType).GetValue(0), values[1]);
			Assert.True(converter.GetStandardValuesExclusive(context));
			Assert.Equal(1, converter.GetStandardValues(null).Count);
			Assert.False(converter.GetStandardValuesExclusive(null));
		}

		[Fact]
		public void FieldTypeEditorDropsDownTheDotNetTypes()
		{
			FieldTypes types = FieldTypes.DotNetFieldTypes;
			FieldTypeEditor editor = new FieldTypeEditor();
			EditorService service = new EditorService {Pick = "System.Int32"};
			Context context = new Context {Instance = new object(), Service = service};

			// context also serves as the service provider, since ITypeDescriptorContext extends
			// IServiceProvider. The list shows the DotNetFieldTypes names in order, with the
			// incoming value selected.
			Assert.Equal("System.Int32", editor.EditValue(context, context, "System.String"));
			Assert.Equal(types.Count, service.Items.Length);
			for (int i = 0; i < types.Count; i++)
				Assert.Equal(types.GetTypeNameAt(i), service.Items[i]);
			Assert.Equal("System.String", service.Current);

			service.Pick = null;
			// With nothing picked, the incoming value comes back unchanged.
			Assert.Equal("System.Decimal", editor.EditValue(context, context, "System.Decimal"));
			Assert.Equal("System.Decimal", service.Current);
		}
	}
}
