using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.Drawing.Design;
using System.Diagnostics.CodeAnalysis;

using C1.Data.SchemaObjects;
using C1.Data.Design;

namespace C1.Data.Designer
{
	/// <summary>
	/// Drop-down editor for selecting a field type.
	/// </summary>
	public abstract class FieldTypeEditorBase : UITypeEditor
	{
        /// <summary>
        /// This holds the service from the most recent EditValue call, which the Click handler
        /// needs in order to close the drop-down.
        /// </summary>
        IWindowsFormsEditorService ewfes = null;

		/// <summary>
		/// Gets a value indicating whether the UITypeEditor supports this 
		/// editor in a modal fashion.
		/// </summary>
		/// <param name="context">A System.ComponentModel.ITypeDescriptorContext 
		/// that can be used to gain additional context information.</param>
		/// <returns>The System.Drawing.Design.UITypeEditorEditStyle enumeration 
		/// value indicating the provided editing style.</returns>
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) 
		{
			// Determine whether the context of the editor.
			if ((context != null) && (context.Instance != null)) 
			{
				// Select the DropDown drop-down editor style.
				return UITypeEditorEditStyle.DropDown;
			}
			// Without a context instance, the base style applies, which means no drop-down is
			// offered.
			return base.GetEditStyle(context);
		}
        
        /// <summary>
        /// Closes the drop-down when an item is clicked.
        /// </summary>
        public void OnListBoxClick(object sender, EventArgs e)
        {
            // This relies on EditValue having set ewfes before the list box exists, since clicks
            // only come from that list.
            ewfes.CloseDropDown();
        }

        /// <summary>
        /// Shows a drop-down list of field types and returns the selected one.
        /// </summary>
		public override Object EditValue(ITypeDescriptorContext context, IServiceProvider provider, Object value) 
		{
            if (context != null && context.Instance != null && provider != null)
            {

                ewfes = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
                if (ewfes != null)
                {
                    ListBox listBox = new ListBox();
                    listBox.Click += new System.EventHandler(this.OnListBoxClick);
                    listBox.BorderStyle = BorderStyle.None;
                    // Items are added in FieldTypes index order, so the list's SelectedIndex maps
                    // straight back through GetTypeNameAt.
                    for (int i = 0; i < Types.Count; i++)
                        listBox.Items.Add(Types.GetTypeNameAt(i));
                    // set the current one selected:
                    int nIndex = Types.GetIndexOf((string)value);
                    if (nIndex > -1)
                        listBox.SelectedIndex = nIndex;
                                    
                    // displays the listbox in dropdown.
                    ewfes.DropDownControl(listBox);
                    // set the return value here
                    object sel = listBox.SelectedItem;
                    // If the drop-down is dismissed with nothing selected, the original value is
                    // returned unchanged.
                    if (sel == null)
                        return value; // don't change
                    else 
                        return Types.GetTypeNameAt(listBox.SelectedIndex);
                }
            }
		
            return value;
		}


		/// <summary>
		/// Subclasses choose which catalogue of field types appears in the list.
		/// </summary>
		protected abstract FieldTypes Types { get; }

	}

    /// <summary>
    /// Drop-down editor for .NET field types.
    /// </summary>
    public class FieldTypeEditor : FieldTypeEditorBase
    {
        protected override FieldTypes Types
        {
            get { return FieldTypes.DotNetFieldTypes; }
        }
    }

}
