/*
 * Runs the Add-signature wizard on a file that BouncyCastle has already signed for the first
 * signer, then uses BouncyCastle to check that the output holds both that signature and a new one
 * by the second certificate. AddSigners is a class fixture, so its two certificates are made once
 * for all tests. Each test gets a fresh temporary folder holding data.txt with the same
 * pseudo-random bytes. SignedFile writes the input, Run pushes one task through the wizard pages
 * inside Ui.Run, and VerifyBoth parses and checks the result. The last test instead checks which
 * dropped files the files page turns into tasks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using CryptoClient.Properties;
using CryptoClient.Wizard;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509.Store;
using Xunit;

namespace CryptoClient.Tests
{
  /// <summary>
  /// The first signer (a key kept by the test) and the certificate of the added signature, with its private key in
  /// CurrentUser\My for the whole class; removed afterwards.
  /// </summary>
  public sealed class AddSigners : IDisposable
  {
    /// <summary>
    /// First never goes through ImportWithKey: its key only signs the input and its certificate
    /// only checks the result.
    /// </summary>
    internal readonly TestCertificates.Made First = TestCertificates.Make("AddSign Tests First");
    public readonly X509Certificate2 Second = TestCertificates.ImportWithKey(TestCertificates.Make("AddSign Tests Second"));

    public void Dispose()
    {
      // Only Second is removed, because only Second was imported.
      TestCertificates.Remove(StoreName.My, Second);
    }
  }

  public class AddSignTests : IClassFixture<AddSigners>, IDisposable
  {
    readonly AddSigners signers;
    readonly byte[] data = new byte[200000];
    /// <summary>
    /// A new GUID per instance keeps the folders apart, since xUnit builds a new instance of the
    /// class for each test.
    /// </summary>
    readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    readonly string source;

    public AddSignTests(AddSigners fixture)
    {
      signers = fixture;
      // The fixed seed makes every test sign and compare the same 200000 bytes.
      new Random(9).NextBytes(data);
      Directory.CreateDirectory(folder);
      source = Path.Combine(folder, "data.txt");
      File.WriteAllBytes(source, data);
    }

    public void Dispose()
    {
      // The recursive delete also takes the signed and output files the test wrote beside
      // data.txt.
      Directory.Delete(folder, true);
    }

    /// <summary>
    /// The data signed by the first signer (BouncyCastle), saved as data.txt.sig.
    /// </summary>
    string SignedFile(bool detached)
    {
      CmsSignedDataGenerator generator = new CmsSignedDataGenerator();
      Org.BouncyCastle.X509.X509Certificate first = DotNetUtilities.FromX509Certificate(signers.First.Certificate);
      generator.AddSigner(signers.First.PrivateKey, first, CmsSignedGenerator.DigestSha256);
      generator.AddCertificates(X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(new[] { first })));
      // The path is data.txt plus the default extension on every call, so a second call overwrites
      // the first file.
      string file = source + Resources.DefaultSignExtension;
      // Encapsulation is !detached: an attached file carries the 200000 bytes, while a detached
      // one holds only the signature and needs data.txt to be verified.
      File.WriteAllBytes(file, generator.Generate(new CmsProcessableByteArray(data), !detached).GetEncoded());
      return file;
    }

    /// <summary>
    /// Options as MainForm.Form.AddSign_Click and the pages leave them; the wizard runs from the certificates page to its
    /// results, going back once from the proceed page on the way.
    /// </summary>
    FileData_AddSign Run(string input, string output, bool detached)
    {
      // Second is the only certificate offered, so any signature the wizard adds must be by
      // Second.
      FileData_AddSign.Initialize(false, new X509Certificate2Collection(signers.Second));
      // Only a detached input gets data.txt as its source; an attached input carries its own
      // content.
      FileData_AddSign task = new FileData_AddSign(Guid.NewGuid(), input, new FileInfo(input).Length, output, detached, detached ? source : null);
      Ui.Run(() =>
      {
        WizardContext<FileData_AddSign> context = new WizardContext<FileData_AddSign>();
        context.Tasks.Add(task);
        // The task is placed in the context beforehand and the wizard starts at page index 2, so
        // the files page is skipped.
        Wizard<FileData_AddSign> wizard = new Wizard<FileData_AddSign>(Resources.WizardConfig_AddSign, context, 2, false, Resources.fj_logo);
        wizard.Show();
        // Next reaches the proceed page, Prev leaves it and Next enters it again, so the page is
        // set up a second time before the column check.
        Ui.Click(wizard.NextButton);
        Ui.Click(wizard.PrevButton);
        Ui.Click(wizard.NextButton);
        // The attached/detached column is in the grid once after the second visit.
        Assert.Single(((AddSign_Proceed)wizard.Engine.ActivePage).filesGrid.Columns.Cast<DataGridViewColumn>(), c => c.Name == "Column_Detached");
        // This Next starts the signing, and the test waits for the results page before closing the
        // window.
        Ui.Click(wizard.NextButton);
        Ui.WaitFor(() => wizard.Engine.ActivePage is AddSign_Results);
        wizard.Close();
      });
      // This is the same object the wizard filled in, so its Result and OutputFile can still be
      // read after the window is closed.
      return task;
    }

    /// <summary>
    /// Both signatures of the output verify with their certificates, which the message carries.
    /// </summary>
    void VerifyBoth(string output, bool detached)
    {
      byte[] cms = File.ReadAllBytes(output);
      // A detached signature is parsed with data as its external content, and the signatures are
      // verified against that content.
      CmsSignedData signed = detached ? new CmsSignedData(new CmsProcessableByteArray(data), cms) : new CmsSignedData(cms);
      // A second parse without external content shows whether the file itself carries the data:
      // SignedContent is null only for a detached file.
      Assert.Equal(detached, new CmsSignedData(cms).SignedContent == null);
      if (!detached)
      {
        MemoryStream content = new MemoryStream();
        signed.SignedContent.Write(content);
        Assert.Equal(data, content.ToArray());
      }
      // GetMatches(null) returns every certificate the message carries.
      List<Org.BouncyCastle.X509.X509Certificate> certificates = signed.GetCertificates("Collection").GetMatches(null).Cast<Org.BouncyCastle.X509.X509Certificate>().ToList();
      List<SignerInformation> infos = signed.GetSignerInfos().GetSigners().Cast<SignerInformation>().ToList();
      Assert.Equal(2, infos.Count);
      foreach (X509Certificate2 certificate in new[] { signers.First.Certificate, signers.Second })
      {
        // Single fails if the message lacks the certificate or holds it twice, and matching is by
        // serial number alone.
        Org.BouncyCastle.X509.X509Certificate bc = certificates.Single(c => c.SerialNumber.Equals(DotNetUtilities.FromX509Certificate(certificate).SerialNumber));
        // Single also demands exactly one SignerInfo per certificate, so two signatures by the
        // same key would fail here.
        Assert.True(infos.Single(i => i.SignerID.Match(bc)).Verify(bc));
      }
    }

    [Fact]
    public void AddsASecondSignatureThatVerifiesBesideTheFirst()
    {
      string input = SignedFile(false);
      // The output path is the input name with the default extension added a second time.
      FileData_AddSign task = Run(input, input + Resources.DefaultSignExtension, false);
      Assert.Equal(ProceedState.OK, task.Result.State);
      VerifyBoth(task.OutputFile, false);
    }

    [Fact]
    public void DetachedSignatureTakesItsSourceFile()
    {
      string input = SignedFile(true);
      FileData_AddSign task = Run(input, input + Resources.DefaultSignExtension, true);
      Assert.Equal(ProceedState.OK, task.Result.State);
      VerifyBoth(task.OutputFile, true);
    }

    [Fact]
    public void InPlaceOutputReplacesTheInput()
    {
      string input = SignedFile(false);
      // Output and input are the same path, so the signed file is rewritten in place and checked
      // at that path.
      FileData_AddSign task = Run(input, input, false);
      Assert.Equal(ProceedState.OK, task.Result.State);
      VerifyBoth(input, false);
    }

    /// <summary>
    /// The files page takes signed files only; a detached signature gets the data file beside it as its source.
    /// </summary>
    [Fact]
    public void FilesPageRefusesAFileThatIsNotSigned()
    {
      string attached = Path.Combine(folder, "attached" + Resources.DefaultSignExtension);
      // The attached file is moved aside first, because the next SignedFile call writes to the
      // same path.
      File.Move(SignedFile(false), attached);
      string detached = SignedFile(true);
      List<FileData_AddSign> tasks = null;
      // No signing certificates are given, because the test stops right after the files page.
      FileData_AddSign.Initialize(false, null);
      Ui.Run(() =>
      {
        WizardContext<FileData_AddSign> context = new WizardContext<FileData_AddSign>();
        Wizard<FileData_AddSign> wizard = new Wizard<FileData_AddSign>(Resources.WizardConfig_AddSign, context, 1, false, Resources.fj_logo);
        wizard.Show();
        ((AddSign_Files)wizard.Engine.ActivePage).chooseFiles.filesGrid.AddFiles(new[] { source, attached, detached });
        // Of data.txt, attached and detached, only the two signed files may become tasks.
        Ui.Click(wizard.NextButton);
        // Sorting by path lets the asserts below expect the attached file first and the data.txt
        // signature second.
        tasks = context.Tasks.OrderBy(t => t.InputFile).ToList();
        wizard.Close();
      });
      Assert.Equal(new[] { attached, detached }, tasks.Select(t => t.InputFile));
      Assert.Equal(new[] { false, true }, tasks.Select(t => t.Detached));
      Assert.Equal(new[] { null, source }, tasks.Select(t => t.SourceFile));
      // Each output path is its input name plus the default extension.
      Assert.Equal(new[] { attached + Resources.DefaultSignExtension, detached + Resources.DefaultSignExtension }, tasks.Select(t => t.OutputFile));
    }
  }
}
