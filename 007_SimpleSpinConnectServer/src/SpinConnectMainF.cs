/*
 * Runs a Windows Forms window in front of a test server. It shows receipts loaded through
 * AddReciept and lets the user pick the currency, transaction type, a canned result and the RS232
 * or Ethernet settings, then starts or stops the CommunicationsLink it owns. The link is handed
 * the form itself. The public methods GetTransactionType, GetResult and ConCounter go through
 * Invoke, so they can be called from a thread other than the UI thread. Receipt rows live in
 * Reciepts: choosing a receipt copies a row into the text boxes, and typing a total writes column
 * 2 back. The Start/Stop menu text is also the record of whether the server is running.
 */
namespace SimpleSpinConnectServer
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Reflection;
    using System.Windows.Forms;
    using System.IO.Ports;

    public class SpinConnectMainF : Form
    {
        public string HomePath = Assembly.GetExecutingAssembly().Location;
        public string Currency;
        /// <summary>
        /// Receipt table from AddReciept.ReadRecipts, one row per receipt; column 0 is shown in
        /// Produkts, 1 in Prise and 2 is the total, which PriseTotal_KeyUp writes back.
        /// </summary>
        public string[,] Reciepts;
        /// <summary>
        /// Row count of Reciepts as AddR reports it; rows 0 to ReceiptCount - 1 are listed as
        /// "Receipt 1" to "Receipt N".
        /// </summary>
        public int ReceiptCount;
        /// <summary>
        /// Starts true to match the "LIST" text that InitializeComponent gives
        /// ConnectionTypeSelection; only ConnectionTypeSelection_SelectedIndexChanged changes it.
        /// </summary>
        public bool LIST = true;
        private AddReciept AddR;
        private ToolStripLabel PortLBL;
        public ToolStripComboBox ComPort;
        private ToolStripLabel BaudLBL;
        public ToolStripComboBox ComBaud;
        private ToolStripLabel IpPortLBL;
        public ToolStripTextBox IpPort;
        private CommunicationsLink Com;
        /// <summary>
        /// Signatures handed to Invoke so UI reads and writes run on the thread that owns the form.
        /// </summary>
        private delegate string GetTextCallback();
        private delegate void SetTextCallback(string text);

        public SpinConnectMainF()
        {
            // Location is the full path of the executable; its folder is kept. AddReciept is then
            // given that folder.
            HomePath = System.IO.Path.GetDirectoryName(HomePath);
            
            // The link gets this form before the controls exist, so it must not touch them from
            // its constructor.
            Com = new CommunicationsLink(this);
            AddR = new AddReciept(HomePath);
            // Must run before LoadReceipt, which fills MenuReciept, and before ServerConType is
            // set below.
            InitializeComponent();

            LoadReceipt();

            // Index 0 is "Ethernet" in the item list, so this raises
            // ServerConType_SelectedIndexChanged, which builds the IpPort box with port 2000.
            ServerConType.SelectedIndex = 0;
        }

        /// <summary>
        /// Adds one to the number shown in ConCount, e.g. "4" becomes "5". Convert.ToInt16 throws
        /// if the text is not a number or exceeds 32767.
        /// </summary>
        public void ConCounter()
        {
            int temp = Convert.ToInt16(ConCount.Text);
            temp++;

            // From another thread the new text goes through SetText on the UI thread; on the UI
            // thread it is set directly.
            if(ConCount.InvokeRequired)
            {
                SetTextCallback d = new SetTextCallback(SetText);
                Invoke(d, new object[]{temp.ToString()});
            }
            else
            {
                ConCount.Text = temp.ToString();
            }    
        }

        private void SetText(string text)
        {
            ConCount.Text = text;
        }

        private string GetText(){
            return MenuTransType.Text;
        }

        /// <summary>
        /// Maps the transaction type chosen in the menu to a one-letter code, e.g. "Card Refund"
        /// gives "R". Invoke runs GetText on the UI thread and waits, so the menu is read safely
        /// from any thread. Text that matches no case shows a message box and returns the starting
        /// "P".
        /// </summary>
        public string GetTransactionType()
        {
            string type = "P";

            GetTextCallback d = new GetTextCallback(GetText);
            string temtype = (string)Invoke(d);

            switch(temtype)
            {
                case "Card Purchase":
                    type = "P";
                    break;
                case "Card Refund":
                    type = "R";
                    break;
                case "Forced Signatur":
                    type = "S";
                    break;
                case "Forced Offline":
                    type = "O";
                    break;
                case "Cancellation":
                    type = "C";
                    break;
                case "Cash Purchase":
                    type = "M";
                    break;
                case "Cash Refund":
                    type = "B";
                    break;
                default:
                    MessageBox.Show("Ukendt Transaktions type!");
                    break;
            }

            return type;
        }

        /// <summary>
        /// The menu item text drives a toggle. On Start the connection fields are locked first, and
        /// the label flips to Stop only if ServerStartStop(true) returns true. On Stop the fields
        /// are unlocked and the link is told to stop whatever it returns.
        /// </summary>
        private void startToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (startToolStripMenuItem.Text == "Start")
            {
                DeactivateMenuConnectionsParam();
                if (Com.ServerStartStop(true))
                {
                    startToolStripMenuItem.Text = "Stop";
                    toolStripStaStoLBL.Text = "Server Open";
                }
            }
            else
            {
                ActivaterMenuConnectionsParam();
                Com.ServerStartStop(false);
                startToolStripMenuItem.Text = "Start";
                toolStripStaStoLBL.Text = "Server Closed";
            }
        }

        /// <summary>
        /// Locks the connection type and only the fields of the chosen type, so settings cannot
        /// change while the server is open; ActivaterMenuConnectionsParam undoes exactly the same
        /// set.
        /// </summary>
        private void DeactivateMenuConnectionsParam()
        {
            ServerConType.Enabled = false;

            if (ServerConType.Text == "RS232")
            {
                ComPort.Enabled = false;
                ComBaud.Enabled = false;
            }
            else
            {
                IpPort.Enabled = false;
            }
        }

        public void ActivaterMenuConnectionsParam()
        {
            ServerConType.Enabled = true;

            if(ServerConType.Text == "RS232")
            {
                ComPort.Enabled = true;
                ComBaud.Enabled = true;
            }
            else
            {
                IpPort.Enabled = true;
            }
        }

        private void LoadReceipt()
        {
            Reciepts = AddR.ReadRecipts();
            ReceiptCount = AddR.RecieptCount;

            for( int r = 1; r < (ReceiptCount + 1); r++)
            {
                MenuReciept.Items.Add("Receipt " + Convert.ToString(r));
                MenuReciept.SelectedIndexChanged += new EventHandler(ReceiptSelect);
            }

            // Nothing is selected if AddR returned no receipts, since index 0 does not exist then.
            if (ReceiptCount > 0)
            {
                MenuReciept.SelectedIndex = 0;
            }
        }

        private void ReceiptSelect(object sender, EventArgs e)
        {
            // Currency is refreshed here as well as in MenuCurr_SelectedIndexChanged, so it holds
            // the menu text whenever a receipt is shown.
            Currency = MenuCurr.Text;
            string retReciptsIndex;
            int selectedReceipt;
            retReciptsIndex = MenuReciept.SelectedItem.ToString();
            // Items read "Receipt N", and the first 8 characters are "Receipt ", so Substring(8)
            // leaves N; "Receipt 3" gives "3" and row 2.
            selectedReceipt = Convert.ToInt32(retReciptsIndex.Substring(8)) - 1;
            RNr.Text = retReciptsIndex.Substring(8);
            Produkts.Text = Reciepts[selectedReceipt, 0];
            Prise.Text = Reciepts[selectedReceipt, 1];
            PriseTotal.Text = Reciepts[selectedReceipt, 2];
            CurrencyLBL.Text = MenuCurr.Text;
        }

        private void MenuCurr_SelectedIndexChanged(object sender, EventArgs e)
        {
            Currency = MenuCurr.Text;
            CurrencyLBL.Text = MenuCurr.Text;
        }

        /// <summary>
        /// Swaps the settings controls under the Server Connection menu. The fields of the other
        /// type are removed, and new controls are built and stored in the public fields, so
        /// ComPort, ComBaud and IpPort refer to new objects after each switch. Com.conTyp is set
        /// first so the link sees the chosen type.
        /// </summary>
        private void ServerConType_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch(ServerConType.Text)
            {
                case "RS232":
                    Com.conTyp = "RS232";
                    serverConnectioMenu.DropDownItems.Remove(IpPortLBL);
                    serverConnectioMenu.DropDownItems.Remove(IpPort);
                    
                    PortLBL = new ToolStripLabel();
                    PortLBL.Text = "Port:";
                    ComPort = new ToolStripComboBox();
                    ComPort.Items.AddRange(SerialPort.GetPortNames());
                    // GetPortNames returns an empty array when the machine has no serial ports,
                    // and nothing is selected then.
                    if (ComPort.Items.Count > 0)
                    {
                        ComPort.SelectedIndex = 0;
                    }
                    BaudLBL = new ToolStripLabel();
                    BaudLBL.Text = "Baude Rate:";
                    ComBaud = new ToolStripComboBox();
                    ComBaud.Items.Add("9600");
                    ComBaud.Items.Add("14400");
                    ComBaud.Items.Add("19200");
                    ComBaud.Items.Add("38400");
                    ComBaud.Items.Add("57600");
                    ComBaud.Items.Add("115200");
                    // Index 2 of the list above selects 19200 baud by default.
                    ComBaud.SelectedIndex = 2;
                    
                    serverConnectioMenu.DropDownItems.AddRange(new ToolStripItem[] { PortLBL, ComPort, BaudLBL, ComBaud });
                    
                    break;
                case "Ethernet":
                    Com.conTyp = "Ethernet";
                    // Only the Ethernet branch resets the link's CRC state.
                    Com.ResetCRC();

                    serverConnectioMenu.DropDownItems.Remove(PortLBL);
                    serverConnectioMenu.DropDownItems.Remove(ComPort);
                    serverConnectioMenu.DropDownItems.Remove(BaudLBL);
                    serverConnectioMenu.DropDownItems.Remove(ComBaud);

                    IpPortLBL = new ToolStripLabel();
                    IpPortLBL.Text = "Port:";
                    IpPort = new ToolStripTextBox();
                    // New Ethernet controls always start at port 2000, so a port typed earlier is
                    // lost when the type is switched.
                    IpPort.Text = "2000";
                    
                    serverConnectioMenu.DropDownItems.AddRange(new ToolStripItem[] { IpPortLBL, IpPort });

                    break;
            }
        }

        public void ShowMessage(string message)
        {
            MessageBox.Show(message);
        }

        /// <summary>
        /// LIST is true for "LIST" and false for "ONE-TO-ONE"; any other typed text shows a message
        /// and leaves LIST as it was.
        /// </summary>
        private void ConnectionTypeSelection_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (ConnectionTypeSelection.Text)
            {
                case "LIST":
                    LIST = true;
                    break;
                case "ONE-TO-ONE":
                    LIST = false;
                    break;
                default:
                    MessageBox.Show("Det indtastet er ikke en mulighed");
                    break;
            }
        }

        /// <summary>
        /// Shows or hides the result picker; GetResult reads its text either way.
        /// </summary>
        private void TestResultBTN_Click(object sender, EventArgs e)
        {
            if (RetResultBox.Visible)
            {
                RetResultBox.Visible = false;
            }
            else
            {
                RetResultBox.Visible = true;
            }
        }

        /// <summary>
        /// Turns the result chosen in RetResultBox into the numeric string code sent back, e.g.
        /// "Unknown Terminal" gives "13". The box is read on the UI thread through Invoke. Any text
        /// with no case, including typed text, falls back to "0", the same as Approved.
        /// </summary>
        public string GetResult()
        {
            string retResult = "0";
            GetTextCallback d = new GetTextCallback(GetResultBoxSelection);
            string temresult = (string)Invoke(d);

            switch (temresult)
            {
                // Status codes
                case "Approved":
                    retResult = "0";
                    break;
                case "Declined":
                    retResult = "1";
                    break;
                case "Syntax Error":
                    retResult = "2";
                    break;

                // Restaurant specific codes
                case "Bill found": // table status
                    retResult = "10";
                    break;
                case "Bill is Locked by other Terminal": // table Locked
                    retResult = "11";
                    break;
                case "Bill isn't ready": // table unready
                    retResult = "12";
                    break;
                case "Unknown Terminal": // unknown terminal
                    retResult = "13";
                    break;
                case "Unknown Bill":
                    retResult = "14";
                    break;
                case "No more transactions": // table list complet
                    retResult = "20";
                    break;
                case "New transaction on same waiter should follow": 
                    retResult = "21";
                    break;
                case "New transaction on same check should follow":
                    retResult = "22";
                    break;
                case "“End of Day” should follow":
                    retResult = "23";
                    break;
                case "CRC error(all messages)": // CRC Error
                    retResult = "30";
                    break;
                case "Start “End of Day”":
                    retResult = "40";
                    break;
                case "Start “Clean Terminal”":
                    retResult = "41";
                    break;
                default:
                    retResult = "0";
                    break;
            }

            return retResult;
        }

        private string GetResultBoxSelection()
        {
            return RetResultBox.Text;
        }

        /// <summary>
        /// PriseTotal is read-only, so typed keys do not change it; this handler builds the text
        /// instead. Digits from either row of keys are appended, Back drops the last character,
        /// Delete clears the text, and the keypad decimal key adds a comma only once. For example,
        /// "12" then 5, decimal and 0 gives "125,0". Any other key returns at once and nothing is
        /// stored.
        /// </summary>
        private void PriseTotal_KeyUp(object sender, KeyEventArgs e)
        {
            switch(e.KeyCode)
            {
                case Keys.D0:
                case Keys.NumPad0:
                    PriseTotal.Text = PriseTotal.Text + "0";
                    break;
                case Keys.D1:
                case Keys.NumPad1:
                    PriseTotal.Text = PriseTotal.Text + "1";
                    break;
                case Keys.D2:
                case Keys.NumPad2:
                    PriseTotal.Text = PriseTotal.Text + "2";
                    break;
                case Keys.D3:
                case Keys.NumPad3:
                    PriseTotal.Text = PriseTotal.Text + "3";
                    break;
                case Keys.D4:
                case Keys.NumPad4:
                    PriseTotal.Text = PriseTotal.Text + "4";
                    break;
                case Keys.D5:
                case Keys.NumPad5:
                    PriseTotal.Text = PriseTotal.Text + "5";
                    break;
                case Keys.D6:
                case Keys.NumPad6:
                    PriseTotal.Text = PriseTotal.Text + "6";
                    break;
                case Keys.D7:
                case Keys.NumPad7:
                    PriseTotal.Text = PriseTotal.Text + "7";
                    break;
                case Keys.D8:
                case Keys.NumPad8:
                    PriseTotal.Text = PriseTotal.Text + "8";
                    break;
                case Keys.D9:
                case Keys.NumPad9:
                    PriseTotal.Text = PriseTotal.Text + "9";
                    break;
                case Keys.Back:
                    // The check keeps Substring from getting a length of -1 when the box is empty.
                    if(PriseTotal.Text != "")
                    {
                        PriseTotal.Text = PriseTotal.Text.Substring(0, PriseTotal.Text.Length - 1);
                    }
                    break;
                case Keys.Delete:
                    PriseTotal.Text = "";
                    break;
                case Keys.Decimal:
                    if(PriseTotal.Text.Contains(",") == false)
                    {
                        PriseTotal.Text = PriseTotal.Text + ",";
                    }
                    break;
                default:
                    return;
            }

            // The edited total is stored back into column 2 of the shown receipt, if there is one.
            // RNr holds the 1-based number, so "3" writes row 2.
            if (ReceiptCount > 0)
            {
                Reciepts[(Convert.ToInt32(RNr.Text) - 1), 2] = PriseTotal.Text;
            }

        }

        /// <summary>
        /// "Stop" on the menu means the server was started, so the link is stopped before the
        /// window goes away.
        /// </summary>
        private void SpinConnectMainF_FormClosed(object sender, FormClosedEventArgs e)
        {
            if(startToolStripMenuItem.Text == "Stop")
            {
                Com.ServerStartStop(false);
            }
        }

        #region Inital Generated Windows Form Code
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MenuStrip MainMenu;
        private System.Windows.Forms.ToolStripMenuItem serverSetMenu;
        private System.Windows.Forms.ToolStripMenuItem serverConnectioMenu;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem startToolStripMenuItem;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStaStoLBL;
        private System.Windows.Forms.Label TableLBL;
        private System.Windows.Forms.ToolStripMenuItem defaultCurrencyToolStripMenuItem;
        private System.Windows.Forms.ToolStripComboBox MenuCurr;
        private System.Windows.Forms.TextBox PriseTotal;
        private System.Windows.Forms.TextBox Produkts;
        private System.Windows.Forms.TextBox Prise;
        private System.Windows.Forms.ToolStripComboBox MenuReciept;
        private System.Windows.Forms.Label RNr;
        private System.Windows.Forms.Label TotalLBL;
        private System.Windows.Forms.ToolStripComboBox ServerConType;
        private System.Windows.Forms.ToolStripComboBox MenuTransType;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label ConCount;
        private System.Windows.Forms.Label CurrencyLBL;
        private System.Windows.Forms.ToolStripComboBox ConnectionTypeSelection;
        private System.Windows.Forms.Button TestResultBTN;
        private System.Windows.Forms.ComboBox RetResultBox;

        /// <summary>
        /// Releases the designer's component container, if there is one, then the form's own
        /// resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the menus, labels and boxes and hooks their events. MenuReciept starts empty and
        /// is filled by LoadReceipt. ServerConType has no starting selection until the constructor
        /// sets it. RetResultBox starts hidden with "Approved".
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SimpleSpinConnectServer.SpinConnectMainF));
            this.MainMenu = new System.Windows.Forms.MenuStrip();
            this.serverSetMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.defaultCurrencyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuCurr = new System.Windows.Forms.ToolStripComboBox();
            this.serverConnectioMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.ServerConType = new System.Windows.Forms.ToolStripComboBox();
            this.ConnectionTypeSelection = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.startToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuReciept = new System.Windows.Forms.ToolStripComboBox();
            this.MenuTransType = new System.Windows.Forms.ToolStripComboBox();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStaStoLBL = new System.Windows.Forms.ToolStripStatusLabel();
            this.TableLBL = new System.Windows.Forms.Label();
            this.PriseTotal = new System.Windows.Forms.TextBox();
            this.Produkts = new System.Windows.Forms.TextBox();
            this.Prise = new System.Windows.Forms.TextBox();
            this.RNr = new System.Windows.Forms.Label();
            this.TotalLBL = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.ConCount = new System.Windows.Forms.Label();
            this.CurrencyLBL = new System.Windows.Forms.Label();
            this.TestResultBTN = new System.Windows.Forms.Button();
            this.RetResultBox = new System.Windows.Forms.ComboBox();
            this.MainMenu.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // MainMenu
            // 
            this.MainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.serverSetMenu,
            this.MenuReciept,
            this.MenuTransType});
            this.MainMenu.Location = new System.Drawing.Point(0, 0);
            this.MainMenu.Name = "MainMenu";
            this.MainMenu.Size = new System.Drawing.Size(366, 27);
            this.MainMenu.TabIndex = 0;
            this.MainMenu.Text = "menuStrip1";
            // 
            // serverSetMenu
            // 
            this.serverSetMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.defaultCurrencyToolStripMenuItem,
            this.serverConnectioMenu,
            this.ConnectionTypeSelection,
            this.toolStripSeparator1,
            this.startToolStripMenuItem});
            this.serverSetMenu.Name = "serverSetMenu";
            this.serverSetMenu.Size = new System.Drawing.Size(70, 23);
            this.serverSetMenu.Text = "Server Set";
            // 
            // defaultCurrencyToolStripMenuItem
            // 
            this.defaultCurrencyToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MenuCurr});
            this.defaultCurrencyToolStripMenuItem.Name = "defaultCurrencyToolStripMenuItem";
            this.defaultCurrencyToolStripMenuItem.Size = new System.Drawing.Size(181, 22);
            this.defaultCurrencyToolStripMenuItem.Text = "Default Currency";
            this.defaultCurrencyToolStripMenuItem.ToolTipText = "Sets The Currency transmitted to the terminal";
            // 
            // MenuCurr
            // 
            this.MenuCurr.Items.AddRange(new object[] {
            "DKK",
            "NOK",
            "EURO",
            "GBP",
            "USD",
            "SEK",
            "JPY"});
            this.MenuCurr.Name = "MenuCurr";
            this.MenuCurr.Size = new System.Drawing.Size(75, 23);
            this.MenuCurr.Text = "DKK";
            this.MenuCurr.SelectedIndexChanged += new System.EventHandler(this.MenuCurr_SelectedIndexChanged);
            // 
            // serverConnectioMenu
            // 
            this.serverConnectioMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ServerConType});
            this.serverConnectioMenu.Name = "serverConnectioMenu";
            this.serverConnectioMenu.Size = new System.Drawing.Size(181, 22);
            this.serverConnectioMenu.Text = "Server Connection";
            this.serverConnectioMenu.ToolTipText = "Server Connection setup setup";
            // 
            // ServerConType
            // 
            this.ServerConType.AutoCompleteCustomSource.AddRange(new string[] {
            "RS232",
            "Ethernet"});
            this.ServerConType.Items.AddRange(new object[] {
            "Ethernet",
            "RS232"});
            this.ServerConType.Name = "ServerConType";
            this.ServerConType.Size = new System.Drawing.Size(121, 23);
            this.ServerConType.SelectedIndexChanged += new System.EventHandler(this.ServerConType_SelectedIndexChanged);
            // 
            // ConnectionTypeSelection
            // 
            this.ConnectionTypeSelection.Items.AddRange(new object[] {
            "LIST",
            "ONE-TO-ONE"});
            this.ConnectionTypeSelection.Name = "ConnectionTypeSelection";
            this.ConnectionTypeSelection.Size = new System.Drawing.Size(121, 23);
            this.ConnectionTypeSelection.Text = "LIST";
            this.ConnectionTypeSelection.ToolTipText = "Sets the type of connection, between Termianl and server";
            this.ConnectionTypeSelection.SelectedIndexChanged += new System.EventHandler(this.ConnectionTypeSelection_SelectedIndexChanged);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(178, 6);
            // 
            // startToolStripMenuItem
            // 
            this.startToolStripMenuItem.Name = "startToolStripMenuItem";
            this.startToolStripMenuItem.Size = new System.Drawing.Size(181, 22);
            this.startToolStripMenuItem.Text = "Start";
            this.startToolStripMenuItem.ToolTipText = "Start stop the responce from the server";
            this.startToolStripMenuItem.Click += new System.EventHandler(this.startToolStripMenuItem_Click);
            // 
            // MenuReciept
            // 
            this.MenuReciept.Name = "MenuReciept";
            this.MenuReciept.Size = new System.Drawing.Size(121, 23);
            // 
            // MenuTransType
            // 
            this.MenuTransType.AutoCompleteCustomSource.AddRange(new string[] {
            "Card Purchase",
            "Card Refund",
            "Forced Signatur",
            "Forced Offline",
            "Cancellation",
            "Cash Purchase",
            "Cash Refund"});
            this.MenuTransType.Items.AddRange(new object[] {
            "Card Purchase",
            "Card Refund",
            "Forced Signatur",
            "Forced Offline",
            "Cancellation",
            "Cash Purchase",
            "Cash Refund"});
            this.MenuTransType.Name = "MenuTransType";
            this.MenuTransType.Size = new System.Drawing.Size(121, 23);
            this.MenuTransType.Text = "Card Purchase";
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStaStoLBL});
            this.statusStrip1.Location = new System.Drawing.Point(0, 433);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(366, 22);
            this.statusStrip1.TabIndex = 1;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStaStoLBL
            // 
            this.toolStripStaStoLBL.Name = "toolStripStaStoLBL";
            this.toolStripStaStoLBL.Size = new System.Drawing.Size(78, 17);
            this.toolStripStaStoLBL.Text = "Server Closed";
            // 
            // TableLBL
            // 
            this.TableLBL.AutoSize = true;
            this.TableLBL.Location = new System.Drawing.Point(12, 41);
            this.TableLBL.Name = "TableLBL";
            this.TableLBL.Size = new System.Drawing.Size(61, 13);
            this.TableLBL.TabIndex = 3;
            this.TableLBL.Text = "Reciept Nr:";
            // 
            // PriseTotal
            // 
            this.PriseTotal.BackColor = System.Drawing.SystemColors.ControlLight;
            this.PriseTotal.Location = new System.Drawing.Point(262, 399);
            this.PriseTotal.Name = "PriseTotal";
            this.PriseTotal.ReadOnly = true;
            this.PriseTotal.Size = new System.Drawing.Size(64, 20);
            this.PriseTotal.TabIndex = 5;
            this.PriseTotal.KeyUp += new System.Windows.Forms.KeyEventHandler(this.PriseTotal_KeyUp);
            // 
            // Produkts
            // 
            this.Produkts.Location = new System.Drawing.Point(12, 67);
            this.Produkts.Multiline = true;
            this.Produkts.Name = "Produkts";
            this.Produkts.ReadOnly = true;
            this.Produkts.Size = new System.Drawing.Size(244, 325);
            this.Produkts.TabIndex = 7;
            // 
            // Prise
            // 
            this.Prise.Location = new System.Drawing.Point(262, 67);
            this.Prise.Multiline = true;
            this.Prise.Name = "Prise";
            this.Prise.ReadOnly = true;
            this.Prise.Size = new System.Drawing.Size(64, 325);
            this.Prise.TabIndex = 8;
            // 
            // RNr
            // 
            this.RNr.AutoSize = true;
            this.RNr.Location = new System.Drawing.Point(77, 41);
            this.RNr.Name = "RNr";
            this.RNr.Size = new System.Drawing.Size(16, 13);
            this.RNr.TabIndex = 9;
            this.RNr.Text = "nr";
            // 
            // TotalLBL
            // 
            this.TotalLBL.AutoSize = true;
            this.TotalLBL.Location = new System.Drawing.Point(225, 402);
            this.TotalLBL.Name = "TotalLBL";
            this.TotalLBL.Size = new System.Drawing.Size(31, 13);
            this.TotalLBL.TabIndex = 10;
            this.TotalLBL.Text = "Total";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(209, 41);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(98, 13);
            this.label1.TabIndex = 12;
            this.label1.Text = "Connection Count.:";
            // 
            // ConCount
            // 
            this.ConCount.AutoSize = true;
            this.ConCount.Location = new System.Drawing.Point(313, 41);
            this.ConCount.Name = "ConCount";
            this.ConCount.Size = new System.Drawing.Size(13, 13);
            this.ConCount.TabIndex = 13;
            this.ConCount.Text = "0";
            // 
            // CurrencyLBL
            // 
            this.CurrencyLBL.AutoSize = true;
            this.CurrencyLBL.Location = new System.Drawing.Point(332, 403);
            this.CurrencyLBL.Name = "CurrencyLBL";
            this.CurrencyLBL.Size = new System.Drawing.Size(30, 13);
            this.CurrencyLBL.TabIndex = 14;
            this.CurrencyLBL.Text = "CUR";
            // 
            // TestResultBTN
            // 
            this.TestResultBTN.FlatAppearance.BorderSize = 0;
            this.TestResultBTN.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.TestResultBTN.Location = new System.Drawing.Point(163, 36);
            this.TestResultBTN.Name = "TestResultBTN";
            this.TestResultBTN.Size = new System.Drawing.Size(40, 23);
            this.TestResultBTN.TabIndex = 15;
            this.TestResultBTN.TabStop = false;
            this.TestResultBTN.UseVisualStyleBackColor = true;
            this.TestResultBTN.Click += new System.EventHandler(this.TestResultBTN_Click);
            // 
            // RetResultBox
            // 
            this.RetResultBox.FormattingEnabled = true;
            this.RetResultBox.Items.AddRange(new object[] {
            "Approved",
            "Syntax Error",
            "Bill is Locked by other Terminal",
            "Bill isn\'t ready",
            "Unknown Terminal",
            "Unknown Bill"});
            this.RetResultBox.Location = new System.Drawing.Point(12, 399);
            this.RetResultBox.Name = "RetResultBox";
            this.RetResultBox.Size = new System.Drawing.Size(121, 21);
            this.RetResultBox.TabIndex = 16;
            this.RetResultBox.TabStop = false;
            this.RetResultBox.Text = "Approved";
            this.RetResultBox.Visible = false;
            // 
            // SpinConnectMainF
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(366, 455);
            this.Controls.Add(this.RetResultBox);
            this.Controls.Add(this.TestResultBTN);
            this.Controls.Add(this.CurrencyLBL);
            this.Controls.Add(this.ConCount);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.TotalLBL);
            this.Controls.Add(this.RNr);
            this.Controls.Add(this.Prise);
            this.Controls.Add(this.Produkts);
            this.Controls.Add(this.PriseTotal);
            this.Controls.Add(this.TableLBL);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.MainMenu);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.MainMenu;
            this.Name = "SpinConnectMainF";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Simple Spin Connect Server Demo";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.SpinConnectMainF_FormClosed);
            this.MainMenu.ResumeLayout(false);
            this.MainMenu.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
