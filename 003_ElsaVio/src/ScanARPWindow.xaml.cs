/*
 * Lets the user find payment terminals on the local subnet by ARP-probing every address that
 * shares the first three octets of the typed IP, and listing those whose hardware address starts
 * with one of four fixed prefixes. A click runs the scan on a worker thread, which starts one more
 * thread per address. Hits reach the UI thread through AddIPToList. Clicking a list entry stores
 * its address in SelectedIP, where the caller can read it after the window closes.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ElsaVio
{
	public partial class ScanARPWindow : Window
	{
		/// <summary>
		/// Windows IP Helper call that returns 0 when the ARP request got a reply, and fills
		/// pMacAddr with up to PhyAddrLen bytes.
		/// </summary>
		[DllImport("iphlpapi.dll", ExactSpelling = true)]
		public static extern int SendARP(int DestIP, int SrcIP, [Out] byte[] pMacAddr, ref int PhyAddrLen);
		private ConfigurationWindow CW;
		/// <summary>
		/// Holds the address picked from the list; it stays "" until an entry is clicked and is
		/// reset to "" on Cancel.
		/// </summary>
		internal string SelectedIP = "";
		/// <summary>
		/// Serialises AddIPToList so that concurrent probe threads add entries one at a time.
		/// </summary>
		private Object Lock = new Object();
		
		public ScanARPWindow(ConfigurationWindow cW)
		{
			this.InitializeComponent();
			CW = cW;
			// Pre-fills the address box; a null result leaves it empty, so the user must type an
			// address.
			string posIPAddress = ConfigurationHelper.FindPOSIPAddress();
			if (posIPAddress == null)
				IPText.Text = "";
			else
				IPText.Text = posIPAddress;
		}
		
		private void ScanButton_Click(object sender, RoutedEventArgs e)
		{
			// The text is read here on the UI thread because the worker below cannot touch the
			// TextBox.
			string IP = IPText.Text;
			Thread Td = new Thread(() =>
			                       {
			                       	if (CW.ValueIsValidIPAddress(IP))
			                       	{
			                       		string NetworkNumber = IP.Substring(0,IP.LastIndexOf("."));
			                       		for (int i = 0; i <=255 ; i++)
			                       		{
			                       			// Declared inside the loop so each probe lambda
			                       			// captures its own address string, not one shared
			                       			// variable.
			                       			string IPs = NetworkNumber+"."+i;
			                       			Thread t = new Thread( () =>
			                       			                      {
			                       			                      	IPAddress dst = IPAddress.Parse(IPs);
			                       			                      	byte[] macAddr = new byte[6];
			                       			                      	int macAddrLen = macAddr.Length;
			                       			                      	// The four address bytes are read as an int in their
			                       			                      	// in-memory order, which is the form SendARP takes;
			                       			                      	// a source of 0 leaves the choice of interface to
			                       			                      	// the system.
			                       			                      	if (SendARP(BitConverter.ToInt32(dst.GetAddressBytes(), 0),0,macAddr,ref macAddrLen) == 0)
			                       			                      	{
			                       			                      		// The first three MAC bytes are compared with fixed
			                       			                      		// prefixes, and a match is listed with the label
			                       			                      		// given beside it.
			                       			                      		if (macAddr[0] == 0x00 && macAddr[1] == 0x08 && macAddr[2] == 0x19)
			                       			                      			AddIPToList("Banksys terminal: "+IPs, IPs);
			                       			                      		if (macAddr[0] == 0x00 && macAddr[1] == 0xC0 && macAddr[2] == 0x89)
			                       			                      			AddIPToList("Banksys terminal: "+IPs, IPs);
			                       			                      		if (macAddr[0] == 0x00 && macAddr[1] == 0x26 && macAddr[2] == 0xE8)
			                       			                      			AddIPToList("Banksys terminal: "+IPs, IPs);
			                       			                      		if (macAddr[0] == 0x00 && macAddr[1] == 0x0B && macAddr[2] == 0x4F)
			                       			                      			AddIPToList("Verifone terminal: "+IPs, IPs);
			                       			                      	}
			                       			                      });
			                       			t.SetApartmentState(ApartmentState.STA);
			                       			t.Start();
			                       		}
			                       	}
			                       	else
			                       	{
			                       		// Shown when the typed text fails the check in
			                       		// ConfigurationWindow; in that case no probes start.
			                       		MessageBox.Show("Ugyldig IP adresse");
			                       	}
			                       });
			Td.SetApartmentState(ApartmentState.STA);
			Td.Start();
		}
		
		private delegate void MyDelegate(); 
		
		private void AddIPToList(string content, string IP)
		{
			lock(Lock)
			{
				// Invoke blocks until the UI thread has run the delegate, so under the lock the
				// duplicate check and the add act as one step: two threads reporting the same
				// address add only one entry.
				this.Dispatcher.Invoke(
					new MyDelegate(() =>
					               {
					               	for (int i = 0; i < TerminalListBox.Items.Count ; i++)
					               	{
					               		// Tag holds the bare address, so scanning again does not
					               		// list the same terminal twice.
					               		if (((ListBoxItem)TerminalListBox.Items[i]).Tag.Equals(IP))
					               			return;
					               	}
					               	ListBoxItem lbItem = new ListBoxItem();
					               	// A single click records the address, and a double click also
					               	// closes the window.
					               	lbItem.MouseLeftButtonUp += SetTerminal;
					               	lbItem.MouseDoubleClick += SetTerminalAndClose;
					               	lbItem.Content = content;
					               	lbItem.Tag = IP;
					               	TerminalListBox.Items.Add(lbItem);
					               }),
					null);
			}
		}
		
		private void SetTerminalAndClose(Object sender, MouseButtonEventArgs e)
		{
			SetTerminal(sender,e);
			// Runs after SetTerminal, so SelectedIP is already set when the dialog ends.
			Close();
		}
		
		private void SetTerminal(Object sender, MouseButtonEventArgs e)
		{
			ListBoxItem lb = (ListBoxItem) sender;
			SelectedIP = lb.Tag.ToString();
		}
		
		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			// Clears any selection so that leaving through Cancel reports no terminal.
			SelectedIP = "";
			Close();
		}
		
		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			// Keeps whatever SelectedIP the last click set.
			Close();
		}
	}
}
