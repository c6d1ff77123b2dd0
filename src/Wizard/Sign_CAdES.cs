/*
 * A wizard page collects three signing options into FileData_Sign: a CAdES server with its
 * connection settings, separate message and signature timestamp services, and whether to add the
 * signer location. The constructor builds the controls and fills any missing location fields from
 * the saved defaults. Activate copies FileData_Sign into the controls, and leaving the page in
 * either direction copies them back. The CAdES group box's Tag carries the current
 * ConnectionSettings between the address check, the choose and settings dialogs, and SaveTasks.
 * Checking the CAdES group clears and disables both timestamp views.
 */
using System;
using System.Web;
using System.Net.Sockets;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using CryptoClient.Wizard;

namespace CryptoClient.Wizard
{
    public class Sign_CAdES: SignDesignerHelper
    {
        #region Конструктор
        public Sign_CAdES()
        {
            InitializeComponent();
            // The CAdES group starts unchecked, and LoadTasks checks it only when FileData_Sign
            // already holds connection settings.
            collapsableGroupBox_CheckBox_CAdES.Checked = false;
            collapsableGroupBox_CheckBox_CAdES.Text = Properties.Resources.Text_IncludeCAdES;
            tsa_View_MessageTimestamp.Text = Properties.Resources.Text_IncludeMessageTimeStamp;
            tsa_View_SignatureTimestamp.Text = Properties.Resources.Text_IncludeSignatureTimeStamp;
            collapsableGroupBox_CheckBox_SignerLocation.Text = Properties.Resources.Text_IncludeSignerLocation;

            // This runs once per page instance, so only location fields that are still null take
            // the saved defaults.
            LoadSignerLocation();
        }
        #endregion

        #region Переопределенные методы
        /// <summary>
        /// Возвращает страницу, которую необходимо пропустить
        /// </summary>
        public override Boolean SkeepMe()
        {
            // The page is skipped in GOST token mode, and its options from an earlier visit do not apply there.
            if (FileData_Sign.TokenGostMode)
            {
                FileData_Sign.CAdES_ConnectionSettings = null;
                FileData_Sign.MessageTimestamp_TSA = FileData_Sign.SignatureTimestamp_TSA = null;
                FileData_Sign.SignerLocation = false;
            }
            // True tells the wizard to skip this page.
            return FileData_Sign.TokenGostMode;
        }

        /// <summary>
        /// Возникает при переходе на эту страницу
        /// </summary>
        public override void Activate()
        {
            Context.Wizard.PrevButton.Enabled = true;
            Context.Wizard.NextButton.Enabled = true;

            // LoadTasks only sets controls for non-null values and never unchecks them, so
            // controls keep their state from an earlier visit to this same instance.
            LoadTasks();
        }

        /// <summary>
        /// Условия перехода на следующую страницу
        /// </summary>
        public override Boolean CanGoNextPage()
        {
            // Saving on both Next and Previous keeps FileData_Sign in step with the controls
            // whichever way the user leaves, and neither direction is ever blocked.
            SaveTasks();
            return true;
        }

        /// <summary>
        /// Условия перехода на предидущую страницу
        /// </summary>
        public override Boolean CanGoPreviousPage()
        {
            SaveTasks();
            return true;
        }
        #endregion

        #region Задачи
        /// <summary>
        /// Загрузить задачи из File_Data
        /// </summary>
        void LoadTasks()
        {
            if (FileData_Sign.CAdES_ConnectionSettings != null)
            {
                this.collapsableGroupBox_CheckBox_CAdES.Checked = true;
                this.textBox_CAdES_Address.Text = FileData_Sign.CAdES_ConnectionSettings.Uri;
                // The whole settings object is kept in Tag, not just the Uri, so settings edited
                // in the dialog survive until SaveTasks.
                this.collapsableGroupBox_CheckBox_CAdES.Tag = FileData_Sign.CAdES_ConnectionSettings;
            }

            if (FileData_Sign.MessageTimestamp_TSA != null)
            {
                this.tsa_View_MessageTimestamp.TSA = FileData_Sign.MessageTimestamp_TSA;
                this.tsa_View_MessageTimestamp.Checked = true;
            }

            if (FileData_Sign.SignatureTimestamp_TSA != null)
            {
                this.tsa_View_SignatureTimestamp.TSA = FileData_Sign.SignatureTimestamp_TSA;
                this.tsa_View_SignatureTimestamp.Checked = true;
            }
            
            this.collapsableGroupBox_CheckBox_SignerLocation.Checked = FileData_Sign.SignerLocation;
        }
        
