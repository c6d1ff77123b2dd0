// Stand-in for the outside smart-card library SPS.Cards (its PIN dialog), which cannot be had.
using System.Drawing;
using System.Windows.Forms;

namespace SPS.Cards
{
  /// <summary>Asks for the PIN of the token with the given serial number.</summary>
  public class EnterPin : Form
  {
    private readonly TextBox textBox_Pin;

    public string Pin
    {
      get { return textBox_Pin.Text; }
    }

    public EnterPin(string Serial, bool Repeat)
    {
      Label label = new Label { Location = new Point(12, 12), Size = new Size(260, 32),
        Text = (Repeat ? "Неверный PIN-код. " : "") + "Введите PIN-код токена " + Serial + ":" };
      textBox_Pin = new TextBox { Name = "textBox_Pin", Location = new Point(12, 48), Width = 260, UseSystemPasswordChar = true };
      Button ok = new Button { Text = "ОК", DialogResult = DialogResult.OK, Location = new Point(116, 80) };
      Button cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Location = new Point(197, 80) };
      Controls.AddRange(new Control[] { label, textBox_Pin, ok, cancel });
      AcceptButton = ok;
      CancelButton = cancel;
      ClientSize = new Size(284, 115);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = MinimizeBox = false;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterParent;
      Text = "PIN-код";
    }
  }
}
