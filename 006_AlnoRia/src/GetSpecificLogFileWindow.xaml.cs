using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;


namespace AlnoRia
{
    /// <summary>
    /// Interaction logic for GetSpecificLogFileWindow.xaml
    /// </summary>
    public partial class GetSpecificLogFileWindow : Window
    {
        /// <summary>
        /// This field is never assigned; the constructor only reads its parameter of the same name.
        /// </summary>
        private List<string> resList;

        public GetSpecificLogFileWindow(List<string> resList)
        {
            InitializeComponent();

            // add contents of result list to FileListBox
            foreach (string entry in resList)
            {
                ListBoxItem item = new ListBoxItem();

                item.Content = entry;
                
                // Set Event Handler for MouseDoubleClick to enable user to select one of the entries
                item.MouseDoubleClick += HandleClick;

                FileListBox.Items.Add(item);
            }

            // The window is shown modeless, so the constructor returns while the list is still
            // open.
            Show();
        }

        private void HandleClick(object sender, MouseButtonEventArgs e)
        {
            // The main window fetches the file through its selected terminal and shows it.
            ((MainWindow)Application.Current.MainWindow).ShowLogFile((string)((ListBoxItem)sender).Content);
        }
   }
}
