/*
 * A WPF test window that sends init, card and service requests through POSClient and answers the
 * device requests that reach it through IDeviceAnswers. Each button handler reads the control
 * values it needs on the UI thread, then gives Run a closure that calls the client on a background
 * thread. Run posts the reply text and client.State back through the Dispatcher. Show and
 * GetKeyInput touch controls only inside Dispatcher.Invoke, so they can be called from a thread
 * other than the UI thread.
 */
using System;
using System.Threading;
using System.Windows;

namespace POSTestClient
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml: the settings, requests and replies, and the four
    /// controls that answer ZALVOTRA's device requests.
    /// </summary>
    public partial class MainWindow : Window, IDeviceAnswers
    {
        private POSClient client;

        public MainWindow()
        {
            InitializeComponent();
            // The window hands itself to the client; it implements IDeviceAnswers, whose methods
            // close this class.
            client = new POSClient(this);
            comboComType.ItemsSource = Enum.GetValues(typeof(ComType));
            comboComType.SelectedIndex = 0;
            comboIntegrationType.ItemsSource = Enum.GetValues(typeof(IntegrationType));
            comboIntegrationType.SelectedIndex = 1;
            comboCardRequest.ItemsSource = Enum.GetValues(typeof(CardRequestTypes));
            comboCardRequest.SelectedIndex = 0;
            comboMerchantInitiative.ItemsSource = Enum.GetValues(typeof(MerchantInitiative));
            // MerchantInitiative is selected by value rather than by index, so the order of the
            // enum does not matter.
            comboMerchantInitiative.SelectedItem = MerchantInitiative.Default;
            comboServiceRequest.ItemsSource = Enum.GetValues(typeof(ServiceRequestTypes));
            comboServiceRequest.SelectedIndex = 0;
        }

        private void buttonInitialize_Click(object sender, RoutedEventArgs e)
        {
            client.ServerAddress = textServerAddress.Text;
            // Control values are read here on the UI thread, because WPF controls may not be
            // touched from the worker thread that Run starts.
            string initPort = textInitPort.Text;
            client.PosID = textPosID.Text;
            ComType comType = (ComType)comboComType.SelectedItem;
            IntegrationType integrationType = (IntegrationType)comboIntegrationType.SelectedItem;
            string address = textComPortOrIPAddress.Text, port = textBaudrateOrTcpipPort.Text;
            bool networkTestOnly = checkNetworkTestOnly.IsChecked == true;
            Run(() =>
            {
                // The port is converted inside the closure, so text such as "abc" becomes a
                // FormatException whose message appears in the output instead of failing the
                // click.
                client.InitPort = Convert.ToInt32(initPort);
                return client.Initialize(comType, address, port, integrationType, networkTestOnly);
            });
        }

        private void buttonCardRequest_Click(object sender, RoutedEventArgs e)
        {
            SendCardRequest((CardRequestTypes)comboCardRequest.SelectedItem);
        }

        private void buttonAbort_Click(object sender, RoutedEventArgs e)
        {
            // Abort goes through SendCardRequest, so the amount, cashback and VAT boxes must still
            // hold numbers.
            SendCardRequest(CardRequestTypes.Abort);
        }

        private void SendCardRequest(CardRequestTypes type)
        {
            string amount = textAmount.Text, cashback = textCashback.Text, vat = textVat.Text;
            string currency = textCurrency.Text, barcode = textBarcode.Text;
            MerchantInitiative initiative = (MerchantInitiative)comboMerchantInitiative.SelectedItem;
            bool keyEntered = checkKeyEntered.IsChecked == true;
            // Convert.ToUInt32 throws for empty text or for negative text such as "-5"; Run turns
            // the exception into the reply text.
            Run(() => client.SendCardRequest(type, Convert.ToUInt32(amount), currency, Convert.ToUInt32(cashback), Convert.ToUInt32(vat), initiative, keyEntered, barcode));
        }

        private void buttonServiceRequest_Click(object sender, RoutedEventArgs e)
        {
            ServiceRequestTypes type = (ServiceRequestTypes)comboServiceRequest.SelectedItem;
            Run(() => client.SendServiceRequest(type));
        }

        /// <summary>
        /// Requests run on a worker thread: their reply waits while the device requests they cause
        /// are answered through the window.
        /// </summary>
        private void Run(Func<string> request)
        {
            // IsBackground keeps a request that is still waiting from holding the process open
            // after the window closes.
            new Thread(() =>
            {
                string response;
                try
                {
                    response = request();
                }
                catch (Exception ex)
                {
                    // Any exception from the request, including a conversion error, is shown as
                    // the reply.
                    response = ex.Message;
                }
                // Invoke blocks the worker until the output and the state label are updated; the
                // state is read only after the reply has arrived.
                Dispatcher.Invoke(new Action(() =>
                {
                    AddOutput(response);
                    labelTerminalState.Content = "Terminal state: " + client.State;
                }));
            }) { IsBackground = true }.Start();
        }

        private void AddOutput(string text)
        {
            textOutput.AppendText(text + "\n");
            textOutput.ScrollToEnd();
        }

        void IDeviceAnswers.Show(string requestType, string text)
        {
            Dispatcher.Invoke(new Action(() => AddOutput(requestType + ": " + text)));
        }

        ConfirmationAnswer IDeviceAnswers.GetConfirmation(string text)
        {
            posMessageBox.reset();
            posMessageBox.UpdateText(text);
            posMessageBox.SetVisibility(Visibility.Visible);
            // Any answer other than Yes is sent back as N.
            return posMessageBox.getAnswer() == Answer.Yes ? ConfirmationAnswer.Y : ConfirmationAnswer.N;
        }

        uint IDeviceAnswers.GetMenu(string menuXml)
        {
            adminMenu.SetFunctions(menuXml);
            adminMenu.SetVisibility(Visibility.Visible);
            return adminMenu.GetAnswer();
        }

        string IDeviceAnswers.GetKeyInput(string text)
        {
            // The box is filled and shown on the UI thread, but the wait for the answer below runs
            // on the calling thread, outside Dispatcher.Invoke.
            Dispatcher.Invoke(new Action(() =>
            {
                argumentBox.ClearElements();
                argumentBox.SetArguments(text, null, null, null, null, null);
                argumentBox.Visibility = Visibility.Visible;
            }));
            argumentBox.GetAnswer();
            // The entered text is read and the box is hidden in one Dispatcher call, so the text
            // read is the text present when the box closes.
            return Dispatcher.Invoke(new Func<string>(() =>
            {
                argumentBox.Visibility = Visibility.Collapsed;
                return argumentBox.text1.Text;
            }));
        }

        uint IDeviceAnswers.GetTransID()
        {
            transIDBox.SetVisibility(Visibility.Visible);
            return transIDBox.GetTransID();
        }
    }
}
