using System;

namespace C1.Data
{
	/// <summary>
	/// An error of the data components.
	/// </summary>
	public class C1DataException : Exception
	{
		public C1DataException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// Marks a property that holds schema definition data for designer serialization.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class SchemaDefPropertyAttribute : Attribute
	{
	}
}
