/*
 * Lets the user trade an authorization code for an access token in a fixed-size dialog. The
 * Authorize click sends the trimmed code to AuthorizationController.GetAccessToken. A null token
 * shows a message and keeps the dialog open. A token becomes a NorbefenConnectionSettings and
 * closes the dialog with DialogResult.OK. Cancel closes with DialogResult.Cancel and leaves
 * ConnectionSettings unset.
 */
using System;
using System.Windows.Forms;
using InteractiveData.eSignalDesktop.Trading;
using Norbefen.ESignal.Plugin.Extensions;
using Norbefen.ESignal.Plugin.Models;

namespace Norbefen.ESignal.Plugin.Views
{
    /// <summary>
    /// Connection Settings page: exchanges the authorization code the user got from Norbefen for an
    /// access token, and hands the resulting settings to the platform.
    /// </summary>
    public class ConnectionSettingsForm : Form, IConnectionSettingsPage
    {
        public ConnectionSettingsForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null until an authorization succeeded.
        /// </summary>
        public ConnectionSettings ConnectionSettings { get; private set; }

        private void buttonAuthorize_Click(object sender, EventArgs e)
        {
            // The trimmed code is both sent and stored, so pasted spaces never reach the settings.
            string authCode = textBoxAuthCode.Text.Trim();
            NorbefenAccessToken accessToken = AuthorizationController.GetAccessToken(authCode);

            // An empty code, a refused or a failed exchange all give null; the page stays open.
            if (accessToken == null)
            {
                labelStatus.Text = "Authorization failed. Check the authorization code and try again.";
                return;
            }

            // ConnectionSettings is filled before DialogResult is set, so a caller that sees OK
            // finds it ready.
            ConnectionSettings = new NorbefenConnectionSettings(authCode, accessToken);
            DialogResult = DialogResult.OK;
            Close();
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// AcceptButton makes Enter run the Authorize handler, and CancelButton makes Escape act as
        /// the Cancel button.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelAuthCode = new System.Windows.Forms.Label();
            this.textBoxAuthCode = new System.Windows.Forms.TextBox();
            this.buttonAuthorize = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.labelStatus = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelAuthCode
            // 
            this.labelAuthCode.AutoSize = true;
            this.labelAuthCode.Location = new System.Drawing.Point(12, 15);
            this.labelAuthCode.Name = "labelAuthCode";
            this.labelAuthCode.Size = new System.Drawing.Size(100, 13);
            this.labelAuthCode.TabIndex = 0;
            this.labelAuthCode.Text = "Authorization code:";
            // 
            // textBoxAuthCode
            // 
            this.textBoxAuthCode.Location = new System.Drawing.Point(120, 12);
            this.textBoxAuthCode.Name = "textBoxAuthCode";
            this.textBoxAuthCode.Size = new System.Drawing.Size(250, 20);
            this.textBoxAuthCode.TabIndex = 1;
            // 
            // buttonAuthorize
            // 
            this.buttonAuthorize.Location = new System.Drawing.Point(214, 70);
            this.buttonAuthorize.Name = "buttonAuthorize";
            this.buttonAuthorize.Size = new System.Drawing.Size(75, 23);
            this.buttonAuthorize.TabIndex = 2;
            this.buttonAuthorize.Text = "Authorize";
            this.buttonAuthorize.UseVisualStyleBackColor = true;
            this.buttonAuthorize.Click += new System.EventHandler(this.buttonAuthorize_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(295, 70);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // labelStatus
            // 
            this.labelStatus.Location = new System.Drawing.Point(12, 40);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(358, 23);
            this.labelStatus.TabIndex = 4;
            // 
            // ConnectionSettingsForm
            // 
            this.AcceptButton = this.buttonAuthorize;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(384, 105);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonAuthorize);
            this.Controls.Add(this.textBoxAuthCode);
            this.Controls.Add(this.labelAuthCode);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConnectionSettingsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Norbefen Connection Settings";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label labelAuthCode;
        private System.Windows.Forms.TextBox textBoxAuthCode;
        private System.Windows.Forms.Button buttonAuthorize;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Label labelStatus;
    }
}
