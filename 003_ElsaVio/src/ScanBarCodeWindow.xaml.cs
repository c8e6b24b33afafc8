/*
 * Collects a barcode, typed in, entered through the on-screen keyboard, or filled with a fixed
 * sample by Card1Button, and returns it through GetBarCode after the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ElsaVio
{
	/// <summary>
	/// Interaction logic for ScanBarCodeWindow.
	/// </summary>
	public partial class ScanBarCodeWindow : Window
	{
		private string BarCode;
		public ScanBarCodeWindow()
		{
			this.InitializeComponent();
			this.Top = ConfigurationParameters.ElsaVioPositionTop;
			this.Left = ConfigurationParameters.ElsaVioPositionLeft;
			
			Card1Button.Focus();
		}
		
		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			BarCode = BarCodeText.Text;
			this.Close();
		}
		
		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			// Null marks a cancel, unlike OK on an empty box, which returns an empty string.
			BarCode = null;
			this.Close();
		}
		
		private void Card1Button_Click(object sender, RoutedEventArgs e)
		{
			BarCodeText.Text = "6075999999047802240";
		}
		
		internal string GetBarCode()
		{
			return this.BarCode;
		}

		void EnterBarcode_Click(object sender, RoutedEventArgs e)
		{
			// Opens the on-screen keyboard 310 units to the right of this window, writing into
			// BarCodeText.
			KeyboardWindow key = new KeyboardWindow(ref BarCodeText, Convert.ToInt32(this.Top), Convert.ToInt32((this.Left + 310)));
			key.ShowDialog();
		}		
	}
}
