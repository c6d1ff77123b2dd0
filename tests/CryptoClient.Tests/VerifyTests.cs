/*
 * Tests the Verify wizard end to end on CMS signatures made here with BouncyCastle. Sign builds
 * SignedData over a fixed UTF-8 text, attached or detached, and can rewrite its single signer to
 * add a time stamp or a countersignature. Verify opens the wizard, adds the files and steps
 * through to the certificates page. There SignatureRows picks the rows tagged with a Signature,
 * and Results moves on to the results page and reads it. Each test works in its own temp folder,
 * and a certificate put into Root for the certificate check is removed again in the test's finally
 * block.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CryptoClient.Properties;
using CryptoClient.Wizard;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509.Store;
using Xunit;
using Signature = SPS.Crypto.CMS.Signature;

namespace CryptoClient.Tests
{
  public class VerifyTests
  {
    /// <summary>
    /// Every test signs this content; a detached signature is verified against these exact bytes
    /// written beside it.
    /// </summary>
    static readonly byte[] Content = Encoding.UTF8.GetBytes("Договор № 17 от 01.02.2024\r\nСумма: 1000 руб.\r\n");

    /// <summary>
    /// CMS SignedData (DER) of the content by the signer, with the signer's certificate; change may rebuild the signer.
    /// </summary>
    static byte[] Sign(TestCertificates.Made signer, bool attached, Func<SignerInformation, SignerInformation> change = null, params X509Certificate2[] more)
    {
      // The signer uses SHA-256; the signer's certificate and any extra ones go into the
      // SignedData certificate set so the verifier can find them.
      CmsSignedDataGenerator generator = new CmsSignedDataGenerator();
      generator.AddSigner(signer.PrivateKey, DotNetUtilities.FromX509Certificate(signer.Certificate), CmsSignedGenerator.DigestSha256);
      generator.AddCertificates(Store(new[] { signer.Certificate }.Concat(more).ToArray()));
      CmsSignedData data = generator.Generate(new CmsProcessableByteArray(Content), attached);
      // change receives the single SignerInformation and returns its replacement, and
      // ReplaceSigners builds new SignedData around that replacement.
      if (change != null)
        data = CmsSignedData.ReplaceSigners(data, new SignerInformationStore(change(data.GetSignerInfos().GetSigners().Cast<SignerInformation>().Single())));
      // Returns DER bytes; an attached signature holds Content, a detached one leaves it out.
      return data.GetEncoded();
    }

    static IX509Store Store(params X509Certificate2[] certificates)
    {
      // Converts .NET certificates to BouncyCastle ones inside a collection store, the form that
      // AddCertificates and SetCertificates take.
      return X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(certificates.Select(DotNetUtilities.FromX509Certificate).ToArray()));
    }

    /// <summary>
    /// Runs the Verify wizard as the main window starts it, from the files page through Verify_Proceed to
    /// Verify_Certificates, and hands the wizard and the signature tree over.
    /// </summary>
    static void Verify(string[] files, bool checkCertificates, Action<Wizard<FileData_Verify>, DataGridView> check)
    {
      Ui.Run(() =>
      {
        // Sets the static verify mode before the wizard is built, including whether certificates
        // are checked.
        FileData_Verify.Initialize(checkCertificates);
        Wizard<FileData_Verify> wizard = new Wizard<FileData_Verify>(Resources.WizardConfig_Verify, new WizardContext<FileData_Verify>(), 1, false, Resources.fj_logo);
        wizard.Show();
        try
        {
          // Files are added straight to the attached-files grid of the first page, without a file
          // dialog.
          Ui.Find<FilesGrid>(wizard.Engine.ActivePage, "filesGrid_Attached").AddFiles(files);
          Ui.Click(wizard.NextButton);
          Assert.IsType<Verify_Proceed>(wizard.Engine.ActivePage);
          // The second Next starts verification; the loop pumps messages until the certificates
          // page appears or a minute passes, and after that IsType fails the test.
          Ui.Click(wizard.NextButton);
          DateTime until = DateTime.Now.AddMinutes(1);
          while (!(wizard.Engine.ActivePage is Verify_Certificates) && DateTime.Now < until)
          {
            Application.DoEvents();
            Thread.Sleep(10);
          }
          Verify_Certificates page = Assert.IsType<Verify_Certificates>(wizard.Engine.ActivePage);
          check(wizard, Ui.Find<DataGridView>(page, "dataGridView"));
        }
        finally
        {
          // The wizard is closed even when a check throws.
          wizard.Close();
        }
      });
    }

    static DataGridViewRow[] SignatureRows(DataGridView grid)
    {
      // Only rows tagged with a Signature are signature rows; other rows of the tree are skipped.
      return grid.Rows.Cast<DataGridViewRow>().Where(r => r.Tag is Signature).ToArray();
    }

    static string[] Results(Wizard<FileData_Verify> wizard)
    {
      // Moves on from the certificates page and returns the result text of every row on the
      // results page.
      Ui.Click(wizard.NextButton);
      Assert.IsType<Verify_Results>(wizard.Engine.ActivePage);
      DataGridView grid = Ui.Find<DataGridView>(wizard.Engine.ActivePage, "dataGridView");
      return grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["Column_Result"].Value).ToArray();
    }

    static string TempFolder()
    {
      // A fresh folder per test keeps the verification output files apart; the test deletes it in
      // its finally block.
      string folder = Path.Combine(Path.GetTempPath(), "verify-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(folder);
      return folder;
    }

    [Fact]
    public void AttachedAndDetachedSignedFilesVerify()
    {
      TestCertificates.Made signer = TestCertificates.Make("Verify Signer");
      // Adding the self-signed certificate to Root lets the certificate check report it valid; the
      // finally block removes it again.
      TestCertificates.Add(StoreName.Root, signer.Certificate);
      string folder = TempFolder();
      try
      {
        // Three signature files are made: an attached DER one, the same attached signature as
        // Base64 text with line breaks, and a detached one whose name minus .sig is the content
        // file source.txt.
        string der = Path.Combine(folder, "der.txt.sig"), base64 = Path.Combine(folder, "base64.txt.sig");
        string detached = Path.Combine(folder, "source.txt.sig"), source = Path.Combine(folder, "source.txt");
        File.WriteAllBytes(der, Sign(signer, true));
        File.WriteAllText(base64, Convert.ToBase64String(Sign(signer, true), Base64FormattingOptions.InsertLineBreaks));
        File.WriteAllBytes(detached, Sign(signer, false));
        File.WriteAllBytes(source, Content);

        Verify(new[] { der, base64, detached }, true, (wizard, grid) =>
        {
          Assert.Equal(3, SignatureRows(grid).Length);
          foreach (DataGridViewRow row in SignatureRows(grid))
          {
            Assert.Equal(Resources.Text_SignOK, row.Cells["Column_SignStatus"].Value);
            Assert.Equal(Resources.Text_Valid, row.Cells["Column_CertificateStatus"].Value);
          }
          Assert.Equal(new[] { Resources.Text_Success, Resources.Text_Success, Resources.Text_Success }, Results(wizard));

          // Back from the results and forward again lists every file and signature once.
          Ui.Click(wizard.PrevButton);
          Assert.Equal(3, SignatureRows(grid).Length);
          Assert.Equal(new[] { Resources.Text_Success, Resources.Text_Success, Resources.Text_Success }, Results(wizard));
        });
        // Verifying an attached signature writes its content out beside it, under the name without
        // .sig.
        Assert.Equal(Content, File.ReadAllBytes(Path.Combine(folder, "der.txt")));
        Assert.Equal(Content, File.ReadAllBytes(Path.Combine(folder, "base64.txt")));
      }
      finally
      {
        TestCertificates.Remove(StoreName.Root, signer.Certificate);
        Directory.Delete(folder, true);
      }
    }

    [Fact]
    public void ChangedContentByteGivesError()
    {
      TestCertificates.Made signer = TestCertificates.Make("Verify Changed");
      string folder = TempFolder();
      try
      {
        string detached = Path.Combine(folder, "source.txt.sig"), source = Path.Combine(folder, "source.txt");
        File.WriteAllBytes(detached, Sign(signer, false));
        byte[] changed = (byte[])Content.Clone();
        // Flipping the lowest bit of the fourth byte is enough to make the detached signature's
        // digest check fail.
        changed[3] ^= 1;
        File.WriteAllBytes(source, changed);

        // The certificate check is off here, so only the signature status is tested.
        Verify(new[] { detached }, false, (wizard, grid) =>
        {
          Assert.Equal(Resources.Text_Error, SignatureRows(grid).Single().Cells["Column_SignStatus"].Value);
          Assert.Equal(new[] { Resources.Text_Error }, Results(wizard));
        });
      }
      finally
      {
        Directory.Delete(folder, true);
      }
    }

    [Fact]
    public void TimeStampAndCountersignatureShowInTheTree()
    {
      TestCertificates.Made signer = TestCertificates.Make("Verify Tree Signer"), counter = TestCertificates.Make("Verify Countersigner");
      TestCertificates.Made tsa = TestCertificates.MakeTimeStamping("Verify TSA");
      string folder = TempFolder();
      try
      {
        string file = Path.Combine(folder, "tree.txt.sig");
        File.WriteAllBytes(file, Sign(signer, true, s =>
        {
          TimeStampTokenGenerator stamps = new TimeStampTokenGenerator(tsa.PrivateKey, DotNetUtilities.FromX509Certificate(tsa.Certificate), TspAlgorithms.Sha256, "1.2.3.4");
          stamps.SetCertificates(Store(tsa.Certificate));
          TimeStampRequestGenerator requests = new TimeStampRequestGenerator();
          requests.SetCertReq(true);
          TimeStampRequest request = requests.Generate(TspAlgorithms.Sha256, DigestUtilities.CalculateDigest("SHA256", s.GetSignature()));
          // The token's serial number is one, and its time is now in UTC.
          TimeStampToken token = stamps.Generate(request, BigInteger.One, DateTime.UtcNow);
          // The token's ContentInfo becomes the signer's only unsigned attribute, under the
          // identifier given here; any earlier unsigned attributes are replaced.
          s = SignerInformation.ReplaceUnsignedAttributes(s, new AttributeTable(new Asn1EncodableVector(
            new Org.BouncyCastle.Asn1.Cms.Attribute(new DerObjectIdentifier("1.2.840.113549.1.9.16.2.14"), new DerSet(token.ToCmsSignedData().ContentInfo)))));
          CmsSignedDataGenerator countersigners = new CmsSignedDataGenerator();
          countersigners.AddSigner(counter.PrivateKey, DotNetUtilities.FromX509Certificate(counter.Certificate), CmsSignedGenerator.DigestSha256);
          // The countersigner signs the signer's signature value and is added as a further
          // unsigned attribute; its certificate reaches the SignedData through the more argument.
          return SignerInformation.AddCounterSigners(s, countersigners.GenerateCounterSigners(s));
        }, counter.Certificate));

        Verify(new[] { file }, false, (wizard, grid) =>
        {
          // Sorting by Kind gives the signer, then the time stamp, then the countersigner, the
          // order the tooltip checks below expect.
          DataGridViewRow[] rows = SignatureRows(grid).OrderBy(r => ((Signature)r.Tag).Kind).ToArray();
          Assert.Equal(new uint[] { 0x01, 0x500, 0x1001 }, rows.Select(r => ((Signature)r.Tag).Kind).ToArray());
          string[] tips = rows.Select(r => r.Cells["Column_FileSign"].ToolTipText).ToArray();
          Assert.Equal(string.Format(Resources.Text_Sign2, "Verify Tree Signer"), tips[0]);
          // Formatting Text_SignatureTimeStamp with an empty argument gives its fixed opening, and
          // the TSA's name must end the tooltip in quotes.
          Assert.StartsWith(string.Format(Resources.Text_SignatureTimeStamp, ""), tips[1]);
          Assert.EndsWith("\"Verify TSA\"", tips[1]);
          Assert.Equal(string.Format(Resources.Text_CounterSignature, "Verify Countersigner"), tips[2]);
          Assert.All(rows, r => Assert.Equal(Resources.Text_SignOK, r.Cells["Column_SignStatus"].Value));
          // With the certificate check off, all three parts verify, yet the file's result is the
          // certificate-not-checked text rather than success.
          Assert.Equal(new[] { "Сертификат не проверен" }, Results(wizard));
        });
      }
      finally
      {
        Directory.Delete(folder, true);
      }
    }

    [Fact]
    public void CertificateCheckFailsForExpiredCertificate()
    {
      // A notAfter an hour in the past gives a certificate that is already expired at
      // verification, though it was valid from a day before.
      TestCertificates.Made signer = TestCertificates.Make("Verify Expired", DateTime.UtcNow.AddHours(-1));
      TestCertificates.Add(StoreName.Root, signer.Certificate);
      string folder = TempFolder();
      try
      {
        string file = Path.Combine(folder, "expired.txt.sig");
        File.WriteAllBytes(file, Sign(signer, true));

        Verify(new[] { file }, true, (wizard, grid) =>
        {
          DataGridViewRow row = SignatureRows(grid).Single();
          // The signature itself verifies; only the expired certificate fails its check.
          Assert.Equal(Resources.Text_SignOK, row.Cells["Column_SignStatus"].Value);
          Assert.Equal(Resources.Text_Error, row.Cells["Column_CertificateStatus"].Value);
          // A valid signature whose certificate fails its check is a warning, not an error.
          Assert.Equal(new[] { "Сертификат не проверен" }, Results(wizard));
        });
      }
      finally
      {
        TestCertificates.Remove(StoreName.Root, signer.Certificate);
        Directory.Delete(folder, true);
      }
    }
  }
}
