/*
 * Runs the token tests against a SoftHSM token that is built once for the test class. SoftHsmToken
 * creates the token with a shell script, points SOFTHSM2_CONF at its configuration and loads its
 * certificate; it deletes the whole folder when xUnit disposes the fixture after the class.
 * TokenTests first checks that TokenGost lists the token's certificate once for each PKCS#11
 * library link and leaves out a library whose link is missing. It then drives the Sign wizard
 * through the token dialog and the PIN prompts on the UI thread. The "Sign wizard" collection
 * keeps these tests from running in parallel with the other tests of that collection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using CryptoClient.Properties;
using CryptoClient.Wizard;
using SPS.Cards;
using Xunit;

namespace CryptoClient.Tests
{
  /// <summary>
  /// A SoftHSM token made by stubs/SoftHsm/softhsm-token.sh in softhsm/ beside the tests; test.runsettings puts its
  /// softhsm/lib (the links jcPKCS11.dll, rtPKCS11ECP.dll) on the test host's LD_LIBRARY_PATH.
  /// </summary>
  public sealed class SoftHsmToken : IDisposable
  {
    /// <summary>
    /// The script sets up the token with this PIN, and the PIN dialog receives it as the right
    /// answer.
    /// </summary>
    public const string Pin = "12345678";
    /// <summary>
    /// The token folder sits beside the test binaries; the script creates it and Dispose removes
    /// it.
    /// </summary>
    public readonly string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "softhsm");
    public readonly X509Certificate2 Certificate;

    public SoftHsmToken()
    {
      // The script is found five folders above the binary folder, so changing the depth of the
      // test output breaks this path.
      string script = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/SoftHsm/softhsm-token.sh"));
      // The script gets the folder and the PIN as arguments, with the paths quoted because they
      // may contain spaces.
      Process p = Process.Start(new ProcessStartInfo("bash", "\"" + script + "\" \"" + Folder + "\" " + Pin)
        { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
      // A nonzero exit code makes the fixture fail with the script's error text.
      p.StandardOutput.ReadToEnd();
      string errors = p.StandardError.ReadToEnd();
      p.WaitForExit();
      if (p.ExitCode != 0)
        throw new InvalidOperationException(errors);
      // SoftHSM reads its configuration when the library is initialized, so setting it here is enough.
      Environment.SetEnvironmentVariable("SOFTHSM2_CONF", Path.Combine(Folder, "softhsm2.conf"));
      // The script leaves certificate.cer in the folder; the tests compare its raw bytes with what
      // the libraries list.
      Certificate = new X509Certificate2(Path.Combine(Folder, "certificate.cer"));
    }

    public void Dispose()
    {
      // Deletes the token together with its library links and configuration.
      Directory.Delete(Folder, true);
    }
  }

  [Collection("Sign wizard")]
  public class TokenTests : IClassFixture<SoftHsmToken>
  {
    /// <summary>
    /// The one token shared by every test of the class.
    /// </summary>
    readonly SoftHsmToken token;

    public TokenTests(SoftHsmToken token)
    {
      this.token = token;
    }

    [Fact]
    public void GetCertificatesListsTheTokenCertificateOfEachInstalledLibrary()
    {
      // Both libraries under softhsm/lib reach the same SoftHSM token, so the two entries, in this
      // order, carry the same certificate.
      List<TokenGost.Certificate> listed = TokenGost.GetCertificates();
      Assert.Equal(new[] { "jcPKCS11.dll", "rtPKCS11ECP.dll" }, listed.Select(c => c.Dll));
      foreach (TokenGost.Certificate certificate in listed)
      {
        Assert.Equal(token.Certificate.RawData, certificate.RawData);
        Assert.Equal("A1B2C3D4", certificate.IdString);
        // The token serial must be exactly sixteen lowercase hex digits.
        Assert.Matches("^[0-9a-f]{16}$", certificate.TokenSerial);
      }

      // A library that is not installed lists nothing; the other one still does.
      string link = Path.Combine(token.Folder, "lib", "rtPKCS11ECP.dll");
      // Renaming the link hides that library as if it were not installed; the finally block
      // renames it back so later tests still see both libraries.
      File.Move(link, link + ".off");
      try
      {
        Assert.Equal(new[] { "jcPKCS11.dll" }, TokenGost.GetCertificates().Select(c => c.Dll));
      }
      finally
      {
        File.Move(link + ".off", link);
      }
    }

    /// <summary>
    /// The Sign wizard from its certificates page: the token button's dialog, then two files. The first is signed
    /// after a wrong PIN and the right one and gets the token's answer (SoftHSM has no GOST mechanism); the second
    /// is skipped as its PIN is cancelled.
    /// </summary>
    [Fact]
    public void WizardSignsThroughTheTokenAskingThePinAgainAfterAWrongOne()
    {
      // Two empty temp files are signed; each output path is the input path plus the default sign
      // extension.
      string[] inputs = { Path.GetTempFileName(), Path.GetTempFileName() };
      List<string> prompts = new List<string>();
      string serial = null;
      // These answer the PIN prompts in order: a wrong PIN, the right PIN, then null, which
      // cancels. The first file takes two prompts and the second file one, three in all.
      string[] answers = { "0000", SoftHsmToken.Pin, null };
      List<FileData_Sign> tasks = inputs.Select(i => new FileData_Sign(Guid.NewGuid(), i, 0, i + Resources.DefaultSignExtension)).ToList();
      try
      {
        // The wizard runs on the UI thread; the asserts on the outcome run after it returns.
        Ui.Run(() =>
        {
          // Resets the static signing settings before the wizard is built; TokenGostMode is put
          // back to false in the finally block so a later test does not inherit token mode.
          FileData_Sign.Initialize(false, false, null);
          WizardContext<FileData_Sign> context = new WizardContext<FileData_Sign>();
          context.Tasks.AddRange(tasks);
          Wizard<FileData_Sign> wizard = new Wizard<FileData_Sign>(Resources.WizardConfig_Sign, context, 2, false, Resources.fj_logo);
          wizard.Show();
          // The token button opens the certificate dialog modally; the callback checks the first
          // row, records its token serial, selects the row and presses OK.
          Ui.Modal<CertificateStoreTokenGost>(() => Ui.Click(Ui.Find<Button>(wizard, "button_AddFromTokenGost")), dialog =>
          {
            CertificatesGridTokenGost grid = Ui.Find<CertificatesGridTokenGost>(dialog, "certificatesGrid");
            DataGridViewRow row = grid.dataGridView.Rows[0];
            TokenGost.Certificate listed = (TokenGost.Certificate)grid.GetCertificate(row);
            serial = listed.TokenSerial;
            Assert.Equal(serial, row.Cells["Column_TokenSerial"].Value);
            Assert.Equal("A1B2C3D4", row.Cells["Column_Id"].Value);
            row.Selected = true;
            Ui.Click(Ui.Find<Button>(dialog, "button_OK"));
          });

          // The PIN dialog is modal and opens during signing, so a timer on the UI thread watches
          // for it; its ticks keep running inside the dialog's modal loop.
          Timer pin = new Timer { Interval = 100 };
          pin.Tick += delegate
          {
            // Only a visible form with no result yet counts, so a dialog that was already answered
            // but is still closing is not answered twice.
            EnterPin form = Application.OpenForms.OfType<EnterPin>().FirstOrDefault(f => f.Visible && f.DialogResult == DialogResult.None);
            if (form == null) return;
            prompts.Add(form.Controls.OfType<Label>().Single().Text);
            // The number of prompts picks the answer: the first prompt gets "0000", the second the
            // PIN and the third null; a fourth prompt would index past the array.
            string answer = answers[prompts.Count - 1];
            Ui.Find<TextBox>(form, "textBox_Pin").Text = answer;
            // A null answer presses Cancel; any other answer presses OK.
            Ui.Click((Button)(answer == null ? form.CancelButton : form.AcceptButton));
          };
          pin.Start();
          try
          {
            // Next is pressed until the proceed page appears, then once more to start signing, and
            // the test waits for the results page.
            while (!(wizard.Engine.ActivePage is Sign_Proceed))
              Ui.Click(wizard.NextButton);
            Ui.Click(wizard.NextButton);
            Ui.WaitFor(() => wizard.Engine.ActivePage is Sign_Results);
          }
          finally
          {
            // The timer is stopped and the wizard closed even when a step fails, so no PIN handler
            // is left running.
            pin.Stop();
            wizard.Close();
            FileData_Sign.TokenGostMode = false;
          }
        });

        // There must be three prompts, each naming the serial read in the dialog, and only the
        // second one, shown after the wrong PIN, starts with the wrong-PIN text.
        Assert.Equal(3, prompts.Count);
        Assert.All(prompts, p => Assert.Contains(serial, p));
        Assert.Equal(new[] { false, true, false }, prompts.Select(p => p.StartsWith("Неверный")));
        // The first file reaches the token and fails there on the mechanism; the second is aborted
        // by the cancelled PIN; neither writes an output file.
        Assert.Equal(ProceedState.Error, tasks[0].Result.State);
        Assert.Contains("CKR_MECHANISM_INVALID", tasks[0].Result.Message);
        Assert.Equal(ProceedState.Abort, tasks[1].Result.State);
        Assert.All(tasks, t => Assert.False(File.Exists(t.OutputFile)));
      }
      finally
      {
        foreach (string input in inputs)
          File.Delete(input);
      }
    }
  }
}
