/*
 * Takes a batch number and a currency. OK accepts only "AUTO" or text that parses as an unsigned
 * 32-bit number, and GetParams returns both values after the window closes.
 */
using System;
using System.Windows;

namespace ElsaVio
{
	/// <summary>
	/// SetBatchNumberWindow
	/// </summary>
	public partial class SetBatchNumberWindow : Window
	{
		private string BatchNumber;
		
		public SetBatchNumberWindow()
		{
			this.InitializeComponent();
			this.Top = ConfigurationParameters.ElsaVioPositionTop;
			this.Left = ConfigurationParameters.ElsaVioPositionLeft;
		}
		
		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (!BatchNummerText.Text.Equals("AUTO"))
				{
					// The result is discarded: the call only tests the text, and it throws on
					// non-numbers, negatives or values above UInt32.MaxValue, so the catch shows
					// the message and keeps the dialog open.
					Convert.ToUInt32(BatchNummerText.Text);
				}
				BatchNumber = BatchNummerText.Text;
				Close();
			}
			catch (Exception)
			{
				MessageBox.Show("Batchnummeret skal være et tal eller AUTO");
			}
		}
		
		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			// Cancel resets the currency to DKK and leaves BatchNumber null.
			ValutaSelect.Text = "DKK";
			this.Close();
		}
		
		public Tuple<FLX_CURR_CODES, string> GetParams()
		{
			// ValutaSelect text must match an FLX_CURR_CODES name, or Enum.Parse throws.
			return new Tuple<FLX_CURR_CODES, string>((FLX_CURR_CODES) Enum.Parse(typeof(FLX_CURR_CODES), ValutaSelect.Text), BatchNumber);
		}

		void EnterBatchnumber_Click(object sender, RoutedEventArgs e)
		{
			KeyboardWindow key = new KeyboardWindow(ref BatchNummerText, Convert.ToInt32(this.Top), Convert.ToInt32((this.Left + 380)));
			key.ShowDialog();
		}
	}
}
