/*
 * Builds a phone identifier from a prefix and a number, typed or entered through the on-screen
 * keyboard, and returns it through GetSwippPhoneNumber after the window closes; null means
 * cancelled.
 */
using System;
using System.Windows;

namespace ElsaVio
{
	/// <summary>
	/// Description of SwippTransactionWindow.
	/// </summary>
	public partial class SwippTransactionWindow : Window
	{
		private String SwippPhoneNumber;
		
		public SwippTransactionWindow()
		{
			this.InitializeComponent();
			this.Top = ConfigurationParameters.ElsaVioPositionTop;
			this.Left = ConfigurationParameters.ElsaVioPositionLeft;
		}
		
		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			// Joins the parts with no separator, so prefix "45" and number "12345678" give
			// "sw:4512345678".
			SwippPhoneNumber = "sw:" + txtBoxPrefix.Text + txtBoxNumber.Text;
			Close();
		}
		
		private void btnAbort_Click(object sender, RoutedEventArgs e)
		{
			SwippPhoneNumber = null;
			this.Close();
		}
		
		internal string GetSwippPhoneNumber()
		{
			return this.SwippPhoneNumber;
		}
		
		private void btnEnterPrefix_Click(object sender, RoutedEventArgs e)
		{
			KeyboardWindow key = new KeyboardWindow(ref txtBoxPrefix, Convert.ToInt32(this.Top), Convert.ToInt32((this.Left + 310)));
			key.ShowDialog();
		}

		private void btnEnterNumber_Click(object sender, RoutedEventArgs e)
		{
			// Like the prefix button, this opens the keyboard 310 units to the right of this
			// window.
			KeyboardWindow key = new KeyboardWindow(ref txtBoxNumber, Convert.ToInt32(this.Top), Convert.ToInt32((this.Left + 310)));
			key.ShowDialog();
		}
	}
}