        /// <summary>
        /// Сохранить задачи в File_Data
        /// </summary>
        void SaveTasks()
        {
            // Cleared first, so an unchecked CAdES group always leaves no server in FileData_Sign.
            FileData_Sign.CAdES_ConnectionSettings = null;
            if (this.collapsableGroupBox_CheckBox_CAdES.Checked)
            {
                // An empty address stores a default ConnectionSettings; otherwise the object from
                // Tag is used, and the as cast yields null if Tag holds anything else.
                FileData_Sign.CAdES_ConnectionSettings = string.IsNullOrEmpty(this.textBox_CAdES_Address.Text) ?
                    new ConnectionSettings() : this.collapsableGroupBox_CheckBox_CAdES.Tag as ConnectionSettings;
            }

            // Both timestamp services are copied from the views as they report them, without
            // checking their Checked state here.
            FileData_Sign.MessageTimestamp_TSA = this.tsa_View_MessageTimestamp.TSA;

            FileData_Sign.SignatureTimestamp_TSA = this.tsa_View_SignatureTimestamp.TSA;

            FileData_Sign.SignerLocation = this.collapsableGroupBox_CheckBox_SignerLocation.Checked;
        }
        #endregion

        #region Server CAdES
        /// <summary>
        /// An empty address passes as it is. A valid one is rewritten in its normalized form, and
        /// Tag is replaced by fresh settings built from it. An invalid one cancels validation, so
        /// focus stays in the box.
        /// </summary>
        private void textBox_CAdES_Address_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Если адрес не указан
            if (string.IsNullOrEmpty(this.textBox_CAdES_Address.Text)) return;

            // Проверяется адрес
            string address;
            if (NetRoutines.IsUriValid(this.textBox_CAdES_Address.Text, out address, false))
            {
                this.textBox_CAdES_Address.Text = address; 
                // Every successful validation replaces Tag, so settings changed earlier in the
                // Settings dialog are lost when the address is validated again.
                this.collapsableGroupBox_CheckBox_CAdES.Tag = new ConnectionSettings(this.textBox_CAdES_Address.Text);
                return;
            }
            // Если введенный адрес не прошел проверку
            e.Cancel = true;
        }

        // Подключение
        private void button_CAdES_Settings_Click(object sender, EventArgs e)
        {
            if (this.collapsableGroupBox_CheckBox_CAdES.Checked && !string.IsNullOrEmpty(this.textBox_CAdES_Address.Text))
            {
                // The dialog opens only when the group is checked and an address is present, and
                // it starts from the settings currently in Tag.
                ConnectionSettingsUI set = new ConnectionSettingsUI(false, false, this.collapsableGroupBox_CheckBox_CAdES.Tag as ConnectionSettings);
                // If the dialog is cancelled, the previous settings in Tag stay in place.
                if (set.ShowDialog() == DialogResult.OK)
                    this.collapsableGroupBox_CheckBox_CAdES.Tag = set.ConnectionSettings;
            }
        }
        #endregion

        #region TSA
        /// <summary>
        /// A CAdES server and the separate timestamp views exclude each other. Checking the group
        /// unchecks and disables both views; unchecking it enables them again but does not restore
        /// their checks.
        /// </summary>
        private void collapsableGroupBox_CheckBox_CAdES_CheckedChanged(object sender, EventArgs e)
        {
            if (this.collapsableGroupBox_CheckBox_CAdES.Checked)
            {
                this.tsa_View_MessageTimestamp.Checked = this.tsa_View_SignatureTimestamp.Checked = false;
            }
            this.tsa_View_MessageTimestamp.Enabled = this.tsa_View_SignatureTimestamp.Enabled = !this.collapsableGroupBox_CheckBox_CAdES.Checked;
        }

