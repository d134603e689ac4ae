/*
 * Lets the user turn a typed symbol into the platform's form in a fixed-size dialog. Look up,
 * which Enter also triggers, converts the trimmed text. The result or an error message goes into
 * labelResult. OK is enabled only after a successful conversion, and it closes the dialog with
 * Symbol set through its own DialogResult, without a click handler.
 */
using System;
using System.Windows.Forms;
using InteractiveData.eSignalDesktop.Trading;
using Norbefen.ESignal.Plugin.Common;

namespace Norbefen.ESignal.Plugin.Views
{
    /// <summary>
    /// Symbol Lookup page: turns a Norbefen symbol into the platform's form and hands it to the
    /// platform.
    /// </summary>
    public class SymbolLookupForm : Form, ISymbolLookupPage
    {
        public SymbolLookupForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null until a lookup succeeded.
        /// </summary>
        public string Symbol { get; private set; }

        private void buttonLookup_Click(object sender, EventArgs e)
        {
            string norbefenSymbol = textBoxSymbol.Text.Trim();
            // Clearing Symbol and disabling OK first means a failed second lookup can't leave an
            // earlier result for OK to accept.
            Symbol = null;
            buttonOK.Enabled = false;

            try
            {
                // Symbols longer than six characters are Norbefen option symbols; stocks are taken
                // as they are.
                Symbol = norbefenSymbol.Length > 6 ? PluginHelper.ConvertToESignalOptionSymbol(norbefenSymbol) : norbefenSymbol;
            }
            catch (Exception)
            {
                // An option symbol the helper can't read leaves Symbol null.
            }

            // An empty entry has length 0, so it takes the stock branch and arrives here as "". It
            // is treated as a failure and Symbol is reset to null, like a helper failure.
            if (String.IsNullOrEmpty(Symbol))
            {
                Symbol = null;
                labelResult.Text = "Unable to read the symbol \"" + norbefenSymbol + "\".";
                return;
            }

            // The label shows exactly the value that OK hands back.
            labelResult.Text = Symbol;
            buttonOK.Enabled = true;
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Enter looks the symbol up rather than accepting it, because AcceptButton is the Look up
        /// button. OK starts disabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelSymbol = new System.Windows.Forms.Label();
            this.textBoxSymbol = new System.Windows.Forms.TextBox();
            this.buttonLookup = new System.Windows.Forms.Button();
            this.labelResult = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelSymbol
            // 
            this.labelSymbol.AutoSize = true;
            this.labelSymbol.Location = new System.Drawing.Point(12, 15);
            this.labelSymbol.Name = "labelSymbol";
            this.labelSymbol.Size = new System.Drawing.Size(90, 13);
            this.labelSymbol.TabIndex = 0;
            this.labelSymbol.Text = "Norbefen symbol:";
            // 
            // textBoxSymbol
            // 
            this.textBoxSymbol.Location = new System.Drawing.Point(110, 12);
            this.textBoxSymbol.Name = "textBoxSymbol";
            this.textBoxSymbol.Size = new System.Drawing.Size(179, 20);
            this.textBoxSymbol.TabIndex = 1;
            // 
            // buttonLookup
            // 
            this.buttonLookup.Location = new System.Drawing.Point(295, 10);
            this.buttonLookup.Name = "buttonLookup";
            this.buttonLookup.Size = new System.Drawing.Size(75, 23);
            this.buttonLookup.TabIndex = 2;
            this.buttonLookup.Text = "Look up";
            this.buttonLookup.UseVisualStyleBackColor = true;
            this.buttonLookup.Click += new System.EventHandler(this.buttonLookup_Click);
            // 
            // labelResult
            // 
            this.labelResult.Location = new System.Drawing.Point(12, 40);
            this.labelResult.Name = "labelResult";
            this.labelResult.Size = new System.Drawing.Size(358, 23);
            this.labelResult.TabIndex = 3;
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Enabled = false;
            this.buttonOK.Location = new System.Drawing.Point(214, 70);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 4;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(295, 70);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // SymbolLookupForm
            // 
            this.AcceptButton = this.buttonLookup;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(384, 105);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.labelResult);
            this.Controls.Add(this.buttonLookup);
            this.Controls.Add(this.textBoxSymbol);
            this.Controls.Add(this.labelSymbol);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SymbolLookupForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Norbefen Symbol Lookup";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label labelSymbol;
        private System.Windows.Forms.TextBox textBoxSymbol;
        private System.Windows.Forms.Button buttonLookup;
        private System.Windows.Forms.Label labelResult;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
    }
}
