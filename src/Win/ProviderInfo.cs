using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using C1.Util.Localization;

namespace C1.Win
{
	/// <summary>
	/// Licence provider of the components. No key exists, so every component runs unlicensed, in
	/// its evaluation state.
	/// </summary>
	internal sealed class ProviderInfo : LicenseProvider
	{
		internal const string State = "Unlicensed (evaluation)";

		/// <summary>
		/// Result of Validate.
		/// </summary>
		internal sealed class LicenseInfo
		{
			public bool Valid { get { return false; } }
			public bool NeedWatermark { get { return true; } }
		}

		/// <summary>
		/// The licence handed to components: it only reports the evaluation state.
		/// </summary>
		private sealed class UnlicensedLicense : License
		{
			public override string LicenseKey { get { return State; } }
			public override void Dispose() { }
		}

		/// <summary>
		/// Always reports not valid and a watermark needed.
		/// </summary>
		internal static LicenseInfo Validate(Type type, object instance)
		{
			return new LicenseInfo();
		}

		/// <summary>
		/// Hands back the unlicensed licence; never throws.
		/// </summary>
		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
		{
			return new UnlicensedLicense();
		}

		/// <summary>
		/// Shows the product title, the assembly version and the licence state.
		/// </summary>
		internal static void ShowAboutBox(object component)
		{
			IAssemblyProvider provider = component as IAssemblyProvider;
			Assembly assembly = provider != null ? provider.GetAssembly() : null;
			if (assembly == null)
			{
				assembly = component != null ? component.GetType().Assembly : typeof(ProviderInfo).Assembly;
			}
			string title = Localizer.GetString("VelteNor DataExpress");
			MessageBox.Show(title + Environment.NewLine + "Version " + assembly.GetName().Version + Environment.NewLine + State, title);
		}
	}
}
