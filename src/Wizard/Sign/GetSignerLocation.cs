/*
 * Modal dialog for editing the signer location: country, locality and up to PostalAddressLines
 * lines of postal address. The constructor fills the boxes from the values passed in. OK keeps the
 * dialog open while the address has too many lines. After the dialog closes, the caller reads the
 * trimmed properties and SaveSignerLocation().
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CryptoClient.Wizard.Sign
{
  /// <summary>
  /// Местоположение подписчика (RFC 5126 SignerLocation): страна, населенный пункт и до шести строк почтового адреса;
  /// SaveSignerLocation() - пользователь просит сохранить значения по умолчанию.
  /// </summary>
  public class GetSignerLocation : Form
  {
    /// <summary>
    /// Upper limit on address lines that OK enforces, and the fixed length of the PostalAddress
    /// array.
    /// </summary>
    const int PostalAddressLines = 6;

    private Label label_Country;
    private TextBox textBox_Country;
    private Label label_Locality;
    private TextBox textBox_Locality;
    private Label label_PostalAddress;
    private TextBox textBox_PostalAddress;
    private CheckBox checkBox_Save;
    private Button button_OK;
    private Button button_Cancel;

    public string Country
    {
      get { return textBox_Country.Text.Trim(); }
    }

    public string Locality
    {
      get { return textBox_Locality.Text.Trim(); }
    }

    /// <summary>
    /// Всегда шесть строк (пустые - ""), чтобы при сохранении по умолчанию не оставались прежние строки.
    /// </summary>
    public string[] PostalAddress
    {
      get
      {
        string[] lines = textBox_PostalAddress.Lines;
        string[] result = new string[PostalAddressLines];
        // Example: lines "Main St" and " 5 " give { "Main St", "5", "", "", "", "" }.
        for (int i = 0; i < result.Length; i++)
          result[i] = i < lines.Length ? lines[i].Trim() : "";
        return result;
      }
    }

    public GetSignerLocation(string Country, string Locality, string[] PostalAddress)
    {
      InitializeComponent();
      textBox_Country.Text = Country ?? "";
      textBox_Locality.Text = Locality ?? "";
      // Null and empty entries are dropped, so a six-line array with blank tails shows only its
      // filled lines, and blank lines in the middle close up.
      if (PostalAddress != null)
        textBox_PostalAddress.Lines = Array.FindAll(PostalAddress, s => !String.IsNullOrEmpty(s));
    }

    public bool SaveSignerLocation()
    {
      return checkBox_Save.Checked;
    }

    private void button_OK_Click(object sender, EventArgs e)
    {
      if (textBox_PostalAddress.Lines.Length > PostalAddressLines)
      {
        MessageBox.Show(String.Format("Почтовый адрес может содержать не более {0} строк.", PostalAddressLines), Properties.Resources.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        // Resetting DialogResult to None cancels the close that button_OK's DialogResult.OK would
        // cause, so the user can shorten the address.
        DialogResult = DialogResult.None;
      }
    }

    private void InitializeComponent()
    {
      label_Country = new Label();
      textBox_Country = new TextBox();
      label_Locality = new Label();
      textBox_Locality = new TextBox();
      label_PostalAddress = new Label();
      textBox_PostalAddress = new TextBox();
      checkBox_Save = new CheckBox();
      button_OK = new Button();
      button_Cancel = new Button();
      SuspendLayout();

      label_Country.Location = new Point(12, 15);
      label_Country.Name = "label_Country";
      label_Country.Size = new Size(120, 20);
      label_Country.Text = "Страна:";
      label_Country.TextAlign = ContentAlignment.MiddleRight;

      textBox_Country.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      textBox_Country.Location = new Point(138, 15);
      textBox_Country.Name = "textBox_Country";
      textBox_Country.Size = new Size(264, 20);
      textBox_Country.TabIndex = 0;

      label_Locality.Location = new Point(12, 41);
      label_Locality.Name = "label_Locality";
      label_Locality.Size = new Size(120, 20);
      label_Locality.Text = "Населенный пункт:";
      label_Locality.TextAlign = ContentAlignment.MiddleRight;

      textBox_Locality.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      textBox_Locality.Location = new Point(138, 41);
      textBox_Locality.Name = "textBox_Locality";
      textBox_Locality.Size = new Size(264, 20);
      textBox_Locality.TabIndex = 1;

      label_PostalAddress.Location = new Point(12, 67);
      label_PostalAddress.Name = "label_PostalAddress";
      label_PostalAddress.Size = new Size(120, 20);
      label_PostalAddress.Text = "Почтовый адрес:";
      label_PostalAddress.TextAlign = ContentAlignment.MiddleRight;

      textBox_PostalAddress.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      textBox_PostalAddress.AcceptsReturn = true;
      textBox_PostalAddress.Location = new Point(138, 67);
      textBox_PostalAddress.Multiline = true;
      textBox_PostalAddress.Name = "textBox_PostalAddress";
      textBox_PostalAddress.ScrollBars = ScrollBars.Vertical;
      textBox_PostalAddress.Size = new Size(264, 90);
      textBox_PostalAddress.TabIndex = 2;

      checkBox_Save.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      checkBox_Save.Location = new Point(138, 163);
      checkBox_Save.Name = "checkBox_Save";
      checkBox_Save.Size = new Size(264, 24);
      checkBox_Save.TabIndex = 3;
      checkBox_Save.Text = "Использовать по умолчанию";

      button_OK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      button_OK.DialogResult = DialogResult.OK;
      button_OK.Location = new Point(246, 197);
      button_OK.Name = "button_OK";
      button_OK.Size = new Size(75, 23);
      button_OK.TabIndex = 4;
      button_OK.Text = "ОК";
      button_OK.Click += button_OK_Click;

      button_Cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      button_Cancel.DialogResult = DialogResult.Cancel;
      button_Cancel.Location = new Point(327, 197);
      button_Cancel.Name = "button_Cancel";
      button_Cancel.Size = new Size(75, 23);
      button_Cancel.TabIndex = 5;
      button_Cancel.Text = "Отмена";

      CancelButton = button_Cancel;
      ClientSize = new Size(414, 232);
      Controls.Add(label_Country);
      Controls.Add(textBox_Country);
      Controls.Add(label_Locality);
      Controls.Add(textBox_Locality);
      Controls.Add(label_PostalAddress);
      Controls.Add(textBox_PostalAddress);
      Controls.Add(checkBox_Save);
      Controls.Add(button_OK);
      Controls.Add(button_Cancel);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      Icon = Properties.Resources.fj_logo;
      MaximizeBox = false;
      MinimizeBox = false;
      Name = "GetSignerLocation";
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterParent;
      Text = "Местоположение подписчика";
      ResumeLayout(false);
      PerformLayout();
    }
  }
}
