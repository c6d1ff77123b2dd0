/*
 * Builds self-signed test certificates with BouncyCastle and moves them in and out of the current
 * user's certificate stores. Make creates a key pair and a certificate, writes both into a PKCS#12
 * file in the temp folder under the password "test", and returns the .NET certificate, the private
 * key and that file's path in one Made. MakeTimeStamping builds a time-stamping certificate the
 * same way but writes no file. ImportWithKey reads that file, so it only works on a Made from
 * Make. Add, Find and Remove each open the named CurrentUser store, do one thing and close it
 * again.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace CryptoClient.Tests
{
  /// <summary>
  /// Test certificates made at test time: self-signed RSA certificates, optionally put with their private key
  /// into the current user's My store (Mono keeps keys apart from certificates: certmgr -importKey).
  /// </summary>
  static class TestCertificates
  {
    /// <summary>
    /// One shared generator supplies key generation, serial numbers, signatures and the PKCS#12
    /// encryption of every certificate made here.
    /// </summary>
    static readonly SecureRandom random = new SecureRandom();

    /// <summary>
    /// Result of Make or MakeTimeStamping; PfxFile stays null for a time-stamping certificate.
    /// </summary>
    public class Made
    {
      public X509Certificate2 Certificate;
      public AsymmetricKeyParameter PrivateKey;
      public string PfxFile;
    }

    /// <summary>
    /// Any keyAlgorithm other than "RSA" gets a 256-bit key size and an ECDSA signature, so it must
    /// name a generator that accepts that size; notAfter defaults to one year from now, and a past
    /// value gives an already expired certificate.
    /// </summary>
    public static Made Make(string cn, DateTime? notAfter = null, string keyAlgorithm = "RSA")
    {
      IAsymmetricCipherKeyPairGenerator generator = GeneratorUtilities.GetKeyPairGenerator(keyAlgorithm);
      if (keyAlgorithm == "RSA")
        generator.Init(new KeyGenerationParameters(random, 2048));
      else
        generator.Init(new KeyGenerationParameters(random, 256));
      // The loop can only repeat for RSA keys; an EC pair ends it at once because the type test
      // fails.
      AsymmetricCipherKeyPair pair;
      // Mono's store loses an RSA key whose private parts have a leading zero byte: such keys are made again.
      do pair = generator.GenerateKeyPair();
      while (pair.Private is RsaPrivateCrtKeyParameters && !FullLength((RsaPrivateCrtKeyParameters)pair.Private));
      X509V3CertificateGenerator cg = new X509V3CertificateGenerator();
      // Issuer and subject are the same name, which makes the certificate self-signed.
      X509Name name = new X509Name("CN=" + cn + ",O=CryptoClient Tests");
      // A 64-bit probable prime serves as the serial, so certificates made in one run are unlikely
      // to share one.
      cg.SetSerialNumber(BigInteger.ProbablePrime(64, random));
      cg.SetIssuerDN(name);
      cg.SetSubjectDN(name);
      // Starting a day back keeps the certificate valid even when the verifying clock is slightly
      // behind.
      cg.SetNotBefore(DateTime.UtcNow.AddDays(-1));
      cg.SetNotAfter(notAfter ?? DateTime.UtcNow.AddYears(1));
      cg.SetPublicKey(pair.Public);
      // The signature algorithm follows keyAlgorithm as the key size does: SHA-256 with RSA,
      // otherwise SHA-256 with ECDSA.
      Org.BouncyCastle.X509.X509Certificate bc = cg.Generate(new Asn1SignatureFactory(keyAlgorithm == "RSA" ? "SHA256WITHRSA" : "SHA256WITHECDSA", pair.Private, random));

      // Key and certificate are both encrypted with SHA and 3-key triple DES, and the container is
      // DER encoded; this is the file that ImportWithKey hands to certmgr -importKey.
      Pkcs12Store store = new Pkcs12StoreBuilder()
        .SetKeyAlgorithm(PkcsObjectIdentifiers.PbeWithShaAnd3KeyTripleDesCbc)
        .SetCertAlgorithm(PkcsObjectIdentifiers.PbeWithShaAnd3KeyTripleDesCbc).SetUseDerEncoding(true).Build();
      // The key entry's alias is the common name, and its chain holds only the self-signed
      // certificate.
      store.SetKeyEntry(cn, new AsymmetricKeyEntry(pair.Private), new[] { new X509CertificateEntry(bc) });
      // A random GUID file name keeps the files of repeated or concurrent tests apart.
      string pfx = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pfx");
      using (FileStream f = File.Create(pfx))
        store.Save(f, "test".ToCharArray(), random);
      // The certificate is rebuilt from its DER bytes, so it carries no private key; the key is
      // returned separately for BouncyCastle signing.
      return new Made { Certificate = new X509Certificate2(bc.GetEncoded()), PrivateKey = pair.Private, PfxFile = pfx };
    }

    /// <summary>
    /// Every RSA part must fill its full width. For a 2048-bit modulus of 256 bytes, the private
    /// exponent must also be 256 bytes and P, Q, DP, DQ and QInv 128 bytes each; a part whose top
    /// byte is zero comes out one byte shorter and fails the check.
    /// </summary>
    static bool FullLength(RsaPrivateCrtKeyParameters key)
    {
      int length = key.Modulus.ToByteArrayUnsigned().Length;
      return key.Exponent.ToByteArrayUnsigned().Length == length
        && new[] { key.P, key.Q, key.DP, key.DQ, key.QInv }.All(part => part.ToByteArrayUnsigned().Length == length / 2);
    }

    /// <summary>
    /// A self-signed RSA certificate of a time-stamp service: extended key usage id-kp-timeStamping only, critical (RFC 3161).
    /// </summary>
    public static Made MakeTimeStamping(string cn)
    {
      // Unlike Make, this does not regenerate keys with short parts and writes no PKCS#12 file, so
      // PfxFile stays null.
      IAsymmetricCipherKeyPairGenerator generator = GeneratorUtilities.GetKeyPairGenerator("RSA");
      generator.Init(new KeyGenerationParameters(random, 2048));
      AsymmetricCipherKeyPair pair = generator.GenerateKeyPair();
      X509V3CertificateGenerator cg = new X509V3CertificateGenerator();
      X509Name name = new X509Name("CN=" + cn + ",O=CryptoClient Tests");
      cg.SetSerialNumber(BigInteger.ProbablePrime(64, random));
      cg.SetIssuerDN(name);
      cg.SetSubjectDN(name);
      cg.SetNotBefore(DateTime.UtcNow.AddDays(-1));
      cg.SetNotAfter(DateTime.UtcNow.AddYears(1));
      cg.SetPublicKey(pair.Public);
      // The extension is marked critical, so a verifier that does not understand extended key
      // usage must reject the certificate.
      cg.AddExtension(X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(KeyPurposeID.IdKPTimeStamping));
      Org.BouncyCastle.X509.X509Certificate bc = cg.Generate(new Asn1SignatureFactory("SHA256WITHRSA", pair.Private, random));
      return new Made { Certificate = new X509Certificate2(bc.GetEncoded()), PrivateKey = pair.Private };
    }

    /// <summary>
    /// Puts the certificate with its private key into CurrentUser\My; returns the store's copy.
    /// </summary>
    public static X509Certificate2 ImportWithKey(Made made)
    {
      // certmgr imports key and certificate from the PKCS#12 file into My under Make's password
      // "test"; standard output is read to its end before the wait so a full pipe cannot stall the
      // child.
      Process p = Process.Start(new ProcessStartInfo("certmgr", "-importKey -c -p test My \"" + made.PfxFile + "\"")
        { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
      p.StandardOutput.ReadToEnd();
      p.WaitForExit();
      // The certificate is also added through X509Store, and the store's copy is then looked up by
      // thumbprint, which gives null when it is absent.
      Add(StoreName.My, made.Certificate);
      return Find(StoreName.My, made.Certificate.Thumbprint);
    }

    public static void Add(StoreName storeName, X509Certificate2 certificate)
    {
      X509Store store = new X509Store(storeName, StoreLocation.CurrentUser);
      store.Open(OpenFlags.ReadWrite);
      // Copying from the raw bytes adds only the public certificate, without any private key the
      // given object may carry.
      store.Add(new X509Certificate2(certificate.RawData));
      store.Close();
    }

    public static X509Certificate2 Find(StoreName storeName, string thumbprint)
    {
      X509Store store = new X509Store(storeName, StoreLocation.CurrentUser);
      store.Open(OpenFlags.ReadOnly);
      X509Certificate2Collection found = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
      store.Close();
      // Returns the first match, or null when the thumbprint is not in the store.
      return found.Count > 0 ? found[0] : null;
    }

    public static void Remove(StoreName storeName, X509Certificate2 certificate)
    {
      X509Store store = new X509Store(storeName, StoreLocation.CurrentUser);
      store.Open(OpenFlags.ReadWrite);
      // Every certificate with the same thumbprint is removed; when there is none, nothing
      // changes.
      foreach (X509Certificate2 c in store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false))
        store.Remove(c);
      store.Close();
    }
  }
}
