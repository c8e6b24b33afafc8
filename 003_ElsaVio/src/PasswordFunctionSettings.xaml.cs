/*
 * Settings window with two panels, a transactions grid and an administration grid, which the radio
 * buttons toggle so that one is visible and the other hidden. The constructor selects the
 * transactions panel, copies the main window's stored position and hides itself, so the window
 * starts hidden until something shows it. The close button also only hides it, which keeps the
 * same instance available to be shown again.
 */
using System.Windows;

namespace ElsaVio
{
    /// <summary>
    /// Interaction logic for PasswordFunctionSettings.xaml
    /// </summary>
    public partial class PasswordFunctionSettings : Window
    {
        public PasswordFunctionSettings()
        {
            InitializeComponent();
            TransaktionerRadio_Click(this, new RoutedEventArgs());      //Initialize separately, because the first display shouldn't have active click-controller.
            this.Top = ConfigurationParameters.ElsaVioPositionTop;
            this.Left = ConfigurationParameters.ElsaVioPositionLeft;
            Hide();
        }

        private void TransaktionerRadio_Click(object sender, RoutedEventArgs e)
        {
            AdminGrid.Visibility = Visibility.Hidden;
            TransGrid.Visibility = Visibility.Visible;
        }

        private void AdministrationsfunktionerRadio_Click(object sender, RoutedEventArgs e)
        {
            TransGrid.Visibility = Visibility.Hidden;
            AdminGrid.Visibility = Visibility.Visible;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }


    }
}
