/*
 * Shows printed receipts on screen when printing is set to the screen. The last ten are kept in a
 * rolling array, and all of them are redrawn after each new print, each one preceded by a cut
 * line. Closing only hides the window, so its receipt history carries over to the next print.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace ElsaVio
{
	/// <summary>
	/// Description of ScreenPrintWindow.
	/// </summary>
	public partial class ScreenPrintWindow : Window
	{
		string[] ReceiptArray = new string[10];
		
		public ScreenPrintWindow()
		{
			InitializeComponent();
		}
		
		internal void AppendPrint(string print, bool printImmediately, double topPosition, double leftPosition)
		{
			if(ConfigurationParameters.PrintType == PRINT_TYPE.SCREEN)
			{
				// A position outside the int range falls back to 0; the window's right edge is
				// placed at leftPosition.
				Top = (topPosition < Int32.MinValue || topPosition > Int32.MaxValue ? 0 : topPosition);
				Left = (leftPosition - Width) < Int32.MinValue || (leftPosition - Width) > Int32.MaxValue ? 0 : leftPosition - Width;
				Show();
				this.WindowState = WindowState.Normal;				
				
				if (printImmediately == true)
				{
					// A red background marks a print flagged to go out immediately.
					TopGrid.Background = Brushes.Red;
				}
				else
				{
					TopGrid.Background = Brushes.White;
				}
				AppendPrint(print);
				UpdateScreen();
			}
		}
		
		private delegate void MyDelegate();
		
		private void UpdateScreen()
		{
			PrintBox.Clear();
			// Oldest first, so the newest receipt sits at the bottom where ScrollToEnd lands; null
			// and empty slots are skipped.
			for (int i = 0; i < 10; i++)
			{
				if (ReceiptArray[i] != null && ReceiptArray[i].Length > 0)
				{
					PrintBox.Text += Environment.NewLine + @"========== CUT ===========" + Environment.NewLine + ReceiptArray[i];
				}
			}
			PrintBox.ScrollToEnd();
		}
		
		private void AppendPrint(string print)
		{
			//Expels old receipts for new ones.
			for (int i = 1; i < ReceiptArray.Length; i++)
			{
				// Shifts each slot down one and drops slot 0, so after eleven prints the first one
				// is gone.
				ReceiptArray[i-1] = ReceiptArray[i];
			}
			ReceiptArray[9] = print;
		}
		
		/// <summary>
		/// Prevents the Screen print Window from closing.
		/// </summary>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			this.Hide();
			e.Cancel = true;
		}
	}
}
