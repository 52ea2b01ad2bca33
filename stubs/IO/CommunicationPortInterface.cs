// Stands in for the maker's IO library (replacement written for this project): the kinds and makers of communication interfaces.
namespace Selvinex.IO
{
	/// <summary>
	/// The kind of a communication interface; the names are written into a port's text.
	/// </summary>
	public enum CommunicationPortInterfaceType
	{
		CAN,
		Ethernet,
		Modbus,
		PROFINET,
		EtherNetIP,
		EtherCAT,
		IOLink
	}


	/// <summary>
	/// The maker of a communication interface or of its driver; the names are written into a
	/// port's text.
	/// </summary>
	public enum CommunicationPortInterfaceVendor
	{
		Generic,
		RTU,
		SELVINEX,
		ESD,
		Vector,
		PEAK,
		IXXAT,
		IXXATSimply,
		Softing,
		Hilscher,
		TMG
	}
}
