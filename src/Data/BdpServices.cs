using System;
using System.Reflection;

namespace C1.Data
{
	/// <summary>
	/// Front for the Borland Data Provider, which is loaded by name when it is installed.
	/// </summary>
	internal class BdpServices
	{
		internal enum BdpParamType
		{
			Input,
			Output,
			InputOutput,
			ReturnValue
		}

		private static bool initialized;
		private static Type bdpConnectionType;
		private static Assembly commonAssembly;

		/// <summary>
		/// Loads the provider's assemblies; both stay null when they are not installed.
		/// </summary>
		internal static void Init()
		{
			if (initialized)
				return;
			initialized = true;
			try
			{
				bdpConnectionType = Assembly.Load("Borland.Data.Provider").GetType("Borland.Data.Provider.BdpConnection");
				commonAssembly = Assembly.Load("Borland.Data.Common");
			}
			catch (System.IO.IOException)
			{
			}
		}

		internal static Type BdpConnectionType {get {Init(); return bdpConnectionType;}}
		internal static Assembly CommonAssembly {get {Init(); return commonAssembly;}}

		internal static BdpParamType ParamTypeFromInt16(short value)
		{
			return (BdpParamType)value;
		}
	}
}
