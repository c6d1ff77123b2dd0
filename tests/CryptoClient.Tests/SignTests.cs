/*
 * Signs a 300000-byte random file through the sign wizard with a certificate imported into the
 * store, then checks the output with Bouncy Castle. The cases cover attached and detached
 * signatures, DER and Base64, zipped output, a signer-location attribute, time-stamps from a local
 * TSA process, and cancelling. StoreSigner imports the certificate once for the class, and each
 * SignTests instance writes its own temporary input, which Run deletes afterwards. Run sets
 * FileData_Sign's static options and afterwards clears the ones that tests set beforehand, so none
 * carries into the next test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using CryptoClient.Properties;
using CryptoClient.Wizard;
using ICSharpCode.SharpZipLib.Zip;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Esf;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Xunit;

namespace CryptoClient.Tests
{
  /// <summary>
  /// A certificate with its private key in CurrentUser\My for the whole class; removed afterwards.
  /// </summary>
  public sealed class StoreSigner : IDisposable
  {
    /// <summary>
    /// Imported once for the class through IClassFixture; Dispose takes it out of the My store
    /// again.
    /// </summary>
    public readonly X509Certificate2 Certificate = TestCertificates.ImportWithKey(TestCertificates.Make("Sign Tests"));

    public void Dispose()
    {
      TestCertificates.Remove(StoreName.My, Certificate);
    }
  }

  /// <summary>
  /// Tests in one xUnit collection don't run in parallel, and these share FileData_Sign's static
  /// options.
  /// </summary>
  [Collection("Sign wizard")]
  public class SignTests : IClassFixture<StoreSigner>
  {
    readonly X509Certificate2 signer;
    readonly byte[] data = new byte[300000];
    /// <summary>
    /// xUnit makes a new instance per test, so each test gets a new temporary file.
    /// </summary>
    readonly string input = Path.GetTempFileName();

    public SignTests(StoreSigner fixture)
    {
      signer = fixture.Certificate;
      // Seed 6 gives the same content on every run.
      new Random(6).NextBytes(data);
      File.WriteAllBytes(input, data);
    }

    /// <summary>
    /// Options as MainForm.Form.Sign_Click and the pages leave them; the wizard runs from page start to its results.
    /// </summary>
    FileData_Sign Run(int start, bool detached, bool base64 = false, bool zip = false, string output = null, Action<Sign_Proceed> started = null)
    {
      // These are static options read by the wizard, so they are set before it is built.
      FileData_Sign.Initialize(base64, detached, new X509Certificate2Collection(signer));
      FileData_Sign.Zip = zip;
      // By default the output is the input path plus the default sign extension.
      FileData_Sign task = new FileData_Sign(Guid.NewGuid(), input, data.Length, output ?? input + Resources.DefaultSignExtension);
      try
      {
        Ui.Run(() =>
        {
          WizardContext<FileData_Sign> context = new WizardContext<FileData_Sign>();
          context.Tasks.Add(task);
          Wizard<FileData_Sign> wizard = new Wizard<FileData_Sign>(Resources.WizardConfig_Sign, context, start, false, Resources.fj_logo);
          wizard.Show();
          // Next is clicked through every page from start until Sign_Proceed is shown; the click
          // after the loop starts signing.
          while (!(wizard.Engine.ActivePage is Sign_Proceed))
            Ui.Click(wizard.NextButton);
          Ui.Click(wizard.NextButton);
          // started runs on the proceed page after signing has begun and before the wait.
          if (started != null)
            started((Sign_Proceed)wizard.Engine.ActivePage);
          Ui.WaitFor(() => wizard.Engine.ActivePage is Sign_Results);
          wizard.Close();
        });
      }
      finally
      {
        // Options set by individual tests are cleared even when the run fails.
        FileData_Sign.CAdES_ConnectionSettings = null;
        FileData_Sign.MessageTimestamp_TSA = FileData_Sign.SignatureTimestamp_TSA = null;
        FileData_Sign.SignerLocation = false;
        // The input is deleted here, so Run can be called only once per instance.
        File.Delete(input);
      }
      return task;
    }

    SignerInformation Verify(byte[] cms, bool detached)
    {
      // Detached signatures are checked against data passed separately; attached ones must carry
      // the same bytes inside.
      CmsSignedData signed = detached ? new CmsSignedData(new CmsProcessableByteArray(data), cms) : new CmsSignedData(cms);
      if (!detached)
      {
        MemoryStream content = new MemoryStream();
        signed.SignedContent.Write(content);
        Assert.Equal(data, content.ToArray());
      }
      SignerInformation info = signed.GetSignerInfos().GetSigners().Cast<SignerInformation>().Single();
      // Single fails unless there is exactly one signer, and the signature is verified with the
      // store certificate.
      Assert.True(info.Verify(DotNetUtilities.FromX509Certificate(signer)));
      return info;
    }

    [Theory]
    [InlineData(false, false)]
    [InlineData(false, true)]
    [InlineData(true, false)]
    public void ProceedSignsWithTheStoreCertificate(bool detached, bool base64)
    {
      FileData_Sign task = Run(2, detached, base64);
      try
      {
        Assert.Equal(ProceedState.OK, task.Result.State);
        byte[] output = File.ReadAllBytes(task.OutputFile);
        // DER starts with 0x30 and its Base64 text doesn't.
        Assert.Equal(base64, output[0] != 0x30);
        Verify(base64 ? Convert.FromBase64String(File.ReadAllText(task.OutputFile)) : output, detached);
      }
      finally
      {
        File.Delete(task.OutputFile);
      }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ZipOnlyForAttached(bool detached)
    {
      // The output name carries the zip extension after the sign extension.
      FileData_Sign task = Run(4, detached, zip: true, output: input + Resources.DefaultSignExtension + Resources.DefaultZipExtension);
      try
      {
        Assert.Equal(ProceedState.OK, task.Result.State);
        // Detached output isn't zipped, so it is read directly as DER.
        if (detached)
        {
          Verify(File.ReadAllBytes(task.OutputFile), true);
          return;
        }
        using (ZipFile zip = new ZipFile(task.OutputFile))
        {
          ZipEntry entry = zip.Cast<ZipEntry>().Single();
          // The single entry is named after the output file without its last extension.
          Assert.Equal(Path.GetFileNameWithoutExtension(task.OutputFile), entry.Name);
          MemoryStream cms = new MemoryStream();
          zip.GetInputStream(entry).CopyTo(cms);
          Verify(cms.ToArray(), false);
        }
      }
      finally
      {
        File.Delete(task.OutputFile);
      }
    }

    [Fact]
    public void SignerLocationAttributeWhenSet()
    {
      FileData_Sign.SignerLocation = true;
      FileData_Sign.SignerLocation_Country = "RU";
      FileData_Sign.SignerLocation_Locality = "Москва";
      // Six postal lines with only the first filled; the attribute keeps just the non-empty one,
      // as the assertion below shows.
      FileData_Sign.SignerLocation_PostalAddress = new[] { "ул. Тверская, 1", "", "", "", "", "" };
      FileData_Sign task = Run(3, false);
      try
      {
        SignerLocation location = SignerLocation.GetInstance(
          Verify(File.ReadAllBytes(task.OutputFile), false).SignedAttributes[PkcsObjectIdentifiers.IdAAEtsSignerLocation].AttrValues[0]);
        Assert.Equal("RU", location.Country.GetString());
        Assert.Equal("Москва", location.Locality.GetString());
        Assert.Equal(new[] { "ул. Тверская, 1" }, location.GetPostal().Select(p => p.GetString()));
      }
      finally
      {
        File.Delete(task.OutputFile);
      }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void TimeStampsFromTheService(bool cades)
    {
      // Started for each case on a free port and stopped on dispose.
      using (TimeStampService tsa = new TimeStampService())
      {
        // CAdES mode takes one connection. Otherwise one two-entry list serves both the content
        // and the signature time-stamps; its first entry points at a loopback port where the test
        // starts no server.
        if (cades)
          FileData_Sign.CAdES_ConnectionSettings = new ConnectionSettings(tsa.Uri);
        else
          FileData_Sign.MessageTimestamp_TSA = FileData_Sign.SignatureTimestamp_TSA = new List<ConnectionSettings> { new ConnectionSettings("http://127.0.0.1:1/"), new ConnectionSettings(tsa.Uri) };
        FileData_Sign task = Run(3, false);
        try
        {
          Assert.Equal(ProceedState.OK, task.Result.State);
          SignerInformation info = Verify(File.ReadAllBytes(task.OutputFile), false);
          // A signature time-stamp's message imprint is the SHA-256 of the signature value; a
          // content time-stamp's is the SHA-256 of the data.
          byte[] signatureDigest = DigestUtilities.CalculateDigest("SHA-256", info.GetSignature());
          if (cades)
          {
            // In CAdES mode the only token checked is the unsigned ESC time-stamp over the
            // signature value.
            Assert.Equal(signatureDigest, Token(info.UnsignedAttributes, PkcsObjectIdentifiers.IdAAEtsEscTimeStamp).TimeStampInfo.GetMessageImprintDigest());
            return;
          }
          // The content time-stamp is a signed attribute, and the signature time-stamp is an
          // unsigned one.
          Assert.Equal(DigestUtilities.CalculateDigest("SHA-256", data), Token(info.SignedAttributes, PkcsObjectIdentifiers.IdAAEtsContentTimestamp).TimeStampInfo.GetMessageImprintDigest());
          Assert.Equal(signatureDigest, Token(info.UnsignedAttributes, PkcsObjectIdentifiers.IdAASignatureTimeStampToken).TimeStampInfo.GetMessageImprintDigest());
        }
        finally
        {
          File.Delete(task.OutputFile);
        }
      }
    }

    /// <summary>
    /// The time-stamp token of the attribute, checked against the TSA certificate it carries.
    /// </summary>
    static TimeStampToken Token(Org.BouncyCastle.Asn1.Cms.AttributeTable attributes, Org.BouncyCastle.Asn1.DerObjectIdentifier oid)
    {
      // The attribute's first value is a ContentInfo that wraps the token.
      TimeStampToken token = new TimeStampToken(Org.BouncyCastle.Asn1.Cms.ContentInfo.GetInstance(attributes[oid].AttrValues[0]));
      // Validate checks the token with the certificate carried inside it that matches its signer
      // ID; Single fails if there isn't exactly one.
      token.Validate(token.GetCertificates("Collection").GetMatches(token.SignerID).Cast<Org.BouncyCastle.X509.X509Certificate>().Single());
      return token;
    }

    [Fact]
    public void CancelThroughProgressDeletesThePartialOutput()
    {
      // Pass is a non-public field of the proceed page's base class.
      FieldInfo pass = typeof(Base_Proceed<FileData_Sign>).GetField("Pass", BindingFlags.Instance | BindingFlags.NonPublic);
      // Pass is set as the file starts (its name shows): the first progress report answers false.
      FileData_Sign task = Run(4, false, started: page => Ui.Find<System.Windows.Forms.Label>(page, "label_FileName").TextChanged += delegate { pass.SetValue(page, true); });
      // Cancelling mid-file ends the task as Abort, and the partly written output is removed.
      Assert.Equal(ProceedState.Abort, task.Result.State);
      Assert.False(File.Exists(task.OutputFile));
    }
  }

  /// <summary>
  /// The stand-in time-stamp server (stubs/TsaServer, built beside the tests) on a free port of 127.0.0.1.
  /// </summary>
  sealed class TimeStampService : IDisposable
  {
    readonly Process process;
    public readonly string Uri;

    public TimeStampService()
    {
      // Port 0 lets the system pick a free port; the listener stops at once so that the server
      // process can bind the port.
      TcpListener free = new TcpListener(IPAddress.Loopback, 0);
      free.Start();
      int port = ((IPEndPoint)free.LocalEndpoint).Port;
      free.Stop();
      Uri = "http://127.0.0.1:" + port + "/";
      // Runs TsaServer.exe from the test output folder under mono and passes it the port.
      process = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TsaServer.exe") + "\" " + port)
        { UseShellExecute = false, RedirectStandardOutput = true });
      // It prints one line once it listens.
      process.StandardOutput.ReadLine();
    }

    public void Dispose()
    {
      // Killed rather than asked to stop; WaitForExit makes sure it has ended before Dispose
      // returns.
      process.Kill();
      process.WaitForExit();
    }
  }
}
