using System;

namespace C1.Data.Designer.Common
{
	/// <summary>
	/// Enum FindCriteria
	/// </summary>
	public enum FindCriteria
	{
		/// <summary>
		/// Set to 0
		/// </summary>
		ImageIndex = 0,
	}
}
