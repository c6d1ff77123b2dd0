/*
 * Tests the Decrypt wizard from its certificates page in three cases. A file encrypted for a
 * certificate whose private key is in the store decrypts to the same bytes. A file for a
 * certificate that is not in the store is refused with a message. When several store certificates
 * match, the one among the decrypt defaults is preselected. EncryptedFile makes the input with
 * CMS.Encrypt in a temp file, and Wizard opens the wizard with one task already in its context.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using CryptoClient.Properties;
using CryptoClient.Wizard;
using SPS.Crypto;
using Xunit;

namespace CryptoClient.Tests
{
  public class DecryptTests
  {
    static string EncryptedFile(byte[] data, params X509Certificate2[] recipients)
    {
      string file = Path.GetTempFileName();
      using (Stream output = File.Create(file))
        CMS.Encrypt(new X509Certificate2Collection(recipients), new MemoryStream(data), output, done => true);
      return file;
    }

    /// <summary>
    /// The Decrypt wizard on its certificates page (as after Decrypt_Files) with one task.
    /// </summary>
    static Wizard<FileData_Decrypt> Wizard(string input, string output)
    {
      WizardContext<FileData_Decrypt> context = new WizardContext<FileData_Decrypt>();
      // The task gets the input size read from disk and the output path chosen by the test.
      context.Tasks.Add(new FileData_Decrypt(Guid.NewGuid(), input, new FileInfo(input).Length, output, null));
      // Page index 2 opens on Decrypt_Certificates, as the first test asserts.
      Wizard<FileData_Decrypt> wizard = new Wizard<FileData_Decrypt>(Resources.WizardConfig_Decrypt, context, 2, false, Resources.fj_logo);
      wizard.Show();
      return wizard;
    }

    [Fact]
    public void FileEncryptedForAStoreCertificateDecryptsToTheSameBytes()
    {
      TestCertificates.Made made = TestCertificates.Make("Decrypt Recipient");
      // Only the store copy, which has the key, can decrypt; made.Certificate alone is used to
      // encrypt.
      X509Certificate2 recipient = TestCertificates.ImportWithKey(made);
      byte[] data = new byte[70000];
      // The fixed seed gives the same 70000 bytes on every run.
      new Random(2).NextBytes(data);
      string input = EncryptedFile(data, made.Certificate), output = input + ".out";
      try
      {
        Ui.Run(() =>
        {
          Wizard<FileData_Decrypt> wizard = Wizard(input, output);
          Assert.IsType<Decrypt_Certificates>(wizard.Engine.ActivePage);
          Ui.Click(wizard.NextButton);
          Assert.IsType<Decrypt_Proceed>(wizard.Engine.ActivePage);
          // Back to the certificates and forward again lists the file once.
          Ui.Click(wizard.PrevButton);
          // Back on the certificates page the grid still has one row, so returning did not add the
          // task a second time.
          Assert.Equal(1, Ui.Find<DataGridView>(wizard.Engine.ActivePage, "dataGridView").Rows.Count);
          // The first Next returns to the proceed page and the second starts decrypting, which the
          // test waits on until the results page shows.
          Ui.Click(wizard.NextButton);
          Ui.Click(wizard.NextButton);
          Ui.WaitFor(() => wizard.Engine.ActivePage is Decrypt_Results);
          Assert.Equal(ProceedState.OK, wizard.Engine.Context.Tasks[0].Result.State);
          wizard.Close();
        });
        // The output is compared after Ui.Run returns and the wizard window is closed.
        Assert.Equal(data, File.ReadAllBytes(output));
      }
      finally
      {
        // Cleanup runs even when an assertion fails, so no test key stays in the My store.
        TestCertificates.Remove(StoreName.My, recipient);
        File.Delete(input);
        File.Delete(output);
      }
    }

    [Fact]
    public void FileWithoutAMatchingCertificateIsRefused()
    {
      // The stranger certificate is never imported, so nothing in the store matches the file's
      // recipient.
      string input = EncryptedFile(new byte[10], TestCertificates.Make("Decrypt Stranger").Certificate);
      try
      {
        Ui.Run(() =>
        {
          Wizard<FileData_Decrypt> wizard = Wizard(input, input + ".out");
          // The refusal message names the input file, and the wizard stays on the certificates
          // page.
          Assert.Contains(string.Format(Resources.Text_NoCertificate_ForFile, input), Ui.MessageText(() => Ui.Click(wizard.NextButton)));
          Assert.IsType<Decrypt_Certificates>(wizard.Engine.ActivePage);
          wizard.Close();
        });
      }
      finally
      {
        File.Delete(input);
      }
    }

    [Fact]
    public void SeveralMatchesTakeTheFirstDefaultCertificate()
    {
      TestCertificates.Made first = TestCertificates.Make("Decrypt First"), second = TestCertificates.Make("Decrypt Second");
      X509Certificate2 firstInStore = TestCertificates.ImportWithKey(first), secondInStore = TestCertificates.ImportWithKey(second);
      string input = EncryptedFile(new byte[10], first.Certificate, second.Certificate);
      // The test changes the collection Settings.Load returns and puts its old contents back in
      // finally.
      X509Certificate2Collection defaults = Settings.Load().DefaultCertificatesDecrypt;
      X509Certificate2[] saved = new X509Certificate2[defaults.Count];
      defaults.CopyTo(saved, 0);
      try
      {
        defaults.Clear();
        // Both certificates can decrypt, but only the second is a default, so it must be
        // preselected even though it is the later recipient.
        defaults.Add(second.Certificate);
        Ui.Run(() =>
        {
          Wizard<FileData_Decrypt> wizard = Wizard(input, input + ".out");
          DataGridView grid = Ui.Find<DataGridView>(wizard.Engine.ActivePage, "dataGridView");
          // The first grid row holds the chosen certificate in the Tag of its certificate cell.
          Assert.Equal(second.Certificate.Thumbprint, ((X509Certificate2)grid.Rows[0].Cells["Column_Certificate"].Tag).Thumbprint);
          wizard.Close();
        });
      }
      finally
      {
        defaults.Clear();
        defaults.AddRange(saved);
        TestCertificates.Remove(StoreName.My, firstInStore);
        TestCertificates.Remove(StoreName.My, secondInStore);
        File.Delete(input);
      }
    }
  }
}
