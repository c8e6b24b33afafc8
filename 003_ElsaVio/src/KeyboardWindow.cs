namespace ElsaVio 
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;

    public class KeyboardWindow : Window, System.Windows.Markup.IComponentConnector 
    {
        internal TextBox MyTextBox;
        internal Button NumButton;
        internal Button LetterButton;
        internal Button DeleteButton;
        internal Button LukButton;
        internal Grid NumGrid;
        internal Button Button1;
        internal Button Button2;
        internal Button Button3;
        internal Button Button4;
        internal Button Button5;
        internal Button Button6;
        internal Button Button7;
        internal Button Button8;
        internal Button Button9;
        internal Button Button0;
        internal Button Button00;
        internal Grid LetterGrid;
        internal Button ButtonA;
        internal Button ButtonB;
        internal Button ButtonC;
        internal Button ButtonD;
        internal Button ButtonE;
        internal Button ButtonF;
        internal Button ButtonG;
        internal Button ButtonH;
        internal Button ButtonI;
        internal Button ButtonJ;
        internal Button ButtonK;
        internal Button ButtonL;
        internal Button ButtonM;
        internal Button ButtonN;
        internal Button ButtonO;
        internal Button ButtonP;
        internal Button ButtonQ;
        internal Button ButtonR;
        internal Button ButtonS;
        internal Button ButtonT;
        internal Button ButtonU;
        internal Button ButtonV;
        internal Button ButtonW;
        internal Button ButtonX;
        internal Button ButtonY;
        internal Button ButtonZ;
        internal Button ButtonAE;
        internal Button ButtonOE;
        internal Button ButtonAA;
        internal Button ButtonSpace;
        internal Button ButtonDot;
        internal Button ButtonSlash;
        internal Button ButtonBackslash;
        internal Button ButtonColon;
        private bool _contentLoaded;

        public KeyboardWindow(ref TextBox textBox, int posTop, int posLeft) 
        {
            this.InitializeComponent();
            this.Top = (double)posTop;
            this.Left = (double)posLeft;
            this.MyTextBox = textBox;
            this.MyTextBox.Text = "";
        }

        private void NumButton_Click(object sender, RoutedEventArgs e) 
        {
            this.NumButton.IsEnabled = false;
            this.LetterButton.IsEnabled = true;
            this.LetterGrid.Visibility = Visibility.Hidden;
            this.NumGrid.Visibility = Visibility.Visible;
        }

        private void LetterButton_Click(object sender, RoutedEventArgs e) 
        {
            this.LetterButton.IsEnabled = false;
            this.NumButton.IsEnabled = true;
            this.NumGrid.Visibility = Visibility.Hidden;
            this.LetterGrid.Visibility = Visibility.Visible;
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e) 
        {
            if (this.MyTextBox.Text.Length > 0) 
            {
                this.MyTextBox.Text = this.MyTextBox.Text.Substring(0, this.MyTextBox.Text.Length - 1);
            }
        }

        private void Button1_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "1"; }
        private void Button2_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "2"; }
        private void Button3_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "3"; }
        private void Button4_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "4"; }
        private void Button5_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "5"; }
        private void Button6_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "6"; }
        private void Button7_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "7"; }
        private void Button8_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "8"; }
        private void Button9_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "9"; }
        private void Button0_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "0"; }
        private void Button00_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "00"; }

        private void LukButton_Click(object sender, RoutedEventArgs e) 
        {
            this.Close();
        }

        private void ButtonA_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "A"; }
        private void ButtonB_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "B"; }
        private void ButtonC_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "C"; }
        private void ButtonD_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "D"; }
        private void ButtonE_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "E"; }
        private void ButtonF_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "F"; }
        private void ButtonG_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "G"; }
        private void ButtonH_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "H"; }
        private void ButtonI_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "I"; }
        private void ButtonJ_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "J"; }
        private void ButtonK_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "K"; }
        private void ButtonL_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "L"; }
        private void ButtonM_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "M"; }
        private void ButtonN_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "N"; }
        private void ButtonO_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "O"; }
        private void ButtonP_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "P"; }
        private void ButtonQ_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "Q"; }
        private void ButtonR_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "R"; }
        private void ButtonS_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "S"; }
        private void ButtonT_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "T"; }
        private void ButtonU_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "U"; }
        private void ButtonV_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "V"; }
        private void ButtonW_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "W"; }
        private void ButtonX_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "X"; }
        private void ButtonY_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "Y"; }
        private void ButtonZ_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "Z"; }
        private void ButtonAE_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "Æ"; }
        private void ButtonOE_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "Ø"; }
        private void ButtonAA_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "Å"; }
        private void ButtonSpace_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += " "; }
        private void ButtonDot_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "."; }
        private void ButtonSlash_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += "/"; }
        private void ButtonBackslash_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += @"\"; }
        private void ButtonColon_Click(object sender, RoutedEventArgs e) { this.MyTextBox.Text += ":"; }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        public void InitializeComponent() 
        {
            if (this._contentLoaded) 
            {
                return;
            }
            this._contentLoaded = true;
            Application.LoadComponent(this, new Uri("/ElsaVio;component/keyboardwindow.xaml", UriKind.Relative));
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) 
        {
            switch (connectionId) 
            {
                case 1:
                    this.NumButton = (System.Windows.Controls.Button)target;
                    this.NumButton.Click += new RoutedEventHandler(this.NumButton_Click);
                    break;
                case 2:
                    this.LetterButton = (System.Windows.Controls.Button)target;
                    this.LetterButton.Click += new RoutedEventHandler(this.LetterButton_Click);
                    break;
                case 3:
                    this.DeleteButton = (System.Windows.Controls.Button)target;
                    this.DeleteButton.Click += new RoutedEventHandler(this.DeleteButton_Click);
                    break;
                case 4:
                    this.LukButton = (System.Windows.Controls.Button)target;
                    this.LukButton.Click += new RoutedEventHandler(this.LukButton_Click);
                    break;
                case 5:
                    this.NumGrid = (System.Windows.Controls.Grid)target;
                    break;
                case 6:
                    this.Button1 = (System.Windows.Controls.Button)target;
                    this.Button1.Click += new RoutedEventHandler(this.Button1_Click);
                    break;
                case 7:
                    this.Button2 = (System.Windows.Controls.Button)target;
                    this.Button2.Click += new RoutedEventHandler(this.Button2_Click);
                    break;
                case 8:
                    this.Button3 = (System.Windows.Controls.Button)target;
                    this.Button3.Click += new RoutedEventHandler(this.Button3_Click);
                    break;
                case 9:
                    this.Button4 = (System.Windows.Controls.Button)target;
                    this.Button4.Click += new RoutedEventHandler(this.Button4_Click);
                    break;
                case 10:
                    this.Button5 = (System.Windows.Controls.Button)target;
                    this.Button5.Click += new RoutedEventHandler(this.Button5_Click);
                    break;
                case 11:
                    this.Button6 = (System.Windows.Controls.Button)target;
                    this.Button6.Click += new RoutedEventHandler(this.Button6_Click);
                    break;
                case 12:
                    this.Button7 = (System.Windows.Controls.Button)target;
                    this.Button7.Click += new RoutedEventHandler(this.Button7_Click);
                    break;
                case 13:
                    this.Button8 = (System.Windows.Controls.Button)target;
                    this.Button8.Click += new RoutedEventHandler(this.Button8_Click);
                    break;
                case 14:
                    this.Button9 = (System.Windows.Controls.Button)target;
                    this.Button9.Click += new RoutedEventHandler(this.Button9_Click);
                    break;
                case 15:
                    this.Button0 = (System.Windows.Controls.Button)target;
                    this.Button0.Click += new RoutedEventHandler(this.Button0_Click);
                    break;
                case 16:
                    this.Button00 = (System.Windows.Controls.Button)target;
                    this.Button00.Click += new RoutedEventHandler(this.Button00_Click);
                    break;
                case 17:
                    this.LetterGrid = (System.Windows.Controls.Grid)target;
                    break;
                case 18:
                    this.ButtonA = (System.Windows.Controls.Button)target;
                    this.ButtonA.Click += new RoutedEventHandler(this.ButtonA_Click);
                    break;
                case 19:
                    this.ButtonB = (System.Windows.Controls.Button)target;
                    this.ButtonB.Click += new RoutedEventHandler(this.ButtonB_Click);
                    break;
                case 20:
                    this.ButtonC = (System.Windows.Controls.Button)target;
                    this.ButtonC.Click += new RoutedEventHandler(this.ButtonC_Click);
                    break;
                case 21:
                    this.ButtonD = (System.Windows.Controls.Button)target;
                    this.ButtonD.Click += new RoutedEventHandler(this.ButtonD_Click);
                    break;
                case 22:
                    this.ButtonE = (System.Windows.Controls.Button)target;
                    this.ButtonE.Click += new RoutedEventHandler(this.ButtonE_Click);
                    break;
                case 23:
                    this.ButtonF = (System.Windows.Controls.Button)target;
                    this.ButtonF.Click += new RoutedEventHandler(this.ButtonF_Click);
                    break;
                case 24:
                    this.ButtonG = (System.Windows.Controls.Button)target;
                    this.ButtonG.Click += new RoutedEventHandler(this.ButtonG_Click);
                    break;
                case 25:
                    this.ButtonH = (System.Windows.Controls.Button)target;
                    this.ButtonH.Click += new RoutedEventHandler(this.ButtonH_Click);
                    break;
                case 26:
                    this.ButtonI = (System.Windows.Controls.Button)target;
                    this.ButtonI.Click += new RoutedEventHandler(this.ButtonI_Click);
                    break;
                case 27:
                    this.ButtonJ = (System.Windows.Controls.Button)target;
                    this.ButtonJ.Click += new RoutedEventHandler(this.ButtonJ_Click);
                    break;
                case 28:
                    this.ButtonK = (System.Windows.Controls.Button)target;
                    this.ButtonK.Click += new RoutedEventHandler(this.ButtonK_Click);
                    break;
                case 29:
                    this.ButtonL = (System.Windows.Controls.Button)target;
                    this.ButtonL.Click += new RoutedEventHandler(this.ButtonL_Click);
                    break;
                case 30:
                    this.ButtonM = (System.Windows.Controls.Button)target;
                    this.ButtonM.Click += new RoutedEventHandler(this.ButtonM_Click);
                    break;
                case 31:
                    this.ButtonN = (System.Windows.Controls.Button)target;
                    this.ButtonN.Click += new RoutedEventHandler(this.ButtonN_Click);
                    break;
                case 32:
                    this.ButtonO = (System.Windows.Controls.Button)target;
                    this.ButtonO.Click += new RoutedEventHandler(this.ButtonO_Click);
                    break;
                case 33:
                    this.ButtonP = (System.Windows.Controls.Button)target;
                    this.ButtonP.Click += new RoutedEventHandler(this.ButtonP_Click);
                    break;
                case 34:
                    this.ButtonQ = (System.Windows.Controls.Button)target;
                    this.ButtonQ.Click += new RoutedEventHandler(this.ButtonQ_Click);
                    break;
                case 35:
                    this.ButtonR = (System.Windows.Controls.Button)target;
                    this.ButtonR.Click += new RoutedEventHandler(this.ButtonR_Click);
                    break;
                case 36:
                    this.ButtonS = (System.Windows.Controls.Button)target;
                    this.ButtonS.Click += new RoutedEventHandler(this.ButtonS_Click);
                    break;
                case 37:
                    this.ButtonT = (System.Windows.Controls.Button)target;
                    this.ButtonT.Click += new RoutedEventHandler(this.ButtonT_Click);
                    break;
                case 38:
                    this.ButtonU = (System.Windows.Controls.Button)target;
                    this.ButtonU.Click += new RoutedEventHandler(this.ButtonU_Click);
                    break;
                case 39:
                    this.ButtonV = (System.Windows.Controls.Button)target;
                    this.ButtonV.Click += new RoutedEventHandler(this.ButtonV_Click);
                    break;
                case 40:
                    this.ButtonW = (System.Windows.Controls.Button)target;
                    this.ButtonW.Click += new RoutedEventHandler(this.ButtonW_Click);
                    break;
                case 41:
                    this.ButtonX = (System.Windows.Controls.Button)target;
                    this.ButtonX.Click += new RoutedEventHandler(this.ButtonX_Click);
                    break;
                case 42:
                    this.ButtonY = (System.Windows.Controls.Button)target;
                    this.ButtonY.Click += new RoutedEventHandler(this.ButtonY_Click);
                    break;
                case 43:
                    this.ButtonZ = (System.Windows.Controls.Button)target;
                    this.ButtonZ.Click += new RoutedEventHandler(this.ButtonZ_Click);
                    break;
                case 44:
                    this.ButtonAE = (System.Windows.Controls.Button)target;
                    this.ButtonAE.Click += new RoutedEventHandler(this.ButtonAE_Click);
                    break;
                case 45:
                    this.ButtonOE = (System.Windows.Controls.Button)target;
                    this.ButtonOE.Click += new RoutedEventHandler(this.ButtonOE_Click);
                    break;
                case 46:
                    this.ButtonAA = (System.Windows.Controls.Button)target;
                    this.ButtonAA.Click += new RoutedEventHandler(this.ButtonAA_Click);
                    break;
                case 47:
                    this.ButtonSpace = (System.Windows.Controls.Button)target;
                    this.ButtonSpace.Click += new RoutedEventHandler(this.ButtonSpace_Click);
                    break;
                case 48:
                    this.ButtonDot = (System.Windows.Controls.Button)target;
                    this.ButtonDot.Click += new RoutedEventHandler(this.ButtonDot_Click);
                    break;
                case 49:
                    this.ButtonSlash = (System.Windows.Controls.Button)target;
                    this.ButtonSlash.Click += new RoutedEventHandler(this.ButtonSlash_Click);
                    break;
                case 50:
                    this.ButtonBackslash = (System.Windows.Controls.Button)target;
                    this.ButtonBackslash.Click += new RoutedEventHandler(this.ButtonBackslash_Click);
                    break;
                case 51:
                    this.ButtonColon = (System.Windows.Controls.Button)target;
                    this.ButtonColon.Click += new RoutedEventHandler(this.ButtonColon_Click);
                    break;
                default:
                    this._contentLoaded = true;
                    break;
            }
        }
    }
}
