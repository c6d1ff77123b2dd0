/*
 * Lets the user pick one stored time-stamp service name from Settings.TSA. OK still closes with
 * DialogResult.OK on an empty list, so TSA_Name can then be null.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CryptoClient
{
  /// <summary>
  /// Выбор одной из сохраненных в настройках служб штампов времени; TSA_Name - имя выбранной службы.
  /// </summary>
  public class ChooseTSA : Form
  {
    private ListBox listBox_TSA;
    private Button button_OK;
    private Button button_Cancel;

    public string TSA_Name
    {
      get { return listBox_TSA.SelectedItem as string; }
    }

    public ChooseTSA(Settings settings)
    {
      InitializeComponent();
      // Names appear in the dictionary's enumeration order, and the first one is preselected.
      foreach (string name in settings.TSA.Keys)
        listBox_TSA.Items.Add(name);
      if (listBox_TSA.Items.Count > 0)
        listBox_TSA.SelectedIndex = 0;
    }

    private void InitializeComponent()
    {
      listBox_TSA = new ListBox();
      button_OK = new Button();
      button_Cancel = new Button();
      SuspendLayout();

      listBox_TSA.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      listBox_TSA.Location = new Point(12, 12);
      listBox_TSA.Name = "listBox_TSA";
      listBox_TSA.Size = new Size(310, 160);
      listBox_TSA.TabIndex = 0;
      listBox_TSA.DoubleClick += delegate { if (TSA_Name != null) { DialogResult = DialogResult.OK; } };

      button_OK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      button_OK.DialogResult = DialogResult.OK;
      button_OK.Location = new Point(166, 182);
      button_OK.Name = "button_OK";
      button_OK.Size = new Size(75, 23);
      button_OK.TabIndex = 1;
      button_OK.Text = "ОК";

      button_Cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      button_Cancel.DialogResult = DialogResult.Cancel;
      button_Cancel.Location = new Point(247, 182);
      button_Cancel.Name = "button_Cancel";
      button_Cancel.Size = new Size(75, 23);
      button_Cancel.TabIndex = 2;
      button_Cancel.Text = "Отмена";

      AcceptButton = button_OK;
      CancelButton = button_Cancel;
      ClientSize = new Size(334, 217);
      Controls.Add(listBox_TSA);
      Controls.Add(button_OK);
      Controls.Add(button_Cancel);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      Icon = Properties.Resources.fj_logo;
      MaximizeBox = false;
      MinimizeBox = false;
      Name = "ChooseTSA";
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterParent;
      Text = Properties.Resources.Text_ChooseTSA;
      ResumeLayout(false);
    }
  }
}
