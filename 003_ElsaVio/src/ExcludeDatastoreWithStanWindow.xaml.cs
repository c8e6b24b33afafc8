/*
 * Collects four unsigned numbers, a PSAM slot, file ID, file type and STAN, from text boxes that
 * can also be filled through an on-screen KeyboardWindow. The caller reads them with GetParams
 * after the window closes. Each value starts at uint.MaxValue and keeps it until OK has parsed
 * every box.
 */
#region Using

using System;
using System.Windows;

#endregion

namespace ElsaVio
{
    /// <summary>
    /// Interaction logic for ExcludeDatastoreWithStanWindow.xaml
    /// </summary>
    public partial class ExcludeDatastoreWithStanWindow : Window
    {
        /// <summary>
        /// True while a KeyboardWindow opened from this window is showing; OK refuses to act then.
        /// </summary>
        bool LockOkButton = false;

        /// <summary>
        /// uint.MaxValue is the starting value that GetParams returns for any field not yet parsed.
        /// </summary>
        private uint PSAMSlot = uint.MaxValue;
        private uint FileID = uint.MaxValue;
        private uint FileType = uint.MaxValue;
        private uint STAN = uint.MaxValue;

        public ExcludeDatastoreWithStanWindow()
        {
            InitializeComponent();

            Top = ConfigurationParameters.ElsaVioPositionTop;
            Left = ConfigurationParameters.ElsaVioPositionLeft;
        }

        #region Events ****************************************************************************

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (LockOkButton)
            {
                MessageBox.Show("Luk hjælpevinduer før du kan fortsætte");
                return;
            }

            // Convert.ToUInt32 throws on empty, non-numeric, negative or too-large text, for
            // example "-1" raises OverflowException. The window stays open, and any fields parsed
            // before the failing one keep their new values.
            try
            {
                PSAMSlot = Convert.ToUInt32(PSAMSlotText.Text);
                FileID = Convert.ToUInt32(FileIDText.Text);
                FileType = Convert.ToUInt32(FileTypeText.Text);
                STAN = Convert.ToUInt32(STANText.Text);

                Close();
            }
            catch (Exception)
            {
                MessageBox.Show("Alle felter skal være tal");
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Only these two fields are put back to uint.MaxValue here.
            PSAMSlot = uint.MaxValue;
            FileID = uint.MaxValue;

            Close();
        }

        /// <summary>
        /// The tuple order is PSAM slot, file ID, file type, STAN.
        /// </summary>
        public Tuple<uint, uint, uint, uint> GetParams()
        {
            return new Tuple<uint, uint, uint, uint>(PSAMSlot, FileID, FileType, STAN);
        }

        #endregion

        #region Embedded Windows ******************************************************************

        private void EnterPSAMSlot_Click(object sender, RoutedEventArgs e)
        {
            LockOkButton = true;

            // The keyboard opens at this window's top and 310 to the right of its left edge;
            // Convert.ToInt32 rounds the double positions to the nearest integer.
            KeyboardWindow key = new KeyboardWindow(ref PSAMSlotText, Convert.ToInt32(Top), Convert.ToInt32(Left + 310));
            key.ShowDialog();

            // Cleared only after ShowDialog returns, that is when the keyboard window has closed.
            LockOkButton = false;
        }

        private void EnterFileID_Click(object sender, RoutedEventArgs e)
        {
            LockOkButton = true;

            KeyboardWindow key = new KeyboardWindow(ref FileIDText, Convert.ToInt32(Top), Convert.ToInt32(Left + 310));
            key.ShowDialog();

            LockOkButton = false;
        }

        private void EnterFileType_Click(object sender, RoutedEventArgs e)
        {
            LockOkButton = true;

            KeyboardWindow key = new KeyboardWindow(ref FileTypeText, Convert.ToInt32(Top), Convert.ToInt32(Left + 310));
            key.ShowDialog();

            LockOkButton = false;
        }

        private void EnterSTAN_Click(object sender, RoutedEventArgs e)
        {
            LockOkButton = true;

            KeyboardWindow key = new KeyboardWindow(ref STANText, Convert.ToInt32(Top), Convert.ToInt32(Left + 310));
            key.ShowDialog();

            LockOkButton = false;
        }

        #endregion
    }
}
