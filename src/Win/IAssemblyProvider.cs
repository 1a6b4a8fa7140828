/*
 * Contract for a source that supplies an Assembly on request.
 */
using System.Reflection;

namespace C1.Win
{
	internal interface IAssemblyProvider
	{
		Assembly GetAssembly();
	}
}
