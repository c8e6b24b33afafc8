/*
 * Collects an IP and a port as text; OK copies both and sets SetTeleDoneSettings, while Cancel
 * leaves them "" and the flag false.
 */
using System.Windows;

namespace ElsaVio
{
	/// <summary>
	/// Description of SetTeleDoneWindow.
	/// </summary>
	public partial class SetTeleDoneWindow : Window
	{
		internal bool SetTeleDoneSettings;
		internal string IP = "";
		internal string Port = "";
		
		public SetTeleDoneWindow()
		{
			InitializeComponent();
		}
		
		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			IP = IPText.Text;
			Port = PortText.Text;
			SetTeleDoneSettings = true;
			Close();
		}
		
		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
