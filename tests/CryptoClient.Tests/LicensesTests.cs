using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CryptoClient.Properties;
using Xunit;

namespace CryptoClient.Tests
{
  public class LicensesTests
  {
    /// <summary>
    /// Opens Licenses from the Help tile, as the main window does, and hands its grid to check.
    /// </summary>
    static void InLicenses(System.Action<DataGridView> check)
    {
      Ui.Run(() =>
      {
        MainForm.Form main = new MainForm.Form();
        main.Show();
        Ui.Modal<Licenses>(() => Ui.Click(Ui.Find<MainForm.Item>(main, "Licenses")), licenses => check(Ui.Find<DataGridView>(licenses, "dataGridView")));
        main.Close();
      });
    }

    [Fact]
    public void LicensesListsTheProductWithoutALicence()
    {
      InLicenses(grid =>
      {
        DataGridViewRow row = Assert.Single(grid.Rows.Cast<DataGridViewRow>());
        Assert.Equal("CryptoClient", row.Tag);
        Assert.Equal("CryptoClient", row.Cells["Column_Product"].Value);
        Assert.Equal("", row.Cells["Column_ValidTo"].Value);
        Assert.Equal(Resources.Text_NoLicenseFound, row.Cells["Column_Status"].Value);
      });
    }

    [Fact]
    public void SerialNumberLinkOpensTheServiceDialogWhichRefusesTheNumber()
    {
      InLicenses(grid =>
      {
        string refusal = null;
        Ui.Modal<Form>(() => typeof(DataGridView).GetMethod("OnCellContentClick", BindingFlags.Instance | BindingFlags.NonPublic)
          .Invoke(grid, new object[] { new DataGridViewCellEventArgs(grid.Columns["Column_SerialNumber"].Index, 0) }), dialog =>
        {
          dialog.Controls.OfType<TextBox>().Single().Text = "1234-5678-9012";
          // The answer of the licence service comes in a message box once the dialog is closed with OK.
          Form[] open = Application.OpenForms.Cast<Form>().ToArray();
          Timer timer = new Timer { Interval = 100 };
          timer.Tick += delegate
          {
            Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && !open.Contains(f));
            if (box == null) return;
            timer.Stop();
            refusal = string.Join("\n", box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
              .Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(box)));
            box.Close();
          };
          timer.Start();
          Ui.Click((Button)dialog.AcceptButton);
        });
        Assert.Contains("не принят", refusal);
        Assert.Equal(Resources.Text_NoLicenseFound, grid.Rows[0].Cells["Column_Status"].Value);
      });
    }
  }
}
