/*
 * Password prompt for a group level. SetCorrectText chooses the prompt text, AnswerReady tells a
 * caller that the user has answered, and CorrectPassword then checks the entry for that level.
 * Typed text is passed through Crypto.Encrypt and compared to the stored admin and user passwords
 * in ConfigurationParameters. The daily password from Crypto is compared as typed and is accepted
 * at every level. OK and Cancel both set AnswerReady and close the window, but only Cancel makes
 * CorrectPassword fail. Digits can come from key presses on the window or from an on-screen
 * KeyboardWindow, and OK is locked while that window is open.
 */
using System.Windows;
using System.Windows.Input;
using System;
using System.Windows.Controls;

namespace ElsaVio
{
    /// <summary>
    /// Interaction logic for PasswordWindow.xaml
    /// </summary>
    public partial class PasswordWindow : Window
    {
        public bool AnswerReady;														    //Signals when the user has either pressed ok or cancel.
        private delegate void MyDelegate();													    //Used for asynchronus calls.
        /// <summary>
        /// Set only by Cancel. It makes CorrectPassword return false before any password is
        /// compared, so the check is only meaningful after the window has been answered.
        /// </summary>
        private bool DoCancel;
        /// <summary>
        /// True while the on-screen keyboard from EnterPassword_Click is open. During that time OK
        /// and the Return key show a message instead of closing the window.
        /// </summary>
        private bool LockOkButton;

        public PasswordWindow()
		{
            InitializeComponent();
            this.Top = ConfigurationParameters.ElsaVioPositionTop; 					//All windows map the positions of the main window. 
            this.Left = ConfigurationParameters.ElsaVioPositionLeft;
            this.PasswordText.Focus();
		}

        /// <summary>
        /// Maps the level to prompt text: 3 asks for the daily password, 2 for the admin password
        /// and 1 for the user password. At level 1 the prompt mentions the admin password too only
        /// if one is configured, because CorrectPassword then accepts it. Any other level leaves
        /// the label unchanged.
        /// </summary>
        internal void SetCorrectText(uint groupLevel)
        {
            string AdminPasswordDescription = "Indtast admin password:";                        //SetText(...) can't be called directly, because we're not in the same thread.
            string UserPasswordDescription = "Indtast bruger password:";
            string UserOrAdminitratorPasswordDescription = "Indtast admin eller bruger password:";
            string DailyPasswordDescription = "Indtast Daily Password. Kontakt Ixdara.";
            if (groupLevel == 3)
            {
                SetText(DailyPasswordDescription);
            }
            else if (groupLevel == 2)
            {
                SetText(AdminPasswordDescription);
            }
            else if (groupLevel == 1)
            {
                if (ConfigurationParameters.AdminPassword.Length > 0)
                {
                    SetText(UserOrAdminitratorPasswordDescription);
                }
                else
                {
                    SetText(UserPasswordDescription);
                }
            }
        }

		/// <summary>
		/// An empty stored password means that level needs none. For example, level 1 with no user
		/// password passes whatever was typed, even if an admin password is set. Level 3 has no
		/// branch of its own, so only the daily password passes it. A failed check shows a message
		/// box before returning false.
		/// </summary>
		internal bool CorrectPassword(uint GroupLevel)
		{
            if (DoCancel)
                return false;
			if (GroupLevel == 2)
			{
                //If no pass returns true. Else see if correct pass given. Else return false.
                if (ConfigurationParameters.AdminPassword.Length == 0 || Crypto.Encrypt(PasswordText.Password) == ConfigurationParameters.AdminPassword)
                    return true;
			}
            else if (GroupLevel == 1)
            {
                //If user password length is 0 then return true. Otherwise, if the admin-password length is greater than 0, see if the entered password matches either user og admin pass. If so return true.
                //If admin password is 0 in length, see if typed password matches the user password. If so return true, if not return false.
                if (ConfigurationParameters.UserPassword.Length == 0)
                    return true;
                else if (ConfigurationParameters.AdminPassword.Length > 0)
                {
                    if (Crypto.Encrypt(PasswordText.Password) == ConfigurationParameters.AdminPassword || Crypto.Encrypt(PasswordText.Password) == ConfigurationParameters.UserPassword)
                        return true;
                }
                else if (Crypto.Encrypt(PasswordText.Password) == ConfigurationParameters.UserPassword)
                    return true;
                
            }

            // Reached for every level that did not already pass, and compared without encryption.
            if (PasswordText.Password == Crypto.CalculateDailyPassword())
                return true;

            MessageBox.Show("Forkert password");
            return false;
		}