        private void button_CAdES_Choose_Click(object sender, EventArgs e)
        {
            // Settings are loaded fresh, and the chosen name indexes s.TSA for both the address
            // and the full connection settings.
            Settings s = Settings.Load();
            ChooseTSA uiCh = new ChooseTSA(s);
            if (uiCh.ShowDialog() == DialogResult.OK && !string.IsNullOrEmpty(uiCh.TSA_Name))
            {
                // Setting Text from code does not raise Validating, so Tag is assigned here
                // directly.
                this.textBox_CAdES_Address.Text = s.TSA[uiCh.TSA_Name].Uri;
                this.collapsableGroupBox_CheckBox_CAdES.Tag = new ConnectionSettings(s.TSA[uiCh.TSA_Name]);
            }
        }
        #endregion

        #region SignerLocation
        /// <summary>
        /// Opens the location dialog filled with the current values. On cancel it returns false and
        /// leaves FileData_Sign unchanged. On OK it stores the values and, if the dialog asks for
        /// it, also saves them as defaults.
        /// </summary>
        private Boolean GetSignerLocation()
        {
            CryptoClient.Wizard.Sign.GetSignerLocation set 
                = new CryptoClient.Wizard.Sign.GetSignerLocation(
                    FileData_Sign.SignerLocation_Country, FileData_Sign.SignerLocation_Locality, FileData_Sign.SignerLocation_PostalAddress);
             
            if (set.ShowDialog() != DialogResult.OK)
                return false;

            // Запись в FileData_Sign
            FileData_Sign.SignerLocation_Country = set.Country;
            FileData_Sign.SignerLocation_Locality = set.Locality;
            FileData_Sign.SignerLocation_PostalAddress = set.PostalAddress;

            // Запись в настройки значений по умолчанию
            if (set.SaveSignerLocation())
            {
                Settings s = Settings.Load();
                s.DefaultSignerLocation["CountryName"] = set.Country;
                s.DefaultSignerLocation["LocalityName"] = set.Locality;
                // The six postal lines are saved as PostalAddress_1 to PostalAddress_6, matching the
                // keys read in LoadSignerLocation.
                for (int i = 0; i < set.PostalAddress.Length; i++)
                    s.DefaultSignerLocation["PostalAddress_" + (i + 1).ToString()] = set.PostalAddress[i];
                Settings.Save();
            }

            return true;
        }

        /// <summary>
        /// The text box is refreshed even if the dialog was cancelled, which then shows the
        /// unchanged values.
        /// </summary>
        private void button_EditSignerLocation_Click(object sender, EventArgs e)
        {
            GetSignerLocation();
            UpdateSignerLocationString();
        }

        /// <summary>
        /// Only null fields are filled, so an empty string already in FileData_Sign is kept. The
        /// country falls back to "RU" when neither FileData_Sign nor the defaults supply one. The
        /// postal loop follows the length of the existing array.
        /// </summary>
        private void LoadSignerLocation()
        {
            Settings s = Settings.Load();
            if (FileData_Sign.SignerLocation_Country == null)
                FileData_Sign.SignerLocation_Country = s.DefaultSignerLocation["CountryName"];
            if (FileData_Sign.SignerLocation_Country == null)
                FileData_Sign.SignerLocation_Country = "RU";
            if (FileData_Sign.SignerLocation_Locality == null)
                FileData_Sign.SignerLocation_Locality = s.DefaultSignerLocation["LocalityName"];
            for (int i = 0; i < FileData_Sign.SignerLocation_PostalAddress.Length; i++)
                if (FileData_Sign.SignerLocation_PostalAddress[i] == null)
                    FileData_Sign.SignerLocation_PostalAddress[i] = s.DefaultSignerLocation["PostalAddress_" + (i + 1).ToString()];

            UpdateSignerLocationString();
        }

