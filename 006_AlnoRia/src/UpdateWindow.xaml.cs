/*
 * Collects the settings for a terminal update: it preloads today's date and a 07:00 to 23:00
 * window, lets the user pick a new ZALVOTRA executable and a DLL, and records whether Cancel was
 * pressed. The two paths stay empty unless a file is picked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace AlnoRia
{
    /// <summary>
    /// Interaction logic for UpdateWindow.xaml
    /// </summary>
    public partial class UpdateWindow : Window
    {
        public string NewDLLFilePath = "";
        public string NewZALVOTRAFilePath = "";
        /// <summary>
        /// Set only by Cancel; OK or closing the window leaves it false.
        /// </summary>
        public bool CancelOperation;

        public UpdateWindow()
        {
            InitializeComponent();

            // Initialize with current time
            string curDateTime = DateTime.Now.ToString();

            // Keeps the text before the first space of the culture-formatted current time, which
            // is the date where that format puts a space before the time.
            startDate.Text = curDateTime.Substring(0, curDateTime.IndexOf(" "));
            endDate.Text = curDateTime.Substring(0, curDateTime.IndexOf(" "));
            startTime.Text = "07:00";
            endTime.Text = "23:00";
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
             Close();               
        }

        private void selectZALVOTRAFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();

            dialog.FileName = "ZALVOTRA.exe";
            dialog.DefaultExt = ".exe";
            
            // Only true means a file was picked; otherwise the earlier path is kept.
            Nullable<bool> res = dialog.ShowDialog();

            if (res == true)
            {
                NewZALVOTRAFilePath = dialog.FileName;
            }

        }

        private void selectDLLFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();

            dialog.DefaultExt = ".dll";

            Nullable<bool> res = dialog.ShowDialog();

            if (res == true)
            {
                NewDLLFilePath = dialog.FileName;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            CancelOperation = true;

            Close();
        }
    }
}
