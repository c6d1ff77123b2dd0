/*
 * Checks the Licenses dialog opened from the main window: with no licence installed, its grid
 * holds a single row for the product with an empty expiry and the no-licence status.
 */
using System.Linq;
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
        // The dialog is modal, so Ui.Modal performs the click and hands the open dialog to check.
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
  }
}
