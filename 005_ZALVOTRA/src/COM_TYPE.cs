namespace ZALVOTRA
{
	/// <summary>
	/// Connection type of the terminal, passed to flxSetConfiguration as its number.
	/// </summary>
	enum COM_TYPE
	{
		RS232_COMM = 1,
		ETHERNET_COMM = 2
	}
}
