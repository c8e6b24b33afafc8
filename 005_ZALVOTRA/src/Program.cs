/*
 * Reads the app settings, copies matching ones by reflection into static fields, registers the
 * fixed POS systems and then accepts init connections forever, each one on a new thread.
 * ProcessInitRequest looks up the terminal by PosID before it branches on RequestType.
 * InitializeTerminal copies the driver for a PSAM terminal, asks TerminalManager for the terminal,
 * configures it from settings and request, and starts it. GetInitializedTerminal needs no
 * terminal. Every other type fails when no terminal has that PosID.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;

namespace ZALVOTRA
{
	/// <summary>
	/// Starts the service: reads ZALVOTRA.exe.config and answers the init requests (InitializeTerminal,
	/// UninitializeTerminal, OpenTerminal, CloseTerminal, GetInitializedTerminal) on the init port
	/// until the process is stopped. Each initialised terminal then serves its POS on its own ports.
	/// </summary>
	static class Program
	{
		static string ServerIP;

		internal static void Main(string[] args)
		{
			string staticPath = ConfigurationManager.AppSettings["StaticPath"];
			if(string.IsNullOrEmpty(staticPath))
				staticPath = AppDomain.CurrentDomain.BaseDirectory;
			// Trailing slashes and backslashes are trimmed before exactly one backslash is added,
			// so "C:\svc/" and "C:\svc" both become "C:\svc\".
			EnumeratedValues.StaticPath = EnumeratedValues.MapPath(staticPath.TrimEnd('\\', '/') + @"\");
			ServerIP = ConfigurationManager.AppSettings["ServerIP"];
			// A null target makes Apply set static fields.
			Apply(null, typeof(Logger));
			Apply(null, typeof(TerminalManager));
			// FixedPosSystems holds entries such as "name:1:2;other:3:4"; each entry needs a name
			// and two integers, and an entry with fewer parts throws and stops startup.
			foreach(string posSystem in (ConfigurationManager.AppSettings["FixedPosSystems"] ?? "").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] p = posSystem.Split(':');
				TerminalManager.fixedPosSystems.Add(new POSSystem(p[0], Convert.ToInt32(p[1]), Convert.ToInt32(p[2])));
			}
			// A missing InitPort setting converts to 0.
			int initPort = Convert.ToInt32(ConfigurationManager.AppSettings["InitPort"]);
			TcpListener listener = new TcpListener(IPAddress.Parse(ServerIP), initPort);
			listener.Start();
			Logger.DoLog("ZALVOTRA (" + EnumeratedValues.StaticPath + ") waiting for init requests on " + ServerIP + ":" + initPort, "ZALVOTRA");
			while(true)
			{
				TcpClient client = listener.AcceptTcpClient();
				new Thread(() => ServeInitRequest(client, initPort)).Start();
			}
		}

		/// <summary>Sets each public field of the type named like a setting to the setting's value.</summary>
		static void Apply(object target, Type type)
		{
			foreach(string key in ConfigurationManager.AppSettings.AllKeys)
			{
				// The field name must equal the setting key, case included, and the field must be
				// public.
				FieldInfo field = type.GetField(key, BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance));
				string value = ConfigurationManager.AppSettings[key];
				if(field != null)
					field.SetValue(target, field.FieldType.IsEnum ? Enum.Parse(field.FieldType, value) : Convert.ChangeType(value, field.FieldType, CultureInfo.InvariantCulture));
			}
		}

		static bool Flag(string value)
		{
			// Only "Y", "1" or EnumeratedValues.True in any case count as true. Callers pass ""
			// instead of null, since null would throw here.
			return value == "Y" || value == "1" || value.Equals(EnumeratedValues.True, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>One request per connection, read like the request port's; the reply has the 4-digit length prefix.</summary>
		static void ServeInitRequest(TcpClient client, int initPort)
		{
			using(client)
			{
				try
				{
					byte[] data = new byte[65536];
					// The request is taken from a single Read of at most 65536 bytes.
					string request = Encoding.UTF8.GetString(data, 0, client.GetStream().Read(data, 0, data.Length));
					// Bytes after the last '>' are dropped; with no '>' at all the request becomes
					// empty.
					request = request.Substring(0, request.LastIndexOf(">") + 1);
					Logger.DoLog("Init request:\n" + request, "ZALVOTRA", TraceType.XML);
					string response = ProcessInitRequest(request, initPort);
					Logger.DoLog("Init response:\n" + response, "ZALVOTRA", TraceType.XML);
					Encoding iso = Encoding.GetEncoding("ISO-8859-15");
					// The length prefix counts its own four digits: a 100-byte response is sent as
					// "0104" followed by the response, measured and sent in ISO-8859-15.
					byte[] reply = iso.GetBytes((iso.GetByteCount(response) + 4).ToString("D4") + response);
					client.GetStream().Write(reply, 0, reply.Length);
				}
				catch(Exception e)
				{
					Logger.DoLog("Init request failed: " + e.Message + e.StackTrace, "ZALVOTRA");
				}
			}
		}

		internal static string ProcessInitRequest(string request, int initPort)
		{
			string requestType = ParseHelper.ReadPropertyValue(EnumeratedValues.RequestType, request);
			string posID = ParseHelper.ReadPropertyValue(EnumeratedValues.PosID, request);
			Terminal t = TerminalManager.findTerminal(posID);
			if(requestType == EnumeratedValues.InitializeTerminal)
			{
				string comPortOrIPAddress = ParseHelper.ReadXMLValue(EnumeratedValues.ComPortOrIPAddress, request);
				string integration = ParseHelper.ReadXMLValue("IntegrationType", request);
				// A missing IntegrationType means PSAM; the name is matched ignoring case, and an
				// unknown name throws, so ServeInitRequest logs it and sends no reply.
				INTEGRATIONTYPE integrationType = integration == "" ? INTEGRATIONTYPE.PSAM : (INTEGRATIONTYPE)Enum.Parse(typeof(INTEGRATIONTYPE), integration, true);
				// Each PSAM terminal loads its own copy of the driver, which closing it deletes.
				string dll = EnumeratedValues.StaticPath + "flxdrv.dll";
				if(integrationType == INTEGRATIONTYPE.PSAM && File.Exists(dll))
				{
					Directory.CreateDirectory(EnumeratedValues.StaticPath + posID);
					File.Copy(dll, EnumeratedValues.MapPath(EnumeratedValues.StaticPath + posID + @"\flxdrv.dll"), true);
				}
				int count = TerminalManager.termList.Count;
				t = TerminalManager.initTerm(initPort, posID, comPortOrIPAddress, integrationType, posID + @"\", Flag(ConfigurationManager.AppSettings["EnableSNMP"] ?? ""));
				t.RequestType = requestType;
				// When the list did not grow, initTerm added no terminal, and the reply is built
				// without the configuration steps below.
				if(TerminalManager.termList.Count == count)
					return t.BuildXMLResponse();
				// Settings that match public instance fields are applied to the new terminal and
				// to its card response.
				Apply(t, typeof(Terminal));
				Apply(t.cr, typeof(CardResponse));
				t.setServerIP(ServerIP);
				t.setComType(ParseHelper.ReadXMLValue(EnumeratedValues.ComType, request));
				string baud = ParseHelper.ReadXMLValue(EnumeratedValues.BAUDRATEorTCPIPPORT, request);
				// An empty baud rate or TCP/IP port keeps the terminal's value.
				if(baud != "")
					t.setBAUDRATEorTCPIPPORT(baud);
				t.setNetworkTestOnly(Flag(ParseHelper.ReadXMLValue(EnumeratedValues.NetworkTestOnly, request)));
				string standalone = ParseHelper.ReadXMLValue(EnumeratedValues.Standalone, request);
				// Standalone is overridden only when the request carries it.
				if(standalone != "")
					t.Standalone = Flag(standalone);
				string terminalNumber = ParseHelper.ReadXMLValue(EnumeratedValues.TerminalNumber, request);
				if(terminalNumber != "" && integrationType == INTEGRATIONTYPE.PSAM)
					t.KillCOMPortConnection(terminalNumber);
				// A non-zero SubCode on the card response marks the reply as Failure, but the
				// terminal still starts receiving.
				if(t.cr.SubCode != 0)
					t.getServiceStaticRequest().OverallResult = EnumeratedValues.Failure;
				t.ReceiveData();
				if(t.AutoLogin)
					t.DoLoginLoop();
				return t.BuildXMLResponse();
			}
			if(requestType == EnumeratedValues.GetInitializedTerminal)
			{
				string response = EnumeratedValues.XMLStart + "<InitTermResponse RequestType=\"" + requestType + "\" OverallResult=\"" + EnumeratedValues.Success + "\">";
				// A copy of the list is walked, because other init threads can add or remove
				// terminals in the meantime.
				foreach(Terminal terminal in TerminalManager.termList.ToArray())
					response += "<Terminal PosID=\"" + terminal.PosID + "\"><RequestPort>" + terminal.RequestPort + "</RequestPort><DevicePort>" + terminal.DevicePort + "</DevicePort></Terminal>";
				return response + "</InitTermResponse>";
			}
			if(t == null)
				return EnumeratedValues.XMLStart + "<InitTermResponse RequestType=\"" + requestType + "\" PosID=\"" + posID + "\" OverallResult=\"" + EnumeratedValues.Failure + "\"></InitTermResponse>";
			t.RequestType = requestType;
			if(requestType == EnumeratedValues.OpenTerminal)
				t.DoLoginLoop();
			else if(requestType == EnumeratedValues.CloseTerminal)
				t.DoLogoffLoop();
			else if(requestType == EnumeratedValues.UninitializeTerminal)
			{
				TerminalManager.CloseTerminalAndFreeResources(t);
				t.getServiceStaticRequest().OverallResult = EnumeratedValues.Success;
			}
			else
				t.getServiceStaticRequest().OverallResult = EnumeratedValues.UnsupportedCommand;
			return t.BuildXMLResponse();
		}
	}
}
