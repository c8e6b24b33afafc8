/*
 * Lets the user choose DHCP or a static address with subnet, gateway, two DNS servers and a
 * domain, each of which can be filled through the on-screen keyboard. The radio buttons enable or
 * disable all static fields and their keyboard buttons together. OK or Cancel records the choice
 * in SetIP, and GetIPSettings then packs the mode and the field texts into a tuple.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ElsaVio
{
	public partial class SetIPSettingsWindow : Window
	{
		/// <summary>
		/// True after OK; false after Cancel, or by default if the window is closed any other way.
		/// </summary>
		public bool SetIP;
		
		public SetIPSettingsWindow()
		{
			this.InitializeComponent();
			this.Top = ConfigurationParameters.ElsaVioPositionTop;
			this.Left = ConfigurationParameters.ElsaVioPositionLeft;
		}
		
		private void RadioButton_Clicked(object sender, RoutedEventArgs e)
		{
			
			// IsChecked is a nullable bool, hence the explicit comparison with true.
			if (DHCPSelected.IsChecked == true)
			{
				IPText.IsEnabled = false;
				SubnetText.IsEnabled = false;
				GatewayText.IsEnabled = false;
				DNS1Text.IsEnabled = false;
				DNS2Text.IsEnabled = false;
				DomainText.IsEnabled = false;
				EnterIP.IsEnabled = false;
				EnterSubnet.IsEnabled = false;
				EnterGateway.IsEnabled = false;
				EnterDNS1.IsEnabled = false;
				EnterDNS2.IsEnabled = false;
				EnterDomain.IsEnabled = false;
			}
			else if (STATICSelected.IsChecked == true)
			{
				IPText.IsEnabled = true;
				SubnetText.IsEnabled = true;
				GatewayText.IsEnabled = true;
				DNS1Text.IsEnabled = true;
				DNS2Text.IsEnabled = true;
				DomainText.IsEnabled = true;
				EnterIP.IsEnabled = true;
				EnterSubnet.IsEnabled = true;
				EnterGateway.IsEnabled = true;
				EnterDNS1.IsEnabled = true;
				EnterDNS2.IsEnabled = true;
				EnterDomain.IsEnabled = true;
			}
		}
		
		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			SetIP = false;
			Close();
		}
		
		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			SetIP = true;
			Close();
		}
		
		public Tuple<IPCONFIG,string,string,string,string,string,string> GetIPSettings()
		{
			// Any state other than DHCP being checked, including no selection at all, is treated
			// as static.
			if (DHCPSelected.IsChecked == true)
			{
				Hide();
				// DHCP returns empty strings for every field, whatever was typed earlier.
				return new Tuple<IPCONFIG, string,string,string,string,string,string>(IPCONFIG.DHCP, "","","","","","");
			}
			else
			{
				Hide();
				// The texts go out as typed, in the order IP, subnet, gateway, DNS1, DNS2, domain.
				return new Tuple<IPCONFIG, string,string,string,string,string,string>(IPCONFIG.STATIC, IPText.Text, SubnetText.Text, GatewayText.Text, DNS1Text.Text, DNS2Text.Text, DomainText.Text);
			}
		}

		private void EnterIP_Click(object sender, RoutedEventArgs e)
		{
			// Each keyboard opens 310 units to the right of this window and writes into the
			// TextBox it is given.
			KeyboardWindow key = new KeyboardWindow(ref IPText, Convert.ToInt32(this.Top), Convert.ToInt32((this.Left + 310)));
			key.ShowDialog();
		}

		private void EnterSubnet_Click(object sender, RoutedEventArgs e)
		{
			KeyboardWindow key = new KeyboardWindow(ref SubnetText, Convert.ToInt32(this.Top), Convert.ToInt32((this.Left + 310)));
			key.ShowDialog();
		}

		private void EnterGateway_Click(object sender, RoutedEventArgs e)
		{
			KeyboardWindow key = new KeyboardWindow(ref GatewayText, Convert.ToInt32(this.Top), Convert.ToInt32((this.Left + 310)));
			key.ShowDialog();
		}
		
		private void EnterDNS1_Click(object sender, RoutedEventArgs e)
		{
			KeyboardWindow key = new KeyboardWindow(ref DNS1Text, Convert.ToInt32(this.Top), Convert.ToInt32((this.Left + 310)));
			key.ShowDialog();
		}
		
		private void EnterDNS2_Click(object sender, RoutedEventArgs e)
		{
			KeyboardWindow key = new KeyboardWindow(ref DNS2Text, Convert.ToInt32(this.Top), Convert.ToInt32((this.Left + 310)));
			key.ShowDialog();
		}

		private void EnterDomain_Click(object sender, RoutedEventArgs e)
		{
			KeyboardWindow key = new KeyboardWindow(ref DomainText, Convert.ToInt32(this.Top), Convert.ToInt32((this.Left + 310)));
			key.ShowDialog();
		}
	}
}
