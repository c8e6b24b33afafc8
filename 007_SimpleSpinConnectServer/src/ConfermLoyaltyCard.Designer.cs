namespace SimpleSpinConnectServer
{
    partial class ConfermLoyaltyCard
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.LoyaltyOK = new System.Windows.Forms.Button();
            this.LoyaltyCancel = new System.Windows.Forms.Button();
            this.CardNrTxt = new System.Windows.Forms.TextBox();
            this.CNrLBL = new System.Windows.Forms.Label();
            this.LVLBL = new System.Windows.Forms.Label();
            this.LVal = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.InfoTr = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // LoyaltyOK
            // 
            this.LoyaltyOK.Location = new System.Drawing.Point(47, 95);
            this.LoyaltyOK.Name = "LoyaltyOK";
            this.LoyaltyOK.Size = new System.Drawing.Size(75, 23);
            this.LoyaltyOK.TabIndex = 0;
            this.LoyaltyOK.Text = "OK";
            this.LoyaltyOK.UseVisualStyleBackColor = true;
            this.LoyaltyOK.Click += new System.EventHandler(this.LoyaltyOK_Click);
            // 
            // LoyaltyCancel
            // 
            this.LoyaltyCancel.Location = new System.Drawing.Point(128, 95);
            this.LoyaltyCancel.Name = "LoyaltyCancel";
            this.LoyaltyCancel.Size = new System.Drawing.Size(75, 23);
            this.LoyaltyCancel.TabIndex = 1;
            this.LoyaltyCancel.Text = "Cancel";
            this.LoyaltyCancel.UseVisualStyleBackColor = true;
            this.LoyaltyCancel.Click += new System.EventHandler(this.LoyaltyCancel_Click);
            // 
            // CardNrTxt
            // 
            this.CardNrTxt.Location = new System.Drawing.Point(73, 12);
            this.CardNrTxt.Name = "CardNrTxt";
            this.CardNrTxt.Size = new System.Drawing.Size(172, 20);
            this.CardNrTxt.TabIndex = 2;
            // 
            // CNrLBL
            // 
            this.CNrLBL.AutoSize = true;
            this.CNrLBL.Location = new System.Drawing.Point(6, 15);
            this.CNrLBL.Name = "CNrLBL";
            this.CNrLBL.Size = new System.Drawing.Size(41, 13);
            this.CNrLBL.TabIndex = 3;
            this.CNrLBL.Text = "Kort nr.";
            // 
            // LVLBL
            // 
            this.LVLBL.AutoSize = true;
            this.LVLBL.Location = new System.Drawing.Point(6, 72);
            this.LVLBL.Name = "LVLBL";
            this.LVLBL.Size = new System.Drawing.Size(61, 13);
            this.LVLBL.TabIndex = 5;
            this.LVLBL.Text = "Load Value";
            // 
            // LVal
            // 
            this.LVal.Location = new System.Drawing.Point(73, 69);
            this.LVal.Name = "LVal";
            this.LVal.Size = new System.Drawing.Size(77, 20);
            this.LVal.TabIndex = 4;
            this.LVal.Text = "500";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 41);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(62, 13);
            this.label1.TabIndex = 7;
            this.label1.Text = "InfoTrac nr.";
            // 
            // InfoTr
            // 
            this.InfoTr.Location = new System.Drawing.Point(73, 38);
            this.InfoTr.Name = "InfoTr";
            this.InfoTr.Size = new System.Drawing.Size(172, 20);
            this.InfoTr.TabIndex = 6;
            // 
            // ConfermLoyaltyCard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(251, 130);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.InfoTr);
            this.Controls.Add(this.LVLBL);
            this.Controls.Add(this.LVal);
            this.Controls.Add(this.CNrLBL);
            this.Controls.Add(this.CardNrTxt);
            this.Controls.Add(this.LoyaltyCancel);
            this.Controls.Add(this.LoyaltyOK);
            this.Name = "ConfermLoyaltyCard";
            this.Text = "Loyalty Card";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button LoyaltyOK;
        private System.Windows.Forms.Button LoyaltyCancel;
        private System.Windows.Forms.TextBox CardNrTxt;
        private System.Windows.Forms.Label CNrLBL;
        private System.Windows.Forms.Label LVLBL;
        private System.Windows.Forms.TextBox LVal;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox InfoTr;
    }
}
