/*
 * Main window of the client: a left panel of four navigation entries switches which of three
 * sections is shown, and each section lists command items whose handlers open modal dialogs. Most
 * signing and encryption commands follow one sequence: seed a static FileData type from fields of
 * the object returned by Settings.Load(), run a Wizard over that type modally, write the user's
 * choices back into those fields through out arguments, and dispose the wizard. Settings.Save()
 * runs when the form closes, so choices from any wizard run are written then.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SPS.UI.WinForms;
using CryptoClient.Update;
using CryptoClient.MainForm;

namespace CryptoClient.MainForm
{
    /// <summary>
    /// Sections all sit at (174, 0) on top of each other; only the visibility flags set by
    /// SetSection decide which one the user sees.
    /// </summary>
    public class Form : System.Windows.Forms.Form
    {
        private IContainer components;
        private LeftPanel LeftPanel;
        private Section Section_Crypt;
        private Section Section_Sign;
        private Section Section_Help;

        /// <summary>
        /// Конструктор
        /// </summary>
        public Form()
        {
            // Must run first: LeftPanel and the Section fields stay null until InitializeComponent
            // creates them.
            InitializeComponent();

            // Each entry gets a key, a caption from resources and the handler to call; the Exit
            // entry closes the form rather than switching sections.
            LeftPanel.Items = new List<LeftPanelItem>
                              {
                                  new LeftPanelItem("Crypt", Properties.Resources.Text_Encrypt, LeftPanel_Crypt_Click),
                                  new LeftPanelItem("Sign", Properties.Resources.Text_Sign, LeftPanel_Sign_Click),
                                  new LeftPanelItem("Help", Properties.Resources.Text_Help, LeftPanel_Help_Click),
                                  new LeftPanelItem("Exit", Properties.Resources.Text_Exit, LeftPanel_Exit_Click)
                              };

            Section_Crypt.Label.Text = Properties.Resources.Text_Encrypt;
            Section_Crypt.Items = new List<Item>
                                  {
                                      new Item("Encrypt", Properties.Resources.Command_Encrypt, Properties.Resources.Command_EncryptDescription, Encrypt_Click),
                                      new Item("Decrypt", Properties.Resources.Command_Decrypt, Properties.Resources.Command_DecryptDescription, Decrypt_Click)
                                  };

            Section_Sign.Label.Text = Properties.Resources.Text_CMS;
            Section_Sign.Items = new List<Item>
                                 {
                                     new Item("Sign", Properties.Resources.Command_Sign, Properties.Resources.Command_SignDescription, Sign_Click),
                                     new Item("Verify", Properties.Resources.Command_Verify, Properties.Resources.Command_VerifyDescription, Verify_Click),
                                     new Item("AddSign", Properties.Resources.Text_Add, Properties.Resources.Command_AddSignDescription, AddSign_Click),
                                     new Item("CoSign", Properties.Resources.Command_CoSign, Properties.Resources.Command_CoSignDescription, CoSign_Click),
                                     new Item("DeleteSign", Properties.Resources.Command_DeleteSign, Properties.Resources.Command_DeleteSignDescription, DeleteSign_Click)
                                 };

            Section_Help.Label.Text = Properties.Resources.Text_Help;
            Section_Help.Items = new List<Item>
                                 {
                                     new Item("About", Properties.Resources.Command_About, Properties.Resources.Command_AboutDescription, About_Click),
                                     new Item("Licenses", Properties.Resources.Command_Licenses, Properties.Resources.Command_LicensesDescription, Licenses_Click),
                                     new Item("Update", Properties.Resources.Command_Update, Properties.Resources.Command_UpdateDescription, Update_Click),
                                     new Item("Settings", Properties.Resources.Text_Settings2, Properties.Resources.Text_Settings3, Settings_Click)
                                 };

            // Starts on the encryption section; without this call all three sections would stay
            // visible at once.
            SetSection(Section_Crypt);
        }

        /// <summary>
        /// Обработка событий закрытия формы
        /// </summary>
        private void Form_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Runs for every close, including the one started by the Exit entry through Close().
            Settings.Save();
        }

        /// <summary>
        /// Высвечивание определенного раздела
        /// </summary>
        private void SetSection(Section Section)
        {
            // Keeps exactly one section visible; any other argument, such as null, hides all
            // three.
            if (Section == Section_Crypt)
            {
                Section_Crypt.Visible = true;
                Section_Sign.Visible = false;
                Section_Help.Visible = false;
            }
            else if (Section == Section_Sign)
            {
                Section_Crypt.Visible = false;
                Section_Sign.Visible = true;
                Section_Help.Visible = false;
            }
            else if (Section == Section_Help)
            {
                Section_Crypt.Visible = false;
                Section_Sign.Visible = false;
                Section_Help.Visible = true;
            }
            else
            {
                Section_Crypt.Visible = false;
                Section_Sign.Visible = false;
                Section_Help.Visible = false;
            }
        }

        /// <summary>
        /// Реакция на нажатие кнопки Шифрование
        /// </summary>
        private void LeftPanel_Crypt_Click(object sender, EventArgs e)
        {
            SetSection(Section_Crypt);
        }

        /// <summary>
        /// Реакция на нажатие кнопки Электронная подпись
        /// </summary>
        private void LeftPanel_Sign_Click(object sender, EventArgs e)
        {
            SetSection(Section_Sign);
        }

        /// <summary>
        /// Реакция на нажатие кнопки Помощь
        /// </summary>
        private void LeftPanel_Help_Click(object sender, EventArgs e)
        {
            SetSection(Section_Help);
        }

        /// <summary>
        /// Реакция на нажатие кнопки Выход
        /// </summary>
        private void LeftPanel_Exit_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Реакция на нажатие кнопки Зашифровать
        /// </summary>
        private void Encrypt_Click(object sender, EventArgs e)
        {
            // Initialize is called on the type itself, so the state it sets is static and must be
            // in place before the wizard is constructed.
            FileData_Encrypt.Initialize(Settings.Load().Base64Encrypt, Settings.Load().DefaultCertificatesEncrypt);

            // The greeting setting picks the fourth argument: 0 when it is on, 1 when it is off.
            Wizard<FileData_Encrypt> Wizard = new Wizard<FileData_Encrypt>(Properties.Resources.WizardConfig_Encrypt,
                new WizardContext<FileData_Encrypt>(), Settings.Load().ShowGreetingEncrypt ? 0 : 1, false,
                Properties.Resources.fj_logo);
            // ShowDialog blocks until the wizard closes, so the Save call below reads the state
            // the user left.
            Wizard.ShowDialog();

            // The out argument writes straight into a field of the object Settings.Load() returns;
            // this compiles only because that object is a class instance rather than a struct
            // copy.
            FileData_Encrypt.Save(out Settings.Load().Base64Encrypt);
            // Disposed only after Save, so the wizard is released once its results have been
            // copied out.
            Wizard.Dispose();
        }

        /// <summary>
        /// Реакция на нажатие кнопки Расшифровать
        /// </summary>
        private void Decrypt_Click(object sender, EventArgs e)
        {
            // Unlike the other commands, this one reads only its greeting flag and writes nothing
            // back to settings.
            Wizard<FileData_Decrypt> Wizard = new Wizard<FileData_Decrypt>(
                Properties.Resources.WizardConfig_Decrypt,
                new WizardContext<FileData_Decrypt>(), Settings.Load().ShowGreetingDecrypt ? 0 : 1, false,
                Properties.Resources.fj_logo);
            Wizard.ShowDialog();
            Wizard.Dispose();
        }

        /// <summary>
        /// Реакция на нажатие кнопки Подписать
        /// </summary>
        private void Sign_Click(object sender, EventArgs e)
        {
            // The stored AttachedSign flag is passed negated as the second argument.
            FileData_Sign.Initialize(Settings.Load().Base64Sign, !Settings.Load().AttachedSign, Settings.Load().DefaultCertificatesSign);

            Wizard<FileData_Sign> Wizard = new Wizard<FileData_Sign>(Properties.Resources.WizardConfig_Sign,
                new WizardContext<FileData_Sign>(), Settings.Load().ShowGreetingSign ? 0 : 1, false,
                Properties.Resources.fj_logo);
            Wizard.ShowDialog();

            FileData_Sign.Save(out Settings.Load().Base64Sign, out Settings.Load().AttachedSign);
            Wizard.Dispose();
        }

        /// <summary>
        /// Реакция на нажатие кнопки Проверить
        /// </summary>
        private void Verify_Click(object sender, EventArgs e)
        {
            // Only the certificate-check flag is seeded; Save below writes the same field back
            // after the dialog closes.
            FileData_Verify.Initialize(Settings.Load().CheckCertificatesVerify);

            Wizard<FileData_Verify> Wizard = new Wizard<FileData_Verify>(
                Properties.Resources.WizardConfig_Verify,
                new WizardContext<FileData_Verify>(), Settings.Load().ShowGreetingVerify ? 0 : 1, false,
                Properties.Resources.fj_logo);
            Wizard.ShowDialog();

            FileData_Verify.Save(out Settings.Load().CheckCertificatesVerify);
            Wizard.Dispose();
        }

        /// <summary>
        /// Реакция на нажатие кнопки Добавить подпись
        /// </summary>
        private void AddSign_Click(object sender, EventArgs e)
        {
            FileData_AddSign.Initialize(Settings.Load().Base64AddSign, Settings.Load().DefaultCertificatesAddSign);

            Wizard<FileData_AddSign> Wizard = new Wizard<FileData_AddSign>(
                Properties.Resources.WizardConfig_AddSign,
                new WizardContext<FileData_AddSign>(), Settings.Load().ShowGreetingAddSign ? 0 : 1, false,
                Properties.Resources.fj_logo);
            Wizard.ShowDialog();

            FileData_AddSign.Save(out Settings.Load().Base64AddSign);
            Wizard.Dispose();
        }

        /// <summary>
        /// Реакция на нажатие кнопки Заверить подпись
        /// </summary>
        private void CoSign_Click(object sender, EventArgs e)
        {
            // Seeds three values but Save below writes back only two; DefaultCertificatesCoSign is
            // read, not updated.
            FileData_CoSign.Initialize(Settings.Load().Base64CoSign, Settings.Load().CheckCertificatesCoSign, Settings.Load().DefaultCertificatesCoSign);

            Wizard<FileData_CoSign> Wizard = new Wizard<FileData_CoSign>(
                Properties.Resources.WizardConfig_CoSign,
                new WizardContext<FileData_CoSign>(), Settings.Load().ShowGreetingCoSign ? 0 : 1, false,
                Properties.Resources.fj_logo);
            Wizard.ShowDialog();

            FileData_CoSign.Save(out Settings.Load().Base64CoSign, out Settings.Load().CheckCertificatesCoSign);
            Wizard.Dispose();
        }

        /// <summary>
        /// Реакция на нажатие кнопки Удалить подписи
        /// </summary>
        private void DeleteSign_Click(object sender, EventArgs e)
        {
            // Same bracket as the other commands: seed, show modally, save the two flags, dispose.
            FileData_DeleteSign.Initialize(Settings.Load().Base64DeleteSign, Settings.Load().CheckCertificatesDeleteSign);

            Wizard<FileData_DeleteSign> Wizard = new Wizard<FileData_DeleteSign>(
                Properties.Resources.WizardConfig_DeleteSign,
                new WizardContext<FileData_DeleteSign>(), Settings.Load().ShowGreetingDeleteSign ? 0 : 1, false,
                Properties.Resources.fj_logo);
            Wizard.ShowDialog();

            FileData_DeleteSign.Save(out Settings.Load().Base64DeleteSign, out Settings.Load().CheckCertificatesDeleteSign);
            Wizard.Dispose();
        }

        /// <summary>
        /// Реакция на нажатие кнопки Помощь-О программе
        /// </summary>
        private void About_Click(object sender, EventArgs e)
        {
            // The using block disposes the dialog after ShowDialog returns.
            using (About Dialog = new About())
                Dialog.ShowDialog();
        }

        /// <summary>
        /// Реакция на нажатие кнопки Помощь-Правовая информация
        /// </summary>
        private void Licenses_Click(object sender, EventArgs e)
        {
            // This dialog is the only one given the main form as its owner.
            using (Licenses Dialog = new Licenses())
                Dialog.ShowDialog(this);
        }

        /// <summary>
        /// Реакция на нажатие кнопки Помощь-Обновление программы
        /// </summary>
        private void Update_Click(object sender, EventArgs e)
        {
            // Disposed explicitly after the modal call instead of through a using block.
            UpdateDialog Update = new UpdateDialog(null);
            Update.ShowDialog();
            Update.Dispose();
        }

        /// <summary>
        /// Реакция на нажатие кнопки Помощь-Настройки
        /// </summary>
        private void Settings_Click(object sender, EventArgs e)
        {
            using (SettingsForm Dialog = new SettingsForm())
                Dialog.ShowDialog();
        }

        /// <summary>
        /// Releases the components container when present; base.Dispose then disposes the child
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout widths add up: 174 for LeftPanel plus 581 for each section gives the client width
        /// of 755.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Form));
            LeftPanel = new LeftPanel();
            Section_Crypt = new Section();
            Section_Sign = new Section();
            Section_Help = new Section();
            SuspendLayout();

            LeftPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            LeftPanel.Location = new Point(0, 0);
            LeftPanel.Name = "LeftPanel";
            LeftPanel.Size = new Size(174, 260);
            LeftPanel.TabIndex = 0;

            Section_Crypt.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Section_Crypt.BackColor = Color.White;
            Section_Crypt.Location = new Point(174, 0);
            Section_Crypt.Margin = new Padding(0);
            Section_Crypt.Name = "Section_Crypt";
            Section_Crypt.Size = new Size(581, 159);
            Section_Crypt.TabIndex = 1;

            Section_Sign.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Section_Sign.BackColor = Color.White;
            Section_Sign.Location = new Point(174, 0);
            Section_Sign.Margin = new Padding(0);
            Section_Sign.Name = "Section_Sign";
            Section_Sign.Size = new Size(581, 254);
            Section_Sign.TabIndex = 2;

            Section_Help.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Section_Help.BackColor = Color.White;
            Section_Help.Location = new Point(174, 0);
            Section_Help.Margin = new Padding(0);
            Section_Help.Name = "Section_Help";
            Section_Help.Size = new Size(581, 159);
            Section_Help.TabIndex = 3;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            ClientSize = new Size(755, 260);
            Controls.Add(Section_Help);
            Controls.Add(Section_Sign);
            Controls.Add(Section_Crypt);
            Controls.Add(LeftPanel);
            FormBorderStyle = FormBorderStyle.Sizable;
            Icon = Properties.Resources.fj_logo;
            MaximizeBox = false;
            MinimumSize = new Size(500, 250);
            Name = "Form";
            Text = Settings.Load().ProgramName;
            FormClosing += new FormClosingEventHandler(Form_FormClosing);
            ResumeLayout(false);
        }
    }
}
