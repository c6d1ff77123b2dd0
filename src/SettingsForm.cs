/*
 * Builds its tabs in code from the title arrays and binds each control to a Settings field purely
 * by array index. GreetingTitles, CertificateTitles, the greeting and certificate arrays built
 * from Settings, and the assignments in button_OK_Click must therefore all list items in the same
 * order. Values are copied into the controls once, in the constructor, and are written back only
 * in the OK handler.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace CryptoClient
{
  /// <summary>
  /// Настройки программы: страницы приветствия мастеров, сертификаты по умолчанию, службы штампов времени
  /// и автоматическое обновление. OK записывает значения в Settings.Load() и сохраняет их, Отмена ничего не меняет.
  /// </summary>
  public class SettingsForm : Form
  {
    private TabControl tabControl;
    private CheckBox[] checkBox_Greeting;
    private ChooseCertificate[] chooseCertificate;
    private TSA_View tsa_View;
    private ComboBox comboBox_AutoUpdate;
    private Button button_OK;
    private Button button_Cancel;

    static readonly string[] GreetingTitles = { "Шифрование файлов", "Расшифрование файлов", "Подпись файлов", "Проверка подписи",
      "Добавление подписи", "Заверение подписи", "Удаление подписей" };
    static readonly string[] CertificateTitles = { "Шифрование", "Расшифрование", "Подпись", "Добавление подписи", "Заверение подписи" };
    static readonly string[] AutoUpdateTitles = { "Не проверять", "Ежедневно", "Еженедельно", "Ежемесячно" };

    public SettingsForm()
    {
      InitializeComponent();

      Settings s = Settings.Load();
      bool[] greeting = { s.ShowGreetingEncrypt, s.ShowGreetingDecrypt, s.ShowGreetingSign, s.ShowGreetingVerify,
        s.ShowGreetingAddSign, s.ShowGreetingCoSign, s.ShowGreetingDeleteSign };
      for (int i = 0; i < greeting.Length; i++)
        checkBox_Greeting[i].Checked = greeting[i];
      X509Certificate2Collection[] certificates = Certificates(s);
      for (int i = 0; i < certificates.Length; i++)
        chooseCertificate[i].Certificates = certificates[i];
      // The view keeps the objects it is given and edits them, so it gets copies.
      Dictionary<string, ConnectionSettings> tsa = new Dictionary<string, ConnectionSettings>();
      foreach (KeyValuePair<string, ConnectionSettings> pair in s.TSA)
        tsa.Add(pair.Key, new ConnectionSettings(pair.Value));
      tsa_View.TSA = tsa;
      // The combo index is the enum's numeric value, so AutoUpdateTitles must stay in
      // AutoUpdateMode member order.
      comboBox_AutoUpdate.SelectedIndex = (int)s.AutoUpdate;
    }

    /// <summary>
    /// Returns the live collections held by Settings, in CertificateTitles order, not copies.
    /// </summary>
    static X509Certificate2Collection[] Certificates(Settings s)
    {
      return new X509Certificate2Collection[] { s.DefaultCertificatesEncrypt, s.DefaultCertificatesDecrypt, s.DefaultCertificatesSign,
        s.DefaultCertificatesAddSign, s.DefaultCertificatesCoSign };
    }

    private void button_OK_Click(object sender, EventArgs e)
    {
      if (!ValidateChildren())
      {
        // Clearing the DialogResult set by the OK button keeps the form open when a child control
        // fails validation.
        DialogResult = DialogResult.None;
        return;
      }
      Settings s = Settings.Load();
      s.ShowGreetingEncrypt = checkBox_Greeting[0].Checked;
      s.ShowGreetingDecrypt = checkBox_Greeting[1].Checked;
      s.ShowGreetingSign = checkBox_Greeting[2].Checked;
      s.ShowGreetingVerify = checkBox_Greeting[3].Checked;
      s.ShowGreetingAddSign = checkBox_Greeting[4].Checked;
      s.ShowGreetingCoSign = checkBox_Greeting[5].Checked;
      s.ShowGreetingDeleteSign = checkBox_Greeting[6].Checked;
      X509Certificate2Collection[] certificates = Certificates(s);
      for (int i = 0; i < certificates.Length; i++)
      {
        // The settings' collections are refilled in place rather than replaced, so other holders
        // of these collection objects see the new contents.
        certificates[i].Clear();
        certificates[i].AddRange(chooseCertificate[i].Certificates);
      }
      // Replaces the dictionary with the view's edited copies; Save then rewrites the whole
      // registry key.
      s.TSA = tsa_View.TSA;
      s.AutoUpdate = (Settings.AutoUpdateMode)comboBox_AutoUpdate.SelectedIndex;
      Settings.Save();
    }

    /// <summary>
    /// Cancel has CausesValidation turned off, so it can close the form even while a field holds
    /// invalid input.
    /// </summary>
    private void InitializeComponent()
    {
      tabControl = new TabControl();
      button_OK = new Button();
      button_Cancel = new Button();
      SuspendLayout();

      tabControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      tabControl.Location = new Point(8, 8);
      tabControl.Name = "tabControl";
      tabControl.Size = new Size(504, 300);
      tabControl.TabIndex = 0;

      TabPage page = new TabPage("Мастера") { Name = "tabPage_Greeting" };
      page.Controls.Add(new Label { Text = "Показывать страницу приветствия в мастерах:", Location = new Point(8, 8), AutoSize = true });
      checkBox_Greeting = new CheckBox[GreetingTitles.Length];
      for (int i = 0; i < GreetingTitles.Length; i++)
      {
        checkBox_Greeting[i] = new CheckBox { Text = GreetingTitles[i], Name = "checkBox_Greeting" + i, Location = new Point(16, 32 + i * 24), Size = new Size(300, 20) };
        page.Controls.Add(checkBox_Greeting[i]);
      }
      tabControl.TabPages.Add(page);

      chooseCertificate = new ChooseCertificate[CertificateTitles.Length];
      for (int i = 0; i < CertificateTitles.Length; i++)
      {
        page = new TabPage(CertificateTitles[i]) { Name = "tabPage_Certificates" + i };
        chooseCertificate[i] = new ChooseCertificate { Name = "chooseCertificate" + i, Dock = DockStyle.Fill };
        page.Controls.Add(chooseCertificate[i]);
        tabControl.TabPages.Add(page);
      }

      page = new TabPage("Штампы времени") { Name = "tabPage_TSA" };
      tsa_View = new TSA_View { Name = "tsa_View", Dock = DockStyle.Fill };
      page.Controls.Add(tsa_View);
      tabControl.TabPages.Add(page);

      page = new TabPage("Обновление") { Name = "tabPage_Update" };
      page.Controls.Add(new Label { Text = Properties.Resources.Text_AutoCheckForUpdates, Location = new Point(8, 8), AutoSize = true });
      comboBox_AutoUpdate = new ComboBox { Name = "comboBox_AutoUpdate", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(16, 32), Size = new Size(200, 21) };
      comboBox_AutoUpdate.Items.AddRange(AutoUpdateTitles);
      page.Controls.Add(comboBox_AutoUpdate);
      tabControl.TabPages.Add(page);

      button_OK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      button_OK.DialogResult = DialogResult.OK;
      button_OK.Location = new Point(356, 316);
      button_OK.Name = "button_OK";
      button_OK.Size = new Size(75, 23);
      button_OK.TabIndex = 1;
      button_OK.Text = "ОК";
      button_OK.Click += new EventHandler(button_OK_Click);

      button_Cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      button_Cancel.CausesValidation = false;
      button_Cancel.DialogResult = DialogResult.Cancel;
      button_Cancel.Location = new Point(437, 316);
      button_Cancel.Name = "button_Cancel";
      button_Cancel.Size = new Size(75, 23);
      button_Cancel.TabIndex = 2;
      button_Cancel.Text = "Отмена";

      AcceptButton = button_OK;
      CancelButton = button_Cancel;
      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      ClientSize = new Size(520, 347);
      Controls.Add(tabControl);
      Controls.Add(button_OK);
      Controls.Add(button_Cancel);
      Icon = Properties.Resources.fj_logo;
      MinimizeBox = false;
      MinimumSize = new Size(536, 385);
      Name = "SettingsForm";
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterScreen;
      Text = Properties.Resources.Text_Settings2;
      ResumeLayout(false);
    }
  }
}
