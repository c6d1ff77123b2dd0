/*
 * A co-signing wizard page lets the user optionally enable a CAdES address with its connection
 * settings, and pick TSAs for the message and signature timestamps. Activate enables both
 * navigation buttons and copies the values already held in FileData_CoSign into the controls.
 * Leaving the page in either direction writes them back through SaveTasks. The CAdES group box's
 * Tag carries the ConnectionSettings being edited between the address validation, the TSA chooser
 * and the settings dialog. Checking the CAdES box disables both timestamp views.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using CryptoClient.Properties;

namespace CryptoClient.Wizard
{
    public class CoSignDesignerHelper : SPS.UI.WinForms.Wizard.WizardPageBase<WizardContext<FileData_CoSign>>
    {
        public override Control InitialControl
        {
            // Focus starts on the wizard's Next button.
            get { return Context.Wizard.NextButton; }
        }
    }


    public class CoSign_CAdES : CoSignDesignerHelper
    {
        public CoSign_CAdES()
        {
            InitializeComponent();

            // Starts unchecked; LoadTasks checks it again only when CAdES settings were already
            // stored.
            collapsableGroupBox_CheckBox_CAdES.Checked = false;
            collapsableGroupBox_CheckBox_CAdES.Text = Resources.Text_IncludeCAdES;
            tsa_View_MessageTimestamp.Text = Resources.Text_IncludeMessageTimeStamp;
            tsa_View_SignatureTimestamp.Text = Resources.Text_IncludeSignatureTimeStamp;
        }

        public override void Activate()
        {
            Context.Wizard.PrevButton.Enabled = true;
            Context.Wizard.NextButton.Enabled = true;

            LoadTasks();
        }

        public override bool CanGoNextPage()
        {
            SaveTasks();
            return true;
        }

        public override bool CanGoPreviousPage()
        {
            SaveTasks();
            return true;
        }

        void LoadTasks()
        {
            // Only non-null stored values are copied into the controls, so nothing is cleared when
            // a value is null.
            if (FileData_CoSign.CAdES_ConnectionSettings != null)
            {
                collapsableGroupBox_CheckBox_CAdES.Checked = true;
                textBox_CAdES_Address.Text = FileData_CoSign.CAdES_ConnectionSettings.Uri;
                collapsableGroupBox_CheckBox_CAdES.Tag = FileData_CoSign.CAdES_ConnectionSettings;
            }

            if (FileData_CoSign.MessageTimestamp_TSA != null)
            {
                tsa_View_MessageTimestamp.TSA = FileData_CoSign.MessageTimestamp_TSA;
                tsa_View_MessageTimestamp.Checked = true;
            }
            if (FileData_CoSign.SignatureTimestamp_TSA != null)
            {
                tsa_View_SignatureTimestamp.TSA = FileData_CoSign.SignatureTimestamp_TSA;
                tsa_View_SignatureTimestamp.Checked = true;
            }
        }

        void SaveTasks()
        {
            // Cleared first so that an unchecked box always stores null.
            FileData_CoSign.CAdES_ConnectionSettings = null;
            if (collapsableGroupBox_CheckBox_CAdES.Checked)
            {
                // An empty address stores a new default ConnectionSettings. Otherwise the Tag is
                // used, which gives null if the Tag was never set or holds another type.
                FileData_CoSign.CAdES_ConnectionSettings = string.IsNullOrEmpty(textBox_CAdES_Address.Text) ? new ConnectionSettings() : collapsableGroupBox_CheckBox_CAdES.Tag as ConnectionSettings;
            }

            // Timestamp TSAs are saved even when their views are disabled by the CAdES box.
            FileData_CoSign.MessageTimestamp_TSA = tsa_View_MessageTimestamp.TSA;
            FileData_CoSign.SignatureTimestamp_TSA = tsa_View_SignatureTimestamp.TSA;
        }


        private void textBox_CAdES_Address_Validating(object sender, CancelEventArgs e)
        {
            // Empty text passes validation and leaves the Tag as it was.
            if (string.IsNullOrEmpty(textBox_CAdES_Address.Text))
            {
                return;
            }

            string address;
            // On success the text is replaced by the address IsUriValid returns. A new
            // ConnectionSettings replaces the Tag, which drops any changes made earlier in the
            // settings dialog.
            if (NetRoutines.IsUriValid(textBox_CAdES_Address.Text, out address, false))
            {
                textBox_CAdES_Address.Text = address;
                collapsableGroupBox_CheckBox_CAdES.Tag = new ConnectionSettings(textBox_CAdES_Address.Text);
            }
            else
            {
                // Cancelling the Validating event keeps focus in the text box until the address is
                // valid or emptied.
                e.Cancel = true;
            }
        }

        private void button_CAdES_Settings_Click(object sender, EventArgs e)
        {
            // The dialog opens only when CAdES is checked and an address is present. OK replaces
            // the Tag, and cancel keeps it.
            if (collapsableGroupBox_CheckBox_CAdES.Checked && !string.IsNullOrEmpty(textBox_CAdES_Address.Text))
            {
                var connectionSettingsPage = new ConnectionSettingsUI(false, false, collapsableGroupBox_CheckBox_CAdES.Tag as ConnectionSettings);
                if (connectionSettingsPage.ShowDialog() == DialogResult.OK)
                {
                    collapsableGroupBox_CheckBox_CAdES.Tag = connectionSettingsPage.ConnectionSettings;
                }
                connectionSettingsPage.Dispose();
            }
        }

        private void collapsableGroupBox_CheckBox_CAdES_CheckedChanged(object sender, EventArgs e)
        {
            // Both views are enabled exactly when the CAdES box is unchecked.
            tsa_View_MessageTimestamp.Enabled = tsa_View_SignatureTimestamp.Enabled = !collapsableGroupBox_CheckBox_CAdES.Checked;
        }

        private void button_CAdES_Choose_Click(object sender, EventArgs e)
        {
            // Settings are reloaded on each click, and the chosen name is used as the key into
            // settings.TSA for both the address and the new Tag.
            var settings = Settings.Load();
            var page= new ChooseTSA(settings);
            // A cancelled dialog or an empty name leaves the address and the Tag unchanged.
            if (page.ShowDialog() == DialogResult.OK && !string.IsNullOrEmpty(page.TSA_Name))
            {
                textBox_CAdES_Address.Text = settings.TSA[page.TSA_Name].Uri;
                collapsableGroupBox_CheckBox_CAdES.Tag = new ConnectionSettings(settings.TSA[page.TSA_Name]);
            }
            page.Dispose();
        }

        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The components container is disposed only during explicit disposal and only if it
            // was created.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        void InitializeComponent()
        {
            this.collapsableGroupBox_CheckBox_CAdES = new CryptoClient.CollapsableGroupBox_CheckBox();
            this.label_CAdES_Address = new System.Windows.Forms.Label();
            this.textBox_CAdES_Address = new System.Windows.Forms.TextBox();
            this.button_CAdES_Choose = new System.Windows.Forms.Button();
            this.button_CAdES_Settings = new System.Windows.Forms.Button();
            this.tsa_View_MessageTimestamp = new CryptoClient.TSA_View2();
            this.tsa_View_SignatureTimestamp = new CryptoClient.TSA_View2();
            this.collapsableGroupBox_CheckBox_CAdES.SuspendLayout();
            this.tsa_View_MessageTimestamp.SuspendLayout();
            this.tsa_View_SignatureTimestamp.SuspendLayout();
            this.SuspendLayout();
            // 
            // collapsableGroupBox_CheckBox_CAdES
            // 
            this.collapsableGroupBox_CheckBox_CAdES.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.collapsableGroupBox_CheckBox_CAdES.Collapsable = false;
            this.collapsableGroupBox_CheckBox_CAdES.Controls.Add(this.label_CAdES_Address);
            this.collapsableGroupBox_CheckBox_CAdES.Controls.Add(this.textBox_CAdES_Address);
            this.collapsableGroupBox_CheckBox_CAdES.Controls.Add(this.button_CAdES_Choose);
            this.collapsableGroupBox_CheckBox_CAdES.Controls.Add(this.button_CAdES_Settings);
            this.collapsableGroupBox_CheckBox_CAdES.Location = new System.Drawing.Point(5, 5);
            this.collapsableGroupBox_CheckBox_CAdES.Name = "collapsableGroupBox_CheckBox_CAdES";
            this.collapsableGroupBox_CheckBox_CAdES.Size = new System.Drawing.Size(690, 75);
            this.collapsableGroupBox_CheckBox_CAdES.TabIndex = 2;
            this.collapsableGroupBox_CheckBox_CAdES.TabStop = false;
            this.collapsableGroupBox_CheckBox_CAdES.CheckedChanged += new System.EventHandler(this.collapsableGroupBox_CheckBox_CAdES_CheckedChanged);
            // 
            // label_CAdES_Address
            // 
            this.label_CAdES_Address.Location = new System.Drawing.Point(5, 20);
            this.label_CAdES_Address.Name = "label_CAdES_Address";
            this.label_CAdES_Address.Size = new System.Drawing.Size(200, 20);
            this.label_CAdES_Address.TabIndex = 1;
            this.label_CAdES_Address.Text = global::CryptoClient.Properties.Resources.Text_TSA_Address2;
            this.label_CAdES_Address.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textBox_CAdES_Address
            // 
            this.textBox_CAdES_Address.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox_CAdES_Address.Location = new System.Drawing.Point(205, 20);
            this.textBox_CAdES_Address.Name = "textBox_CAdES_Address";
            this.textBox_CAdES_Address.Size = new System.Drawing.Size(445, 20);
            this.textBox_CAdES_Address.TabIndex = 2;
            this.textBox_CAdES_Address.Validating += new System.ComponentModel.CancelEventHandler(this.textBox_CAdES_Address_Validating);
            // 
            // button_CAdES_Choose
            // 
            this.button_CAdES_Choose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_CAdES_Choose.Location = new System.Drawing.Point(655, 20);
            this.button_CAdES_Choose.Name = "button_CAdES_Choose";
            this.button_CAdES_Choose.Size = new System.Drawing.Size(30, 20);
            this.button_CAdES_Choose.TabIndex = 4;
            this.button_CAdES_Choose.Text = CryptoClient.Properties.Resources.Text_Ellipsis;
            this.button_CAdES_Choose.UseVisualStyleBackColor = true;
            this.button_CAdES_Choose.Click += new System.EventHandler(this.button_CAdES_Choose_Click);
            // 
            // button_CAdES_Settings
            // 
            this.button_CAdES_Settings.Location = new System.Drawing.Point(205, 45);
            this.button_CAdES_Settings.Name = "button_CAdES_Settings";
            this.button_CAdES_Settings.Size = new System.Drawing.Size(90, 23);
            this.button_CAdES_Settings.TabIndex = 5;
            this.button_CAdES_Settings.Text = CryptoClient.Properties.Resources.Text_Settings;
            this.button_CAdES_Settings.UseVisualStyleBackColor = true;
            this.button_CAdES_Settings.Click += new System.EventHandler(this.button_CAdES_Settings_Click);
            // 
            // tsa_View_MessageTimestamp
            // 
            this.tsa_View_MessageTimestamp.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tsa_View_MessageTimestamp.Checked = false;
            this.tsa_View_MessageTimestamp.Location = new System.Drawing.Point(5, 85);
            this.tsa_View_MessageTimestamp.Name = "tsa_View_MessageTimestamp";
            this.tsa_View_MessageTimestamp.Size = new System.Drawing.Size(690, 150);
            this.tsa_View_MessageTimestamp.TabIndex = 1;
            this.tsa_View_MessageTimestamp.TabStop = false;
            // 
            // tsa_View_SignatureTimestamp
            // 
            this.tsa_View_SignatureTimestamp.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tsa_View_SignatureTimestamp.Checked = false;
            this.tsa_View_SignatureTimestamp.Location = new System.Drawing.Point(5, 245);
            this.tsa_View_SignatureTimestamp.Name = "tsa_View_SignatureTimestamp";
            this.tsa_View_SignatureTimestamp.Size = new System.Drawing.Size(690, 150);
            this.tsa_View_SignatureTimestamp.TabIndex = 2;
            this.tsa_View_SignatureTimestamp.TabStop = false;
            // 
            // CoSign_CAdES
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.collapsableGroupBox_CheckBox_CAdES);
            this.Controls.Add(this.tsa_View_MessageTimestamp);
            this.Controls.Add(this.tsa_View_SignatureTimestamp);
            this.Name = "AddSign_CAdES";
            this.Size = new System.Drawing.Size(700, 400);
            this.collapsableGroupBox_CheckBox_CAdES.ResumeLayout(true);
            this.tsa_View_MessageTimestamp.ResumeLayout(true);
            this.tsa_View_SignatureTimestamp.ResumeLayout(true);
            this.ResumeLayout(false);
        }

        #endregion

        IContainer components;
        CollapsableGroupBox_CheckBox collapsableGroupBox_CheckBox_CAdES;
        Label label_CAdES_Address;
        TextBox textBox_CAdES_Address;
        Button button_CAdES_Choose;
        Button button_CAdES_Settings;
        TSA_View2 tsa_View_MessageTimestamp;
        TSA_View2 tsa_View_SignatureTimestamp;
    }
}
