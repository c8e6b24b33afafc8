using System.Collections.Generic;
using System;

namespace ZALVOTRA
{
	/// <summary>
	/// Keeps the running terminals and gives each one a request port and a device port.
	/// </summary>
	static class TerminalManager
	{
		public static List<Terminal> termList = new List<Terminal>();

		public static int DynamicPortAllocationStart = 0;
		public static bool ReuseInitializedTerminals = false;

		public static List<POSSystem> fixedPosSystems = new List<POSSystem>();

		private static object InstanceLock = new object();

		/// <summary>Starts a new terminal or, when reuse is enabled, finds a running one based on PosID and COM port or IP address</summary>
		/// <param name="initPort"></param>
		/// <param name="PosID"></param>
		/// <param name="ComPortOrIPAddress"></param>
		/// <param name="IntegrationType"></param>
		/// <param name="dllPath"></param>
		/// <param name="enableSNMP"></param>
		/// <returns>The terminal associated with the PosID and COM port or IP address</returns>
		public static Terminal initTerm(int initPort, string PosID, string ComPortOrIPAddress, INTEGRATIONTYPE IntegrationType, String dllPath, bool enableSNMP)
		{
			Logger.DoLog("termList.Count()" + termList.Count, PosID);

			lock(InstanceLock)
			{
				//Check if already initialized
				if(ReuseInitializedTerminals)
				{
					Terminal terminal = findTerminal(PosID, ComPortOrIPAddress);
					if(terminal != null) return terminal;
				}

				//Else create new
				Terminal newTerminal = new Terminal(IntegrationType, dllPath, enableSNMP, PosID);

				//Assign free ports
				int[] ports = findAvailablePorts(PosID);
				newTerminal.setRequestPort(ports[0]);
				newTerminal.setDevicePort(ports[1]);
				newTerminal.setComPortOrIPAddress(ComPortOrIPAddress);

				Logger.DoLog("Ports: " + newTerminal.getRequestPort() + " " + newTerminal.getDevicePort(), PosID);

				termList.Add(newTerminal);
				return newTerminal;
			}
		}

		/// <summary>Returns the fixed ports of the POS system, or finds an available request/device port pair starting at DynamicPortAllocationStart</summary>
		/// <returns>An integer-array containing the ports</returns>
		private static int[] findAvailablePorts(string posID)
		{
			//Check if a port is fixed
			for(int i = 0; i < fixedPosSystems.Count; i++)
			{
				if(fixedPosSystems[i].POSID.Equals(posID, StringComparison.OrdinalIgnoreCase))
				{
					return new int[] { fixedPosSystems[i].RequestPort, fixedPosSystems[i].DevicePort };
				}
			}

			int j;
			for(j = DynamicPortAllocationStart; j < 65535; j += 2)
			{
				bool portIsTaken = false;

				for(int i = 0; i < termList.Count; i++)
				{
					if(termList[i].RequestPort == j || termList[i].RequestPort == j + 1 || termList[i].DevicePort == j || termList[i].DevicePort == j + 1)
					{
						portIsTaken = true;
						break;
					}
				}
				for(int i = 0; i < fixedPosSystems.Count; i++)
				{
					if(fixedPosSystems[i].RequestPort == j || fixedPosSystems[i].RequestPort == j + 1 || fixedPosSystems[i].DevicePort == j || fixedPosSystems[i].DevicePort == j + 1)
					{
						portIsTaken = true;
					}
				}

				if(!portIsTaken)
				{
					break;
				}
			}
			return new int[] { j, j + 1 };
		}

		/// <summary>Uses PosID and ComPortOrIPAddress to identify a unique Terminal from the termList</summary>
		/// <param name="PosID"></param>
		/// <param name="COMPortOrIPAddress"></param>
		/// <returns>The terminal object associated with the PosID and ComPortOrIPAddress</returns>
		public static Terminal findTerminal(string PosID, string COMPortOrIPAddress)
		{
			foreach(Terminal t in termList)
			{
				if(t.PosID == PosID && t.getComPortOrIPAddress() == COMPortOrIPAddress)
				{
					return t;
				}
			}
			return null;
		}

		public static Terminal findTerminal(string PosID)
		{
			lock(InstanceLock)
			{
				foreach(Terminal t in termList)
				{
					if(t.PosID == PosID)
					{
						return t;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Removes the last matching terminal only; matching is case-sensitive.
		/// </summary>
		public static void RemoveTerminal(string PosID, string COMPortOrIPAddress)
		{
			int lastMatch = -1;

			for(int i = 0; i < termList.Count; i++)
			{
				Terminal terminal = termList[i];
				if(terminal.PosID == PosID && terminal.getComPortOrIPAddress() == COMPortOrIPAddress)
				{
					lastMatch = i;
				}
			}

			if(lastMatch != -1)
			{
				termList.RemoveAt(lastMatch);
			}
		}

		/// <summary>
		/// The terminal is closed before being removed from the list.
		/// </summary>
		internal static void CloseTerminalAndFreeResources(Terminal t)
		{

			Logger.DoLog("Closing terminal " + t.PosID + " " + t.getComPortOrIPAddress(), t.PosID);
			t.CloseTerminalAndFreeResources();
			RemoveTerminal(t.PosID, t.getComPortOrIPAddress());
		}
	}
}
