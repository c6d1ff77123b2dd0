// Stand-in for the outside licence library SPS.UI.License and its licence service, which cannot be had.
// The service always refuses: no product is licensed and every serial number is rejected.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SPS.UI.License
{
  public enum Product
  {
    CryptoClient
  }

  public static class License
  {
    /// <summary>Products the licence library knows of.</summary>
    public static string[] Products
    {
      get { return Enum.GetNames(typeof(Product)); }
    }

    public static bool IsProductInstalled(string Product)
    {
      return Array.IndexOf(Products, Product) >= 0;
    }

    /// <summary>End of the licence period, or null when the product has no licence.</summary>
    public static DateTime? GetValidTo(string Product)
    {
      return null;
    }

    /// <summary>Asks for a serial number and sends it to the licence service, which rejects it.</summary>
    public static bool EnterSerialNumber(string Product, IntPtr Owner)
    {
      using (Form form = new Form())
      {
        TextBox serial = new TextBox { Location = new Point(12, 32), Width = 260 };
        Button ok = new Button { Text = "ОК", DialogResult = DialogResult.OK, Location = new Point(116, 64) };
        Button cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Location = new Point(197, 64) };
        form.Controls.AddRange(new Control[] { new Label { Text = "Серийный номер (" + Product + "):", Location = new Point(12, 12), AutoSize = true }, serial, ok, cancel });
        form.Text = "Ввод серийного номера";
        form.ClientSize = new Size(284, 100);
        form.FormBorderStyle = FormBorderStyle.FixedDialog;
        form.AcceptButton = ok;
        form.CancelButton = cancel;
        form.StartPosition = FormStartPosition.CenterScreen;
        if (form.ShowDialog(Control.FromHandle(Owner)) != DialogResult.OK)
          return false;
      }
      MessageBox.Show("Серийный номер не принят службой лицензирования.", "Лицензия", MessageBoxButtons.OK, MessageBoxIcon.Error);
      return false;
    }
  }
}
