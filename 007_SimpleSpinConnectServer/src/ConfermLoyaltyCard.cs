/*
 * Dialog that shows a loyalty card number and InfoTrac value and lets the user set a load value.
 * On OK it builds a receipt text with a masked card number, balance, amount used and remainder.
 * The caller reads Ok and LoyaltyReciept after the form closes; Cancel leaves both unchanged.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace SimpleSpinConnectServer
{
    public partial class ConfermLoyaltyCard : Form
    {
        public bool Ok = false;
        public string LoyaltyReciept = "";
        private string Currency = "";
        private decimal Amount = 0;
        
        /// <summary>
        /// Konstruktør, med CardNr, part2 og Currency
        /// </summary>
        public ConfermLoyaltyCard(string CardNr, string Part2, string currency,int amount)
        {
            InitializeComponent();
            InfoTr.Text = Part2;
            CardNrTxt.Text = CardNr;
            Currency = currency;
            Amount = Convert.ToDecimal( amount);
        }

        private void LoyaltyOK_Click(object sender, EventArgs e)
        {
            // Decimal division keeps fractions, so 1250 gives 12.5.
            string AMt = Convert.ToString(Amount/100); //Convert netto re from 1000 equal 10 Kr to 10
            LoyaltyReciept = "Loyalty Card\n"; 
            LoyaltyReciept += "Kort nr.:\n";
            // The card text needs at least 16 characters; only the first four and the 15th-16th
            // are shown.
            LoyaltyReciept += CardNrTxt.Text.Substring(0, 4) + " XXXX XXXX XX" + CardNrTxt.Text.Substring(14, 2) + "\n"; //Masked Card in Part3
            LoyaltyReciept += "Buller Basse\n"; // Just Advirtsing
            LoyaltyReciept += "Balance: " + LVal.Text + " " + Currency + "\n";
            LoyaltyReciept += "Brugt:   " + AMt + " " + Currency + "\n";
            // LVal.Text must parse as a decimal; a balance of 500 and an amount of 1250 give
            // 487.5.
            LoyaltyReciept += "Tilbage: " + (Convert.ToDecimal(LVal.Text) - Amount/100) + " " + Currency;
            Ok = true;
            this.Close();
        }

        private void LoyaltyCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
