/*
 * Collects a log search string: Start copies the text box into SearchString and closes, and Cancel
 * empties it and closes.
 */
using System.Windows;
using System.Windows.Controls;

namespace AlnoRia
{
    /// <summary>
    /// Interaction logic for SearchLogFileWindow.xaml
    /// </summary>
    public partial class SearchLogFileWindow : Window
    {
        /// <summary>
        /// Starts empty, so closing the window any other way also leaves it empty.
        /// </summary>
        internal string SearchString = "";

        public SearchLogFileWindow()
        {
            InitializeComponent();
        }

        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            SearchString = SearchStringTextBox.Text;

            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            SearchString = "";

            Close();
        }
    }
}
