/*
 * Holds a POS ID with its fixed request and device ports, matched case-insensitively when ports
 * are assigned.
 */
namespace ZALVOTRA
{
	class POSSystem
	{
		public string POSID = "";
		public int RequestPort = 0;
		public int DevicePort = 0;

		public POSSystem(string posID, int requestPort, int devicePort)
		{
			this.POSID = posID;
			this.RequestPort = requestPort;
			this.DevicePort = devicePort;
		}
	}
}
