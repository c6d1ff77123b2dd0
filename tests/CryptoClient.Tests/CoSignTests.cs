/*
 * Runs the Co-sign wizard on CMS files signed by BouncyCastle and checks that each chosen
 * signature gained a countersignature by the fixture's certificate, and that it verifies. The
 * result is opened the same way the Verify wizard opens files. CoSigner is a class fixture, so its
 * certificate and private key stay in the store for all tests, while each test gets its own
 * temporary folder. Sign builds the input, CoSign drives the wizard from the files page to the
 * results and lets the test tick rows through Tick, and Open reads the result back for
 * CMS.VerifySignature. CounterSignatures and Cn pick out signatures by kind and by issuer CN.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using CryptoClient.Properties;
using CryptoClient.Wizard;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509.Store;
using SPS.Crypto;
using Xunit;
using Signature = SPS.Crypto.CMS.Signature;

namespace CryptoClient.Tests
{
  /// <summary>
  /// The countersigner: a certificate with its private key in CurrentUser\My for the whole class; removed afterwards.
  /// </summary>
  public sealed class CoSigner : IDisposable
  {
    public readonly X509Certificate2 Certificate = TestCertificates.ImportWithKey(TestCertificates.Make("CoSign Tests Countersigner"));

    public void Dispose()
    {
      TestCertificates.Remove(StoreName.My, Certificate);
    }
  }

  public class CoSignTests : IClassFixture<CoSigner>, IDisposable
  {
    /// <summary>
    /// Every test signs these same bytes, and the first test compares the content left in the
    /// output with them byte for byte.
    /// </summary>
    static readonly byte[] Content = Encoding.UTF8.GetBytes("Акт сверки № 5\r\nИтого: 250 руб.\r\n");
    readonly X509Certificate2 cosigner;
    readonly string folder = Path.Combine(Path.GetTempPath(), "cosign-" + Guid.NewGuid().ToString("N"));

    public CoSignTests(CoSigner fixture)
    {
      cosigner = fixture.Certificate;
      Directory.CreateDirectory(folder);
    }

    public void Dispose()
    {
      Directory.Delete(folder, true);
    }

    /// <summary>
    /// DER CMS SignedData of the content by the signers (with their certificates); change may rebuild the signers.
    /// </summary>
    static byte[] Sign(bool attached, TestCertificates.Made[] signers, Func<SignerInformation, SignerInformation> change = null)
    {
      CmsSignedDataGenerator generator = new CmsSignedDataGenerator();
      // Each signer adds its own SHA-256 SignerInfo, so two signers give two top-level signatures
      // of the same content.
      foreach (TestCertificates.Made signer in signers)
        generator.AddSigner(signer.PrivateKey, DotNetUtilities.FromX509Certificate(signer.Certificate), CmsSignedGenerator.DigestSha256);
      generator.AddCertificates(X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(
        signers.Select(s => DotNetUtilities.FromX509Certificate(s.Certificate)).ToArray())));
      // The attached flag decides whether Content is encapsulated; a detached file can only be
      // opened together with act.txt.
      CmsSignedData data = generator.Generate(new CmsProcessableByteArray(Content), attached);
      // ReplaceSigners swaps in the changed SignerInfos and keeps the content and certificates,
      // which is how a test makes an input that already has a countersignature.
      if (change != null)
        data = CmsSignedData.ReplaceSigners(data, new SignerInformationStore(data.GetSignerInfos().GetSigners().Cast<SignerInformation>().Select(change).ToList()));
      return data.GetEncoded();
    }

    /// <summary>
    /// Runs the Co-sign wizard as the main window starts it (options from FileData_CoSign.Initialize), from the files
    /// page to the results; onSigns ticks signatures on CoSign_Signs. Returns the task, which ends in the expected state.
    /// </summary>
    FileData_CoSign CoSign(string file, bool base64, Action<Wizard<FileData_CoSign>, DataGridView> onSigns, ProceedState expected = ProceedState.OK)
    {
      // Only the countersigner's certificate is offered, so every countersignature the wizard adds
      // must be by the fixture.
      FileData_CoSign.Initialize(base64, false, new X509Certificate2Collection(cosigner));
      FileData_CoSign task = null;
      Ui.Run(() =>
      {
        // Page index 1 is the page holding filesGrid, where the file is added the way a user would
        // add it.
        Wizard<FileData_CoSign> wizard = new Wizard<FileData_CoSign>(Resources.WizardConfig_CoSign, new WizardContext<FileData_CoSign>(), 1, false, Resources.fj_logo);
        wizard.Show();
        try
        {
          Ui.Find<FilesGrid>(wizard.Engine.ActivePage, "filesGrid").AddFiles(new[] { file });
          Ui.Click(wizard.NextButton);
          // The analysis page lies between the files page and the signature tree, and the tree
          // page only comes after work the test waits for.
          Assert.IsType<CoSign_Analysis>(wizard.Engine.ActivePage);
          Ui.Click(wizard.NextButton);
          Ui.WaitFor(() => wizard.Engine.ActivePage is CoSign_Signs);
          DataGridView tree = Ui.Find<DataGridView>(wizard.Engine.ActivePage, "dataGridView");
          // The callback may press Next itself, as the detached test does to check the refusal
          // when nothing is ticked, so the row count is taken after the callback.
          onSigns(wizard, tree);
          // Back from the certificates page lists the files and signatures once.
          int rows = tree.Rows.Count;
          Ui.Click(wizard.NextButton);
          Ui.Click(wizard.PrevButton);
          Assert.Equal(rows, tree.Rows.Count);
          // Next is pressed until the proceed page appears, so the test does not depend on how
          // many pages lie in between; the following Next starts the countersigning.
          while (!(wizard.Engine.ActivePage is CoSign_Proceed))
            Ui.Click(wizard.NextButton);
          Ui.Click(wizard.NextButton);
          Ui.WaitFor(() => wizard.Engine.ActivePage is CoSign_Results);
          // The task comes from the wizard's context, because the files page creates it, not the
          // test.
          task = wizard.Engine.Context.Tasks.Single();
        }
        finally
        {
          // Closing in finally keeps a failed assertion inside the try from leaving the wizard
          // open.
          wizard.Close();
        }
      });
      Assert.Equal(expected, task.Result.State);
      return task;
    }

    /// <summary>
    /// Ticks the check box of the tree rows whose signature matches, as a click on it does.
    /// </summary>
    static void Tick(DataGridView grid, Func<Signature, bool> which)
    {
      // Rows whose Tag is not a Signature, such as file rows, are skipped, and the tree cell's
      // Checked flag is set directly.
      foreach (DataGridViewRow row in grid.Rows)
        if (row.Tag is Signature && which((Signature)row.Tag))
          ((DataGridViewsRoutines.DataGridViewTextBoxCell_Tree)row.Cells["Column_FileSign"]).Checked = true;
    }

    /// <summary>
    /// The signed file opened as the Verify wizard opens it (Verify_Proceed): top-level signatures.
    /// </summary>
    static List<Signature> Open(string file, string source, out CMS.HCRYPTMSG handle, out X509Certificate2Collection certificates)
    {
      List<Signature> signatures;
      // The same stream wrapper opens both the DER files and the Base64 file written in
      // Base64Output. An attached file gets a null content stream, while a detached one is opened
      // with its source.
      using (Stream message = new Base64BinaryStream(File.OpenRead(file), Base64BinaryStream.ConvertType.ToBinary))
      using (Stream content = source == null ? null : File.OpenRead(source))
        CryptoRoutines.OpenSignedMessage(message, content, null, out handle, out _, out certificates, out signatures, out _, null);
      return signatures;
    }

    static Signature[] CounterSignatures(Signature signature)
    {
      return signature.InnerSignatures.Where(s => s.Kind == 0x1001).ToArray();
    }

    static string Cn(Signature signature)
    {
      // The tests compare this with the name passed to TestCertificates.Make, so they rely on that
      // name being the issuer CN of the certificates it makes.
      return Helper.GetNameComponent(signature.IssuerSerial.IssuerName, "CN");
    }

    [Fact]
    public void SignatureGetsCountersignatureThatVerifies()
    {
      TestCertificates.Made signer = TestCertificates.Make("CoSign Signer");
      string file = Path.Combine(folder, "act.txt.sig");
      File.WriteAllBytes(file, Sign(true, new[] { signer }));

      // Every signature row is ticked, which with one signer means the single top-level signature.
      FileData_CoSign task = CoSign(file, false, (wizard, grid) => Tick(grid, s => true));

      // No separate output is chosen, so the countersigned file replaces the input in place.
      Assert.Equal(file, task.OutputFile);
      CMS.HCRYPTMSG handle;
      X509Certificate2Collection certificates;
      Signature signature = Open(file, null, out handle, out certificates).Single();
      Signature counter = CounterSignatures(signature).Single();
      Assert.Equal("CoSign Tests Countersigner", Cn(counter));
      // Same checks reference identity: the countersignature must be reached as a child of this
      // very signature object.
      Assert.Same(signature, counter.Parent);
      CMS.VerifySignature(handle, signature, signer.Certificate);
      CMS.VerifySignature(handle, counter, cosigner);
      // Beyond verifying, the countersigner's certificate must now be among the certificates the
      // message carries.
      Assert.Contains(cosigner.Thumbprint, certificates.Cast<X509Certificate2>().Select(c => c.Thumbprint));
      MemoryStream content = new MemoryStream();
      // The content is read back from the handle to show that countersigning left the signed bytes
      // unchanged.
      handle.Message.SignedContent.Write(content);
      Assert.Equal(Content, content.ToArray());
    }

    [Fact]
    public void OnlyTheTickedSignatureOfADetachedFileIsCountersigned()
    {
      TestCertificates.Made first = TestCertificates.Make("CoSign First"), second = TestCertificates.Make("CoSign Second");
      string file = Path.Combine(folder, "act.txt.sig"), source = Path.Combine(folder, "act.txt");
      File.WriteAllBytes(file, Sign(false, new[] { first, second }));
      File.WriteAllBytes(source, Content);

      CoSign(file, false, (wizard, grid) =>
      {
        // With nothing ticked, Next shows the no-signatures message and the wizard stays on the
        // tree page.
        Assert.Contains(Resources.CoSign_Signs_NoSigns, Ui.MessageText(() => Ui.Click(wizard.NextButton)));
        Assert.IsType<CoSign_Signs>(wizard.Engine.ActivePage);
        // Only the second signer's row is ticked, so the first signature must come out with no
        // inner signatures.
        Tick(grid, s => Cn(s) == "CoSign Second");
      });

      CMS.HCRYPTMSG handle;
      X509Certificate2Collection certificates;
      // The file is detached, so the source act.txt is needed to open and verify it.
      List<Signature> signatures = Open(file, source, out handle, out certificates);
      Signature firstSignature = signatures.Single(s => Cn(s) == "CoSign First"), secondSignature = signatures.Single(s => Cn(s) == "CoSign Second");
      Assert.Empty(firstSignature.InnerSignatures);
      CMS.VerifySignature(handle, firstSignature, first.Certificate);
      CMS.VerifySignature(handle, secondSignature, second.Certificate);
      CMS.VerifySignature(handle, CounterSignatures(secondSignature).Single(), cosigner);
    }

    [Fact]
    public void FileThatCannotBeReplacedStaysAndTheTaskIsAnError()
    {
      TestCertificates.Made signer = TestCertificates.Make("CoSign Locked Signer");
      string file = Path.Combine(folder, "act.txt.sig");
      byte[] signed = Sign(true, new[] { signer });
      File.WriteAllBytes(file, signed);

      // A file that cannot be replaced: the in-place result is an error and the file stays as it was.
      DeleteSignTests.Immutable(file, true);
      try
      {
        CoSign(file, false, (wizard, grid) => Tick(grid, s => true), ProceedState.Error);
        Assert.Equal(signed, File.ReadAllBytes(file));
      }
      finally
      {
        // The flag is cleared in finally, even after a failed assertion, before Dispose removes
        // the folder.
        DeleteSignTests.Immutable(file, false);
      }
    }

    [Fact]
    public void Base64Output()
    {
      TestCertificates.Made signer = TestCertificates.Make("CoSign Base64 Signer");
      string file = Path.Combine(folder, "act.txt.sig");
      File.WriteAllBytes(file, Sign(true, new[] { signer }));

      // With base64 set, the output is written in place as Base64 text.
      CoSign(file, true, (wizard, grid) => Tick(grid, s => true));

      // A DER SEQUENCE starts with byte 0x30, and a message this long has a long-form length byte
      // 0x8n; Base64 writes those as "MI", which raw DER read as text would not show.
      Assert.StartsWith("MI", File.ReadAllText(file));
      CMS.HCRYPTMSG handle;
      X509Certificate2Collection certificates;
      Signature signature = Open(file, null, out handle, out certificates).Single();
      CMS.VerifySignature(handle, CounterSignatures(signature).Single(), cosigner);
    }

    [Fact]
    public void CountersignatureOnACountersignature()
    {
      TestCertificates.Made signer = TestCertificates.Make("CoSign Tree Signer"), counter = TestCertificates.Make("CoSign Tree Counter");
      string file = Path.Combine(folder, "act.txt.sig");
      // The change callback gives the single signer a countersignature by counter before the file
      // is written, so the input already has two levels.
      File.WriteAllBytes(file, Sign(true, new[] { signer }, s =>
      {
        CmsSignedDataGenerator countersigners = new CmsSignedDataGenerator();
        countersigners.AddSigner(counter.PrivateKey, DotNetUtilities.FromX509Certificate(counter.Certificate), CmsSignedGenerator.DigestSha256);
        // GenerateCounterSigners signs the signature value of s, and AddCounterSigners returns a
        // new SignerInformation that holds the countersignatures in its unsigned attributes.
        return SignerInformation.AddCounterSigners(s, countersigners.GenerateCounterSigners(s));
      }));

      // Only rows whose signature has Kind 0x1001 are ticked, so the top-level signature stays
      // unticked and the new countersignature must go under the existing one.
      CoSign(file, false, (wizard, grid) => Tick(grid, s => s.Kind == 0x1001));

      CMS.HCRYPTMSG handle;
      X509Certificate2Collection certificates;
      Signature signature = Open(file, null, out handle, out certificates).Single();
      // The top-level signature still has exactly one countersignature, so the added one cannot
      // have been placed beside the existing one.
      Signature existing = CounterSignatures(signature).Single();
      Assert.Equal("CoSign Tree Counter", Cn(existing));
      Signature added = CounterSignatures(existing).Single();
      Assert.Equal("CoSign Tests Countersigner", Cn(added));
      CMS.VerifySignature(handle, signature, signer.Certificate);
      CMS.VerifySignature(handle, existing, counter.Certificate);
      CMS.VerifySignature(handle, added, cosigner);
    }
  }
}
