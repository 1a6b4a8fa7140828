using C1.Data.SchemaObjects;

namespace C1.Data.Design
{
	/// <summary>
	/// What design tools read of an express table.
	/// </summary>
	public interface IExpressTable
	{
		string InternalConnectionString {get;}
		ConnectionTypeEnum ConnectionType {get;}
		CommandTypeEnum CommandType {get;}
	}
}
