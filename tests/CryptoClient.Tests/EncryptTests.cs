/*
 * Drives the encryption wizard from a chosen start page on the UI thread and checks the outcome.
 * The output must decrypt with Bouncy Castle to the original bytes. A failing file must not stop
 * the next one. Recipients with different key algorithms must be refused. The program's Main must
 * turn command-line files into wizard tasks. FileData_Encrypt.Initialize sets the options and
 * recipients before each wizard is built, and tasks are added to the WizardContext that the wizard
 * then processes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using CryptoClient.Properties;
using CryptoClient.Wizard;
using Org.BouncyCastle.Cms;
using Xunit;

namespace CryptoClient.Tests
{
  public class EncryptTests
  {
    /// <summary>
    /// start is the index of the first page shown: the tests use 3 for the proceed page and 2 for
    /// the certificates page.
    /// </summary>
    static Wizard<FileData_Encrypt> EncryptWizard(WizardContext<FileData_Encrypt> context, int start)
    {
      return new Wizard<FileData_Encrypt>(Resources.WizardConfig_Encrypt, context, start, false, Resources.fj_logo);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ProceedEncryptsForTheRecipient(bool base64)
    {
      TestCertificates.Made recipient = TestCertificates.Make("Encrypt Recipient");
      string input = Path.GetTempFileName(), output = input + ".enc";
      byte[] data = new byte[300000];
      // A fixed seed makes every run encrypt the same bytes.
      new Random(1).NextBytes(data);
      File.WriteAllBytes(input, data);
      try
      {
        Ui.Run(() =>
        {
          FileData_Encrypt.Initialize(base64, new X509Certificate2Collection(recipient.Certificate));
          WizardContext<FileData_Encrypt> context = new WizardContext<FileData_Encrypt>();
          // The arguments are an ID, the input path, its length and the output path.
          context.Tasks.Add(new FileData_Encrypt(Guid.NewGuid(), input, data.Length, output));
          Wizard<FileData_Encrypt> wizard = EncryptWizard(context, 3);
          wizard.Show();
          Assert.IsType<Encrypt_Proceed>(wizard.Engine.ActivePage);
          Ui.Click(wizard.NextButton);
          // Processing doesn't end at once, so the test waits for the results page.
          Ui.WaitFor(() => wizard.Engine.ActivePage is Encrypt_Results);
          Assert.Equal(ProceedState.OK, context.Tasks[0].Result.State);
          wizard.Close();
        });

        byte[] encrypted = File.ReadAllBytes(output);
        // DER output starts with the SEQUENCE byte 0x30, and its Base64 form doesn't, so the first
        // byte tells the two apart.
        Assert.Equal(base64, encrypted[0] != 0x30);
        if (base64)
          encrypted = Convert.FromBase64String(File.ReadAllText(output));
        // Single fails unless the message has exactly one recipient.
        RecipientInformation info = new CmsEnvelopedData(encrypted).GetRecipientInfos().GetRecipients().Cast<RecipientInformation>().Single();
        // Decrypts with the recipient's private key and compares the result with the input.
        Assert.Equal(data, info.GetContent(recipient.PrivateKey));
      }
      finally
      {
        File.Delete(input);
        File.Delete(output);
      }
    }

    [Fact]
    public void SkipConfirmedWhileAFileFailsLeavesTheNextFile()
    {
      TestCertificates.Made recipient = TestCertificates.Make("Encrypt Skip Recipient");
      string missing = Path.GetTempFileName(), input = Path.GetTempFileName();
      // GetTempFileName creates the file; deleting it leaves a path that the first task can't
      // open.
      File.Delete(missing);
      File.WriteAllBytes(input, new byte[1000]);
      try
      {
        Ui.Run(() =>
        {
          FileData_Encrypt.Initialize(false, new X509Certificate2Collection(recipient.Certificate));
          WizardContext<FileData_Encrypt> context = new WizardContext<FileData_Encrypt>();
          context.Tasks.Add(new FileData_Encrypt(Guid.NewGuid(), missing, 1000, missing + ".enc"));
          context.Tasks.Add(new FileData_Encrypt(Guid.NewGuid(), input, 1000, input + ".enc"));
          Wizard<FileData_Encrypt> wizard = EncryptWizard(context, 3);
          wizard.Show();
          // Starts processing.
          Ui.Click(wizard.NextButton);
          // Yes to the skip while the first file, which cannot be opened, is current.
          Ui.Modal<Form>(() => Ui.Click(Ui.Find<Button>(wizard.Engine.ActivePage, "button_Pass")), box => box.DialogResult = DialogResult.Yes);
          Ui.WaitFor(() => wizard.Engine.ActivePage is Encrypt_Results);
          // The first task ends as Error, and the second still runs and is OK.
          Assert.Equal(new[] { ProceedState.Error, ProceedState.OK }, context.Tasks.Select(t => t.Result.State).ToArray());
          wizard.Close();
        });
      }
      finally
      {
        File.Delete(input);
        File.Delete(input + ".enc");
      }
    }

    [Fact]
    public void RecipientsWithDifferentKeyAlgorithmsAreRefused()
    {
      // The third argument of Make selects an EC key for the second certificate.
      TestCertificates.Made rsa = TestCertificates.Make("Encrypt RSA"), ec = TestCertificates.Make("Encrypt EC", null, "EC");
      Ui.Run(() =>
      {
        FileData_Encrypt.Initialize(false, new X509Certificate2Collection(new[] { rsa.Certificate, ec.Certificate }));
        Wizard<FileData_Encrypt> wizard = EncryptWizard(new WizardContext<FileData_Encrypt>(), 2);
        wizard.Show();
        // Next on the certificates page shows the DifferentEncryptAlgorithms message, and the page
        // stays, as the following assertion checks.
        Assert.Contains(Resources.Text_DifferentEncryptAlgorithms, Ui.MessageText(() => Ui.Click(wizard.NextButton)));
        Assert.IsType<Encrypt_Certificates>(wizard.Engine.ActivePage);
        wizard.Close();
      });
    }

    [Fact]
    public void CommandLineFilesBecomeTasksOfTheEncryptWizard()
    {
      string a = Path.GetTempFileName(), b = Path.GetTempFileName();
      try
      {
        Ui.Run(() =>
        {
          // Main isn't public, so it is found by reflection in the application's assembly.
          MethodInfo main = typeof(Settings).Assembly.GetType("CryptoClient.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
          // The last path doesn't exist; the modal wizard shows that only the two existing files
          // became tasks, in order.
          Ui.Modal<Wizard<FileData_Encrypt>>(() => main.Invoke(null, new object[] { new[] { "-e", a, b, a + ".missing" } }), wizard =>
            Assert.Equal(new[] { a, b }, wizard.Engine.Context.Tasks.Select(t => t.InputFile)));
        });
      }
      finally
      {
        File.Delete(a);
        File.Delete(b);
      }
    }
  }
}
