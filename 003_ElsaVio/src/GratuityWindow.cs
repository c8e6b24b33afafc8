namespace ElsaVio 
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public class GratuityWindow : Window, System.Windows.Markup.IComponentConnector 
    {
        private bool LockOkButton;
        private bool _contentLoaded;
        private uint Gratuity;
        internal Label GratuityLabel;
        internal TextBox GratuityText;
        internal Button CancelButton;
        internal Button OKButton;
        internal Button EnterGratuity;

        public GratuityWindow() 
        {
            this.InitializeComponent();
            this.Top = (double)ConfigurationParameters.ElsaVioPositionTop;
            this.Left = (double)ConfigurationParameters.ElsaVioPositionLeft;
            this.Gratuity = 0;
            this.GratuityText.Text = "0,00";
            this.GratuityLabel.Content = "Drikkepenge (" + ConfigurationParameters.Currency + "):";
            this.OKButton.Focus();
            this.SetAmountText();
        }

        private void SetAmountText() 
        {
            if (ConfigurationParameters.Currency == FLX_CURR_CODES.JPY || ConfigurationParameters.Currency == FLX_CURR_CODES.ISK) 
            {
                this.GratuityText.Text = this.GratuityText.Text.Replace(",", "");
                while (this.GratuityText.Text.StartsWith("0") && this.GratuityText.Text.Length > 0) 
                {
                    this.GratuityText.Text = this.GratuityText.Text.Substring(1);
                }
                if (this.GratuityText.Text.Length == 0) 
                {
                    this.GratuityText.Text = "0";
                }
            }
        }

        private void GratuityText_KeyUp(object sender, EventArgs e) 
        {
            this.AmountChanged();
        }

        private void AmountChanged() 
        {
            string text = this.GratuityText.Text.Replace(",", "");
            while (text.StartsWith("0") && text.Length > 1) 
            {
                text = text.Substring(1);
            }
            if (text.Length == 0) 
            {
                this.GratuityText.Text = "0,00";
                this.GratuityText.Select(this.GratuityText.Text.Length, 0);
            } 
            else if (text.Length == 1) 
            {
                this.GratuityText.Text = "0,0" + text;
                this.GratuityText.Select(this.GratuityText.Text.Length, 0);
            } 
            else if (text.Length == 2) 
            {
                this.GratuityText.Text = "0," + text;
                this.GratuityText.Select(this.GratuityText.Text.Length, 0);
            } 
            else if (text.Length >= 3) 
            {
                this.GratuityText.Text = text.Substring(0, text.Length - 2) + "," + text.Substring(text.Length - 2);
                this.GratuityText.Select(this.GratuityText.Text.Length, 0);
            }
            this.SetAmountText();
        }

        internal uint GetGratuity() 
        {
            return this.Gratuity;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e) 
        {
            this.Gratuity = uint.MaxValue;
            this.Close();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e) 
        {
            if (this.LockOkButton) 
            {
                MessageBox.Show("Luk hjælpevinduer før du kan fortsætte");
                return;
            }
            string text = this.GratuityText.Text.Replace(",", "");
            while (text.StartsWith("0") && text.Length > 1) 
            {
                text = text.Substring(1);
            }
            if (!Regex.IsMatch(text, "^\\d+$")) 
            {
                MessageBox.Show("Angiv beløb i tal");
                this.Gratuity = 0;
                this.GratuityText.Text = "0,00";
                this.SetAmountText();
                return;
            }
            this.Gratuity = Convert.ToUInt32(text);
            this.Close();
        }

        private void GratuityText_Event(object sender, EventArgs e) 
        {
            this.GratuityText.Text = "";
        }

        private void GratuityWindow_KeyDown(object sender, KeyEventArgs e) 
        {
            if (e.Key == Key.Return) 
            {
                this.OKButton_Click(this, new RoutedEventArgs());
                return;
            }
            if (this.GratuityText.IsKeyboardFocused) 
            {
                return;
            }
            if (e.Key == Key.D0 || e.Key == Key.NumPad0) 
            {
                this.GratuityText.Text = this.GratuityText.Text + "0";
                this.AmountChanged();
                return;
            }
            if (e.Key == Key.D1 || e.Key == Key.NumPad1) 
            {
                this.GratuityText.Text = this.GratuityText.Text + "1";
                this.AmountChanged();
                return;
            }
            if (e.Key == Key.D2 || e.Key == Key.NumPad2) 
            {
                this.GratuityText.Text = this.GratuityText.Text + "2";
                this.AmountChanged();
                return;
            }
            if (e.Key == Key.D3 || e.Key == Key.NumPad3) 
            {
                this.GratuityText.Text = this.GratuityText.Text + "3";
                this.AmountChanged();
                return;
            }
            if (e.Key == Key.D4 || e.Key == Key.NumPad4) 
            {
                this.GratuityText.Text = this.GratuityText.Text + "4";
                this.AmountChanged();
                return;
            }
            if (e.Key == Key.D5 || e.Key == Key.NumPad5) 
            {
                this.GratuityText.Text = this.GratuityText.Text + "5";
                this.AmountChanged();
                return;
            }
            if (e.Key == Key.D6 || e.Key == Key.NumPad6) 
            {
                this.GratuityText.Text = this.GratuityText.Text + "6";
                this.AmountChanged();
                return;
            }
            if (e.Key == Key.D7 || e.Key == Key.NumPad7) 
            {
                this.GratuityText.Text = this.GratuityText.Text + "7";
                this.AmountChanged();
                return;
            }
            if (e.Key == Key.D8 || e.Key == Key.NumPad8) 
            {
                this.GratuityText.Text = this.GratuityText.Text + "8";
                this.AmountChanged();
                return;
            }
            if (e.Key == Key.D9 || e.Key == Key.NumPad9) 
            {
                this.GratuityText.Text = this.GratuityText.Text + "9";
                this.AmountChanged();
                return;
            }
            if (e.Key == Key.Back) 
            {
                if (this.GratuityText.Text.Length > 0) 
                {
                    this.GratuityText.Text = this.GratuityText.Text.Substring(0, this.GratuityText.Text.Length - 1);
                    this.AmountChanged();
                }
                return;
            }
            if (e.Key == Key.Delete || e.Key == Key.Clear) 
            {
                this.GratuityText.Text = "0";
                this.AmountChanged();
            }
        }

        private void EnterGratuity_Click(object sender, RoutedEventArgs e) 
        {
            this.GratuityText.TextChanged += new TextChangedEventHandler(this.GratuityText_TextChanged);
            this.LockOkButton = true;
            new KeyboardWindow(ref this.GratuityText, Convert.ToInt32(this.Top), Convert.ToInt32(this.Left + 330.0)).ShowDialog();
            this.LockOkButton = false;
            this.GratuityText.TextChanged += new TextChangedEventHandler(this.GratuityText_TextChanged);
        }

        private void GratuityText_TextChanged(object sender, TextChangedEventArgs e) 
        {
            this.AmountChanged();
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        public void InitializeComponent() 
        {
            if (this._contentLoaded) 
            {
                return;
            }
            this._contentLoaded = true;
            Application.LoadComponent(this, new Uri("/ElsaVio;component/gratuitywindow.xaml", UriKind.Relative));
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) 
        {
            switch (connectionId) 
            {
                case 1:
                    ((GratuityWindow)target).KeyDown += new KeyEventHandler(this.GratuityWindow_KeyDown);
                    break;
                case 2:
                    this.GratuityLabel = (System.Windows.Controls.Label)target;
                    break;
                case 3:
                    this.GratuityText = (System.Windows.Controls.TextBox)target;
                    this.GratuityText.KeyUp += new KeyEventHandler(this.GratuityText_KeyUp);
                    this.GratuityText.GotFocus += new RoutedEventHandler(this.GratuityText_Event);
                    break;
                case 4:
                    this.CancelButton = (System.Windows.Controls.Button)target;
                    this.CancelButton.Click += new RoutedEventHandler(this.CancelButton_Click);
                    break;
                case 5:
                    this.OKButton = (System.Windows.Controls.Button)target;
                    this.OKButton.Click += new RoutedEventHandler(this.OKButton_Click);
                    break;
                case 6:
                    this.EnterGratuity = (System.Windows.Controls.Button)target;
                    this.EnterGratuity.Click += new RoutedEventHandler(this.EnterGratuity_Click);
                    break;
                default:
                    this._contentLoaded = true;
                    break;
            }
        }

        private delegate void MyDelegate();
    }
}