        private void SetText(string text)
        {
            // Dispatcher.Invoke runs the label update on the window's own thread and waits for it
            // to finish, so SetCorrectText can be called from another thread.
            this.Dispatcher.Invoke(new MyDelegate(() =>
                {
                    TextDescription.Content = text;
                }
                ));
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DoCancel = true;
            AnswerReady = true;
            Close();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (LockOkButton)
            {
                MessageBox.Show("Luk hjælpevinduer før du kan fortsætte");
            }
            else
            {
                // Clears any earlier cancel so that CorrectPassword checks the entered password.
                this.DoCancel = false;
                this.AnswerReady = true;
                Close();
            }

        }

        private void PasswordWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            //Return key.
            if (e.Key == Key.Return)
            {
                // Return behaves like OK, including the message shown while the on-screen keyboard
                // holds the lock.
                OKButton_Click(this, new RoutedEventArgs());
                return;
            }

            //If the keyboard focus is currently on the passwordfield then don't
            //override the automatic text handling affiliated with that field.
            if (this.PasswordText.IsKeyboardFocused)
                return;

            //Keyboard entry still works as normal.

            if (e.Key == Key.D0 || e.Key == Key.NumPad0)
            {
                // When the password box has focus it types digits itself, and the earlier return
                // leaves it alone so digits are not entered twice. Otherwise digits from the main
                // row or the numeric pad are appended here by hand.
                this.PasswordText.Password += "0";
                return;
            }
            if (e.Key == Key.D1 || e.Key == Key.NumPad1)
            {
                this.PasswordText.Password += "1";
                return;
            }
            if (e.Key == Key.D2 || e.Key == Key.NumPad2)
            {
                this.PasswordText.Password += "2";
                return;
            }
            if (e.Key == Key.D3 || e.Key == Key.NumPad3)
            {
                this.PasswordText.Password += "3";
                return;
            }
            if (e.Key == Key.D4 || e.Key == Key.NumPad4)
            {
                this.PasswordText.Password += "4";
                return;
            }
            if (e.Key == Key.D5 || e.Key == Key.NumPad5)
            {
                this.PasswordText.Password += "5";
                return;
            }
            if (e.Key == Key.D6 || e.Key == Key.NumPad6)
            {
                this.PasswordText.Password += "6";
                return;
            }
            if (e.Key == Key.D7 || e.Key == Key.NumPad7)
            {
                this.PasswordText.Password += "7";
                return;
            }
            if (e.Key == Key.D8 || e.Key == Key.NumPad8)
            {
                this.PasswordText.Password += "8";
                return;
            }
            if (e.Key == Key.D9 || e.Key == Key.NumPad9)
            {
                this.PasswordText.Password += "9";
                return;
            }

            if (e.Key == Key.Back)
            {
                // Backspace removes the last character, and does nothing on an empty entry.
                if (this.PasswordText.Password.Length > 0)
                    this.PasswordText.Password = this.PasswordText.Password.Substring(0, this.PasswordText.Password.Length -1 );
                return;
            }
            if (e.Key == Key.Delete || e.Key == Key.Clear)
            {
                this.PasswordText.Password = "0";
                return;
            }

        }

        private void EnterPassword_Click(object sender, RoutedEventArgs e)
        {
            // The lock lasts while the keyboard dialog is open: ShowDialog returns only after that
            // window closes, so the unlock below runs afterwards.
            LockOkButton = true;
            TextBox MyTextBox = new TextBox();
            // Copies every change in the keyboard's text box into the password box while the user
            // types.
            MyTextBox.TextChanged += new TextChangedEventHandler(UpdatePasswordText);
            // The keyboard opens at this window's height, 310 units to its right.
            KeyboardWindow KW = new KeyboardWindow(ref MyTextBox, Convert.ToInt32(this.Top), Convert.ToInt32(this.Left + 310));
            KW.ShowDialog();
            // Takes the final text from the keyboard window's text box after it has closed.
            this.PasswordText.Password = KW.MyTextBox.Text;
            LockOkButton = false;
            // A new delegate for the same method and target compares equal to the one added above,
            // so this line removes that handler.
            MyTextBox.TextChanged -= new TextChangedEventHandler(UpdatePasswordText);
        }
        private void UpdatePasswordText(object sender, TextChangedEventArgs e)
        {
            PasswordText.Password = ((TextBox)sender).Text;
        }
	}
}
