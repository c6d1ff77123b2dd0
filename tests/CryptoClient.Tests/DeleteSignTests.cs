/*
 * Tests removal of signatures from CMS signed messages, both through the delete-sign wizard and by
 * calling CryptoRoutines.DeleteSign directly. SignTwice builds test messages with Bouncy Castle
 * from three generated certificates. RunWizard drives the wizard pages on the UI thread.
 * VerifiedTree reopens a result with CryptoRoutines.OpenSignedMessage, verifies every signature
 * and returns the signer tree as sorted strings for the tests to compare. Each test works in its
 * own temporary folder, which is deleted in a finally block; one test also sets the immutable
 * attribute with chattr and must clear it before that delete.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CryptoClient.Properties;
using CryptoClient.Wizard;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Security;
using SPS.Crypto;
using Xunit;
using Signature = SPS.Crypto.CMS.Signature;

namespace CryptoClient.Tests
{
  public class DeleteSignTests
  {
    /// <summary>
    /// The content that every test message signs; the detached test also writes it beside the
    /// signature as the source file.
    /// </summary>
    static readonly byte[] Content = Encoding.UTF8.GetBytes("Акт сверки № 5\r\n");
    /// <summary>
    /// Made when the class is first used and shared by all tests; Name and VerifiedTree map each
    /// signature back to one of these three, so a signature by any other certificate makes their
    /// Single calls throw.
    /// </summary>
    static readonly TestCertificates.Made First = TestCertificates.Make("DeleteSign First"), Second = TestCertificates.Make("DeleteSign Second"),
      Counter = TestCertificates.Make("DeleteSign Counter");

    /// <summary>
    /// DER SignedData by First and Second (in that order); Counter countersigns First when asked.
    /// </summary>
    static byte[] SignTwice(bool attached, bool countersign)
    {
      // One generator for both signers, so First and Second sign the same content in one
      // SignedData.
      CmsSignedDataGenerator generator = new CmsSignedDataGenerator();
      foreach (TestCertificates.Made signer in new[] { First, Second })
        generator.AddSigner(signer.PrivateKey, DotNetUtilities.FromX509Certificate(signer.Certificate), CmsSignedGenerator.DigestSha256);
      // All three certificates go into the message, Counter included even when nothing
      // countersigns.
      generator.AddCertificates(Org.BouncyCastle.X509.Store.X509StoreFactory.Create("Certificate/Collection", new Org.BouncyCastle.X509.Store.X509CollectionStoreParameters(
        new[] { First, Second, Counter }.Select(m => DotNetUtilities.FromX509Certificate(m.Certificate)).ToArray())));
      // With attached false the content is left out of the message, so reopening it later needs
      // the source file.
      CmsSignedData data = generator.Generate(new CmsProcessableByteArray(Content), attached);
      if (!countersign)
        return data.GetEncoded();
      // The signers are copied into a list so that First's entry can be replaced with a
      // countersigned copy.
      List<SignerInformation> signers = data.GetSignerInfos().GetSigners().Cast<SignerInformation>().ToList();
      // First is found by serial number alone; if no serial matched, FindIndex would give -1 and
      // the indexing below would throw.
      int first = signers.FindIndex(s => s.SignerID.SerialNumber.Equals(DotNetUtilities.FromX509Certificate(First.Certificate).SerialNumber));
      CmsSignedDataGenerator countersigners = new CmsSignedDataGenerator();
      countersigners.AddSigner(Counter.PrivateKey, DotNetUtilities.FromX509Certificate(Counter.Certificate), CmsSignedGenerator.DigestSha256);
      // AddCounterSigners returns a new SignerInformation, so the list entry is replaced, and
      // ReplaceSigners then builds a new message around the edited list.
      signers[first] = SignerInformation.AddCounterSigners(signers[first], countersigners.GenerateCounterSigners(signers[first]));
      return CmsSignedData.ReplaceSigners(data, new SignerInformationStore(signers)).GetEncoded();
    }

    /// <summary>
    /// Returns the top-level signatures and the message handle that VerifySignature and DeleteSign
    /// take. Base64BinaryStream with ToBinary reads both the DER results and the Base64 result of
    /// the detached test. source, when given, is the detached content. Both streams are closed once
    /// OpenSignedMessage returns, and the handle is used afterwards without them.
    /// </summary>
    static List<Signature> Open(string file, string source, out CMS.HCRYPTMSG handle)
    {
      List<X509IssuerSerial> issuerSerials;
      X509Certificate2Collection certificates;
      List<Signature> signatures;
      SortedDictionary<Signature, CryptoRoutines.SignatureStatus> status;
      using (Stream input = new Base64BinaryStream(File.OpenRead(file), Base64BinaryStream.ConvertType.ToBinary))
      using (Stream content = source == null ? null : File.OpenRead(source))
        CryptoRoutines.OpenSignedMessage(input, content, null, out handle, out issuerSerials, out certificates, out signatures, out status, null);
      return signatures;
    }

    /// <summary>
    /// Picks the one test certificate whose issuer and serial match the signature and returns its
    /// simple name, for example "DeleteSign Second"; Single throws on no match or on more than one.
    /// </summary>
    static string Name(Signature signature)
    {
      return new[] { First, Second, Counter }.Single(m => CryptoRoutines.CompareIssuerSerials(m.Certificate, signature.IssuerSerial)).Certificate.GetNameInfo(X509NameType.SimpleName, false);
    }

    /// <summary>
    /// Signer names of the file's tree ("First(Counter)"), each signature verified with its signer's certificate.
    /// </summary>
    static string[] VerifiedTree(string file, string source = null)
    {
      CMS.HCRYPTMSG handle;
      List<Signature> signatures = Open(file, source, out handle);
      // Declared as null first so that the lambda can call itself on InnerSignatures.
      Func<Signature, string> tree = null;
      tree = s =>
      {
        // Every signature, countersignatures included, is verified with its own test certificate
        // before its name goes into the tree.
        CMS.VerifySignature(handle, s, new[] { First, Second, Counter }.Single(m => CryptoRoutines.CompareIssuerSerials(m.Certificate, s.IssuerSerial)).Certificate);
        // Example: First countersigned by Counter gives "DeleteSign First(DeleteSign Counter)";
        // inner names are joined with commas in the order of InnerSignatures.
        return Name(s) + (s.InnerSignatures.Length == 0 ? "" : "(" + string.Join(",", s.InnerSignatures.Select(tree)) + ")");
      };
      // Only the top level is sorted, so the assertions don't depend on the order of signers in
      // the message.
      return signatures.Select(tree).OrderBy(n => n).ToArray();
    }

    static string TempFolder()
    {
      // A new GUID per call keeps each test's files apart from other runs.
      string folder = Path.Combine(Path.GetTempPath(), "deletesign-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(folder);
      return folder;
    }

    /// <summary>
    /// Runs the wizard as the main window starts it: the files page gets the file (and its result file), the analysis
    /// opens it, the signatures that tick names are ticked, DeleteSign_Proceed runs; returns the results column.
    /// </summary>
    static string[] RunWizard(string file, string output, bool base64, Func<Signature, bool> tick)
    {
      // Set inside Ui.Run and returned after it.
      string[] results = null;
      Ui.Run(() =>
      {
        FileData_DeleteSign.Initialize(false, false);
        // Start page 1 is the files page, as the assertion that follows checks.
        Wizard<FileData_DeleteSign> wizard = new Wizard<FileData_DeleteSign>(Resources.WizardConfig_DeleteSign, new WizardContext<FileData_DeleteSign>(), 1, false, Resources.fj_logo);
        wizard.Show();
        try
        {
          DeleteSign_Files files = Assert.IsType<DeleteSign_Files>(wizard.Engine.ActivePage);
          FilesGrid grid = Ui.Find<FilesGrid>(files, "filesGrid");
          // Without output the file is added alone and is rewritten in place; with output, a
          // CellText carries the result file name.
          if (output == null)
            grid.AddFiles(new[] { file });
          else
            grid.AddFile(Guid.NewGuid(), file, new FilesGrid.CellText(false, output));
          files.m_CheckBox_Base64.Checked = base64;
          Ui.Click(wizard.NextButton);
          Assert.IsType<DeleteSign_Analysis>(wizard.Engine.ActivePage);
          // Back to the files and forward again shows the analysis page once more.
          Ui.Click(wizard.PrevButton);
          Ui.Click(wizard.NextButton);
          Assert.IsType<DeleteSign_Analysis>(wizard.Engine.ActivePage);
          Ui.Click(wizard.NextButton);
          // The signatures page doesn't appear at once after Next, hence the wait.
          Ui.WaitFor(() => wizard.Engine.ActivePage is DeleteSign_Signs);
          DataGridView tree = Ui.Find<DataGridView>(wizard.Engine.ActivePage, "dataGridView");
          // Kept so that, after going back, the test can check the tree wasn't filled twice.
          int rows = tree.Rows.Count;
          // Next with nothing ticked must be refused with the NoSigns message; the page stays for
          // the ticks below.
          Assert.Contains(Resources.DeleteSign_Signs_NoSigns, Ui.MessageText(() => Ui.Click(wizard.NextButton)));
          // Only rows tagged with a Signature are offered to tick; the other rows are skipped.
          foreach (DataGridViewRow row in tree.Rows)
            if (row.Tag is Signature && tick((Signature)row.Tag))
              ((DataGridViewsRoutines.DataGridViewTextBoxCell_Tree)row.Cells["Column_FileSign"]).Checked = true;
          Ui.Click(wizard.NextButton);
          Assert.IsType<DeleteSign_Proceed>(wizard.Engine.ActivePage);
          // Back to the signatures and forward again: the tree and its ticks are shown once.
          Ui.Click(wizard.PrevButton);
          Assert.Equal(rows, tree.Rows.Count);
          Ui.Click(wizard.NextButton);
          Assert.IsType<DeleteSign_Proceed>(wizard.Engine.ActivePage);
          // Next on the proceed page starts the work, and the results page appears when it ends.
          Ui.Click(wizard.NextButton);
          Ui.WaitFor(() => wizard.Engine.ActivePage is DeleteSign_Results);
          // One result string per file row, which the tests compare with Text_Success or
          // Text_Error.
          results = Ui.Find<DataGridView>(wizard.Engine.ActivePage, "dataGridView").Rows.Cast<DataGridViewRow>()
            .Select(r => (string)r.Cells["Column_Result"].Value).ToArray();
        }
        finally
        {
          // Closed even when an assertion fails.
          wizard.Close();
        }
      });
      return results;
    }

    [Fact]
    public void TickedSignatureIsRemovedAndTheOtherStillVerifies()
    {
      string folder = TempFolder();
      try
      {
        string file = Path.Combine(folder, "act.txt.sig"), output = Path.Combine(folder, "result.sig");
        // Attached, with no countersignature.
        File.WriteAllBytes(file, SignTwice(true, false));

        // Only Second is ticked, and the result goes to a separate file.
        Assert.Equal(new[] { Resources.Text_Success }, RunWizard(file, output, false, s => Name(s) == "DeleteSign Second"));

        Assert.Equal(new[] { "DeleteSign First" }, VerifiedTree(output));
        // The source file still holds both signatures.
        Assert.Equal(new[] { "DeleteSign First", "DeleteSign Second" }, VerifiedTree(file));
      }
      finally
      {
        Directory.Delete(folder, true);
      }
    }

    [Fact]
    public void FileThatCannotBeReplacedStaysAndTheTaskIsAnError()
    {
      string folder = TempFolder(), file = Path.Combine(folder, "act.txt.sig");
      try
      {
        // Kept to compare byte for byte after the failed run.
        byte[] signed = SignTwice(true, false);
        File.WriteAllBytes(file, signed);

        // A file that cannot be replaced: the in-place result is an error and the file stays as it was.
        Immutable(file, true);
        // A null output means rewriting in place.
        Assert.Equal(new[] { Resources.Text_Error }, RunWizard(file, null, false, s => Name(s) == "DeleteSign Second"));
        Assert.Equal(signed, File.ReadAllBytes(file));
      }
      finally
      {
        // Cleared first, because Directory.Delete can't remove an immutable file.
        Immutable(file, false);
        Directory.Delete(folder, true);
      }
    }

    /// <summary>
    /// Sets or clears the file's immutable attribute (chattr, as root): nothing may then write, replace or delete it.
    /// </summary>
    internal static void Immutable(string file, bool on)
    {
      // The path is quoted inside the argument string, and a non-zero exit fails the test.
      using (Process chattr = Process.Start(new ProcessStartInfo("chattr", (on ? "+i \"" : "-i \"") + file + "\"") { UseShellExecute = false }))
      {
        // Waits so that the attribute is in effect before the caller goes on.
        chattr.WaitForExit();
        Assert.Equal(0, chattr.ExitCode);
      }
    }

    [Fact]
    public void CountersignatureGoesAloneAndATickedParentTakesItsChildren()
    {
      string folder = TempFolder();
      try
      {
        string file = Path.Combine(folder, "act.txt.sig");
        File.WriteAllBytes(file, SignTwice(true, true));
        // The starting tree has Counter under First and Second on its own.
        Assert.Equal(new[] { "DeleteSign First(DeleteSign Counter)", "DeleteSign Second" }, VerifiedTree(file));

        CMS.HCRYPTMSG handle;
        // One handle and one signature list serve all three DeleteSign calls below; each call
        // writes a new file.
        List<Signature> signatures = Open(file, null, out handle);
        Signature first = signatures.Single(s => Name(s) == "DeleteSign First");
        Func<List<Signature>, string[]> delete = toDelete =>
        {
          string output = Path.Combine(folder, Guid.NewGuid().ToString("N"));
          using (Stream stream = File.Create(output))
            CryptoRoutines.DeleteSign(null, stream, null, handle, null, null, signatures, toDelete, null);
          return VerifiedTree(output);
        };

        // Deleting only First's countersignatures leaves First and Second, and both still verify.
        Assert.Equal(new[] { "DeleteSign First", "DeleteSign Second" }, delete(first.InnerSignatures.ToList()));
        // Deleting First also takes its Counter child, which leaves Second alone.
        Assert.Equal(new[] { "DeleteSign Second" }, delete(new List<Signature> { first }));
        // A callback returning false ends DeleteSign with OperationCanceledException.
        Assert.Throws<OperationCanceledException>(() => CryptoRoutines.DeleteSign(null, new MemoryStream(), null, handle, null, null, signatures, new List<Signature> { first }, done => false));
      }
      finally
      {
        Directory.Delete(folder, true);
      }
    }

    [Fact]
    public void DetachedSignatureIsRewrittenInPlaceAsBase64()
    {
      string folder = TempFolder();
      try
      {
        string file = Path.Combine(folder, "act.txt.sig"), source = Path.Combine(folder, "act.txt");
        // Detached, with Counter on First; the content is written beside it as act.txt.
        File.WriteAllBytes(file, SignTwice(false, true));
        File.WriteAllBytes(source, Content);

        // Only the countersignature is ticked; the file is rewritten in place as Base64.
        Assert.Equal(new[] { Resources.Text_Success }, RunWizard(file, null, true, s => Name(s) == "DeleteSign Counter"));

        // Only the two original files remain after the in-place rewrite.
        Assert.Equal(new[] { "act.txt", "act.txt.sig" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n).ToArray());
        // The Base64 text decodes to DER, whose first byte 0x30 is the SEQUENCE tag.
        Assert.Equal(0x30, Convert.FromBase64String(File.ReadAllText(file))[0]);
        // The content is detached, so the source is passed to reopen the file; Counter is gone and
        // both main signatures still verify.
        Assert.Equal(new[] { "DeleteSign First", "DeleteSign Second" }, VerifiedTree(file, source));
      }
      finally
      {
        Directory.Delete(folder, true);
      }
    }
  }
}
