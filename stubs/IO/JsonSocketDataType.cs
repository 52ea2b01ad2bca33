// Stands in for the maker's IO library (replacement written for this project): the data types of module parameters.
namespace Selvinex.IO
{
	/// <summary>
	/// The data type of a parameter element.
	/// </summary>
	public enum JsonSocketDataType
	{
		INVALID,
		ENUM,
		STRING,
		BOOL,
		UINT8,
		UINT16,
		UINT32,
		INT16,
		INT32,
		FLOAT,
		BYTES
	}
}
