/*
 * Drives the encrypt wizard inside Ui.Run, starting it at a chosen page index, showing it, and
 * checking how the active page reacts before the test closes or disposes it.
 */
using System.IO;
using CryptoClient.Properties;
using CryptoClient.Wizard;
using SPS.UI.WinForms.Wizard.Common;
using Xunit;

namespace CryptoClient.Tests
{
  public class WizardTests
  {
    /// <summary>
    /// The start index picks the first page: 1 opens Encrypt_Files and 3 opens Encrypt_Proceed, as
    /// the tests' cast and type check assume.
    /// </summary>
    static Wizard<FileData_Encrypt> EncryptWizard(int start)
    {
      // As MainForm.Form.Encrypt_Click creates it.
      return new Wizard<FileData_Encrypt>(Resources.WizardConfig_Encrypt, new WizardContext<FileData_Encrypt>(), start, false, Resources.fj_logo);
    }

    [Fact]
    public void FilesPageRefusesNextWithoutFilesAndListsAddedFiles()
    {
      string file = Path.GetTempFileName();
      // 1123 bytes is about 1.097 KB, so the size tooltip should read "1,1" with a comma decimal
      // separator.
      File.WriteAllBytes(file, new byte[1123]);
      try
      {
        Ui.Run(() =>
        {
          Wizard<FileData_Encrypt> wizard = EncryptWizard(1);
          wizard.Show();
          Encrypt_Files page = (Encrypt_Files)wizard.Engine.ActivePage;

          // With an empty grid, Next only shows the no-files message and the page stays active.
          Assert.Contains(Resources.Base_Files_NoFiles, Ui.MessageText(() => Ui.Click(wizard.NextButton)));
          Assert.Same(page, wizard.Engine.ActivePage);

          FilesGrid grid = Ui.Find<FilesGrid>(page, "filesGrid");
          grid.AddFiles(new[] { file });
          Assert.Equal(1, grid.Rows.Count);
          Assert.Equal("1,1 " + Resources.ByteConverter_Kilobyte, grid.Rows[0].Cells["Column_Length"].ToolTipText);
          Assert.Equal(file + Resources.DefaultEncryptExtension, grid.GetRowsOutputFile(grid.Rows[0]).Text);
          wizard.Close();
        });
      }
      finally
      {
        // Runs even when an assertion fails, so the temp file is always removed.
        File.Delete(file);
      }
    }
  
    [Fact]
    public void ClosingFromTheProceedPageAsksThePage()
    {
      Ui.Run(() =>
      {
        Wizard<FileData_Encrypt> wizard = EncryptWizard(3);
        wizard.Show();
        Assert.IsType<Encrypt_Proceed>(wizard.Engine.ActivePage);
        // The page asks whether to close; the question is dismissed without a yes.
        Assert.Contains(SPS.UI.WinForms.Wizard.UIStrings.QCloseWizard, Ui.MessageText(() => wizard.Close()));
        // The close question was declined, so the form lives on and must be disposed explicitly.
        Assert.False(wizard.IsDisposed);
        wizard.Dispose();
      });
    }
  }
}
