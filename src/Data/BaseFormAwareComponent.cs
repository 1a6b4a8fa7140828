using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace C1.Data
{
	/// <summary>
	/// A component that binds its data through a BindingContext of its own.
	/// </summary>
	public class BaseFormAwareComponent : Component
	{
		private BindingContext bindingContext;

		/// <summary>
		/// The binding context, created on first use.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public BindingContext BindingContext
		{
			get
			{
				if (bindingContext == null)
				{
					bindingContext = new BindingContext();
					OnBindingContextChanged(this, EventArgs.Empty);
				}
				return bindingContext;
			}
		}

		/// <summary>
		/// Called when the component gets its binding context.
		/// </summary>
		protected virtual void OnBindingContextChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Shows the product, its version and the licence state.
		/// </summary>
		public virtual void ShowAboutBox()
		{
			C1.Win.ProviderInfo.ShowAboutBox(this);
		}
	}
}