        /// <summary>
        /// Joins the non-empty country, locality and postal lines with "; " and drops the trailing
        /// separator. For example, country "RU", locality "Kazan" and empty postal lines give "RU;
        /// Kazan; ", which becomes "RU; Kazan".
        /// </summary>
        private void UpdateSignerLocationString()
        {
            string del = "; ";
            this.textBox_SignerLocation.Text = string.Empty;
            if (!string.IsNullOrEmpty(FileData_Sign.SignerLocation_Country))
                this.textBox_SignerLocation.Text += FileData_Sign.SignerLocation_Country + del;
            if (!string.IsNullOrEmpty(FileData_Sign.SignerLocation_Locality))
                this.textBox_SignerLocation.Text += FileData_Sign.SignerLocation_Locality + del;
            foreach (string s in FileData_Sign.SignerLocation_PostalAddress)
                if (!string.IsNullOrEmpty(s))
                    this.textBox_SignerLocation.Text += s + del;
            // Every appended part ends with the separator, and the emptiness check keeps Substring
            // from running on text shorter than the separator.
            if (!string.IsNullOrEmpty(this.textBox_SignerLocation.Text) && this.textBox_SignerLocation.Text.Substring(this.textBox_SignerLocation.Text.Length - del.Length, del.Length) == del)
                this.textBox_SignerLocation.Text = this.textBox_SignerLocation.Text.Remove(this.textBox_SignerLocation.Text.Length - del.Length);
        }
        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Releases components created by the designer only during explicit disposal, not from
            // a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.collapsableGroupBox_CheckBox_CAdES = new CollapsableGroupBox_CheckBox();
            this.label_CAdES_Address = new System.Windows.Forms.Label();
            this.textBox_CAdES_Address = new System.Windows.Forms.TextBox();
            this.button_CAdES_Choose = new System.Windows.Forms.Button();
            this.button_CAdES_Settings = new System.Windows.Forms.Button();
            this.tsa_View_MessageTimestamp = new TSA_View2();
            this.tsa_View_SignatureTimestamp = new TSA_View2();
            this.collapsableGroupBox_CheckBox_SignerLocation = new CollapsableGroupBox_CheckBox();
            this.label_SignerLocation = new System.Windows.Forms.Label();
            this.button_EditSignerLocation = new System.Windows.Forms.Button();
            this.textBox_SignerLocation = new System.Windows.Forms.TextBox();
            this.collapsableGroupBox_CheckBox_CAdES.SuspendLayout();
            this.tsa_View_MessageTimestamp.SuspendLayout();
            this.tsa_View_SignatureTimestamp.SuspendLayout();
            this.collapsableGroupBox_CheckBox_SignerLocation.SuspendLayout();
            this.SuspendLayout();
            // 
            // collapsableGroupBox_CheckBox_CAdES
            // 
            this.collapsableGroupBox_CheckBox_CAdES.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.collapsableGroupBox_CheckBox_CAdES.Collapsable = false;
            this.collapsableGroupBox_CheckBox_CAdES.Controls.Add(this.label_CAdES_Address);
            this.collapsableGroupBox_CheckBox_CAdES.Controls.Add(this.textBox_CAdES_Address);
            this.collapsableGroupBox_CheckBox_CAdES.Controls.Add(this.button_CAdES_Choose);
            this.collapsableGroupBox_CheckBox_CAdES.Controls.Add(this.button_CAdES_Settings);
            this.collapsableGroupBox_CheckBox_CAdES.Location = new System.Drawing.Point(5, 5);
            this.collapsableGroupBox_CheckBox_CAdES.Name = "collapsableGroupBox_CheckBox_CAdES";
            this.collapsableGroupBox_CheckBox_CAdES.Size = new System.Drawing.Size(690, 50);
            this.collapsableGroupBox_CheckBox_CAdES.TabIndex = 2;
            this.collapsableGroupBox_CheckBox_CAdES.TabStop = false;
            this.collapsableGroupBox_CheckBox_CAdES.CheckedChanged += new System.EventHandler(this.collapsableGroupBox_CheckBox_CAdES_CheckedChanged);
            // 
            // label_CAdES_Address
            // 
            this.label_CAdES_Address.Location = new System.Drawing.Point(5, 20);
            this.label_CAdES_Address.Name = "label_CAdES_Address";
            this.label_CAdES_Address.Size = new System.Drawing.Size(179, 20);
            this.label_CAdES_Address.Text = CryptoClient.Properties.Resources.Text_TSA_Address2;
            this.label_CAdES_Address.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textBox_CAdES_Address
            // 
            this.textBox_CAdES_Address.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox_CAdES_Address.Location = new System.Drawing.Point(191, 20);
            this.textBox_CAdES_Address.Name = "textBox_CAdES_Address";
            this.textBox_CAdES_Address.Size = new System.Drawing.Size(357, 20);
            this.textBox_CAdES_Address.Validating += new System.ComponentModel.CancelEventHandler(this.textBox_CAdES_Address_Validating);
            // 
            // button_CAdES_Choose
            // 
            this.button_CAdES_Choose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_CAdES_Choose.Location = new System.Drawing.Point(558, 19);
            this.button_CAdES_Choose.Name = "button_CAdES_Choose";
            this.button_CAdES_Choose.Size = new System.Drawing.Size(30, 23);
            this.button_CAdES_Choose.TabIndex = 4;
            this.button_CAdES_Choose.Text = CryptoClient.Properties.Resources.Text_Ellipsis;
            this.button_CAdES_Choose.UseVisualStyleBackColor = true;
            this.button_CAdES_Choose.Click += new System.EventHandler(this.button_CAdES_Choose_Click);
            // 
            // button_CAdES_Settings
            // 
            this.button_CAdES_Settings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_CAdES_Settings.Location = new System.Drawing.Point(594, 19);
            this.button_CAdES_Settings.Name = "button_CAdES_Settings";
            this.button_CAdES_Settings.Size = new System.Drawing.Size(90, 23);
            this.button_CAdES_Settings.TabIndex = 5;
            this.button_CAdES_Settings.Text = CryptoClient.Properties.Resources.Text_Settings2;
            this.button_CAdES_Settings.UseVisualStyleBackColor = true;
            this.button_CAdES_Settings.Click += new System.EventHandler(this.button_CAdES_Settings_Click);
            // 
            // tsa_View_MessageTimestamp
            // 
            this.tsa_View_MessageTimestamp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.tsa_View_MessageTimestamp.Checked = false;
            this.tsa_View_MessageTimestamp.Location = new System.Drawing.Point(5, 61);
            this.tsa_View_MessageTimestamp.Name = "tsa_View_MessageTimestamp";
            this.tsa_View_MessageTimestamp.Size = new System.Drawing.Size(690, 140);
            this.tsa_View_MessageTimestamp.TabIndex = 1;
            this.tsa_View_MessageTimestamp.TabStop = false;
            this.tsa_View_MessageTimestamp.TSA = null;
            // 
            // tsa_View_SignatureTimestamp
            // 
            this.tsa_View_SignatureTimestamp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.tsa_View_SignatureTimestamp.Checked = false;
            this.tsa_View_SignatureTimestamp.Location = new System.Drawing.Point(5, 207);
            this.tsa_View_SignatureTimestamp.Name = "tsa_View_SignatureTimestamp";
            this.tsa_View_SignatureTimestamp.Size = new System.Drawing.Size(690, 140);
            this.tsa_View_SignatureTimestamp.TabIndex = 2;
            this.tsa_View_SignatureTimestamp.TabStop = false;
            this.tsa_View_SignatureTimestamp.TSA = null;
            // 
            // collapsableGroupBox_CheckBox_SignerLocation
            // 
            this.collapsableGroupBox_CheckBox_SignerLocation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.collapsableGroupBox_CheckBox_SignerLocation.Collapsable = false;
            this.collapsableGroupBox_CheckBox_SignerLocation.Controls.Add(this.label_SignerLocation);
            this.collapsableGroupBox_CheckBox_SignerLocation.Controls.Add(this.button_EditSignerLocation);
            this.collapsableGroupBox_CheckBox_SignerLocation.Controls.Add(this.textBox_SignerLocation);
            this.collapsableGroupBox_CheckBox_SignerLocation.Location = new System.Drawing.Point(5, 353);
            this.collapsableGroupBox_CheckBox_SignerLocation.Name = "collapsableGroupBox_CheckBox_SignerLocation";
            this.collapsableGroupBox_CheckBox_SignerLocation.Size = new System.Drawing.Size(690, 52);
            this.collapsableGroupBox_CheckBox_SignerLocation.TabIndex = 4;
            this.collapsableGroupBox_CheckBox_SignerLocation.TabStop = false;
            // 
            // label_SignerLocation
            // 
            this.label_SignerLocation.AutoSize = true;
            this.label_SignerLocation.Location = new System.Drawing.Point(5, 22);
            this.label_SignerLocation.Name = "label_SignerLocation";
            this.label_SignerLocation.Size = new System.Drawing.Size(98, 13);
            this.label_SignerLocation.Text = "Местоположение:";
            // 
            // button_EditSignerLocation
            // 
            this.button_EditSignerLocation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_EditSignerLocation.Location = new System.Drawing.Point(609, 17);
            this.button_EditSignerLocation.Name = "button_EditSignerLocation";
            this.button_EditSignerLocation.Size = new System.Drawing.Size(75, 23);
            this.button_EditSignerLocation.TabIndex = 2;
            this.button_EditSignerLocation.Text = CryptoClient.Properties.Resources.Text_Change;
            this.button_EditSignerLocation.UseVisualStyleBackColor = true;
            this.button_EditSignerLocation.Click += new System.EventHandler(this.button_EditSignerLocation_Click);
            // 
            // textBox_SignerLocation
            // 
            this.textBox_SignerLocation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox_SignerLocation.Enabled = false;
            this.textBox_SignerLocation.Location = new System.Drawing.Point(109, 19);
            this.textBox_SignerLocation.Name = "textBox_SignerLocation";
            this.textBox_SignerLocation.ReadOnly = true;
            this.textBox_SignerLocation.Size = new System.Drawing.Size(494, 20);
            // 
            // AddSign_CAdES
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.collapsableGroupBox_CheckBox_SignerLocation);
            this.Controls.Add(this.collapsableGroupBox_CheckBox_CAdES);
            this.Controls.Add(this.tsa_View_MessageTimestamp);
            this.Controls.Add(this.tsa_View_SignatureTimestamp);
            this.Name = "AddSign_CAdES";
            this.Size = new System.Drawing.Size(700, 410);
            this.collapsableGroupBox_CheckBox_CAdES.ResumeLayout(true);
            this.tsa_View_MessageTimestamp.ResumeLayout(true);
            this.tsa_View_SignatureTimestamp.ResumeLayout(true);
            this.collapsableGroupBox_CheckBox_SignerLocation.ResumeLayout(false);
            this.collapsableGroupBox_CheckBox_SignerLocation.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Besides holding the CAdES controls, this group's Tag holds the current
        /// ConnectionSettings used by SaveTasks.
        /// </summary>
        private CollapsableGroupBox_CheckBox collapsableGroupBox_CheckBox_CAdES;
        private System.Windows.Forms.Label label_CAdES_Address;
        private System.Windows.Forms.TextBox textBox_CAdES_Address;
        private System.Windows.Forms.Button button_CAdES_Choose;
        private System.Windows.Forms.Button button_CAdES_Settings;
        /// <summary>
        /// These two views hold the message and signature timestamp services, and they are disabled
        /// while the CAdES group is checked.
        /// </summary>
        private TSA_View2 tsa_View_MessageTimestamp;
        private TSA_View2 tsa_View_SignatureTimestamp;
        private CollapsableGroupBox_CheckBox collapsableGroupBox_CheckBox_SignerLocation;
        private System.Windows.Forms.Button button_EditSignerLocation;
        private System.Windows.Forms.TextBox textBox_SignerLocation;
        private System.Windows.Forms.Label label_SignerLocation;

        #endregion
    }
}
