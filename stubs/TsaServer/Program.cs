// Stands in for a time-stamp service (RFC 3161 over HTTP: POST application/timestamp-query), which cannot be had.
// Answers with BouncyCastle's TimeStampResponseGenerator, signing with a test key and certificate made at start.
using System;
using System.IO;
using System.Net;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;

namespace TsaServer
{
  public static class Program
  {
    public static int Main(string[] args)
    {
      int port;
      if (args.Length != 1 || !int.TryParse(args[0], out port))
      {
        Console.Error.WriteLine("usage: TsaServer PORT");
        return 2;
      }

      // The TSA's key and certificate (extended key usage id-kp-timeStamping, critical, as RFC 3161 requires).
      SecureRandom random = new SecureRandom();
      // The key pair and the self-issued certificate are made anew at each start, unlike a real
      // TSA, whose certificate persists and is issued by a CA, so tokens from before a restart
      // carry a certificate that later runs do not know.
      RsaKeyPairGenerator keys = new RsaKeyPairGenerator();
      keys.Init(new KeyGenerationParameters(random, 2048));
      AsymmetricCipherKeyPair pair = keys.GenerateKeyPair();
      X509Name name = new X509Name("CN=Test TSA,O=CryptoClient stand-in");
      X509V3CertificateGenerator cg = new X509V3CertificateGenerator();
      cg.SetSerialNumber(BigInteger.ProbablePrime(64, random));
      cg.SetIssuerDN(name);
      cg.SetSubjectDN(name);
      cg.SetNotBefore(DateTime.UtcNow.AddDays(-1));
      cg.SetNotAfter(DateTime.UtcNow.AddYears(1));
      cg.SetPublicKey(pair.Public);
      cg.AddExtension(X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(KeyPurposeID.IdKPTimeStamping));
      X509Certificate certificate = cg.Generate(new Asn1SignatureFactory("SHA256WITHRSA", pair.Private, random));

      TimeStampTokenGenerator tokens = new TimeStampTokenGenerator(pair.Private, certificate, TspAlgorithms.Sha256, "2.5.29.32.0");
      tokens.SetCertificates(X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(new[] { certificate })));
      TimeStampResponseGenerator responses = new TimeStampResponseGenerator(tokens, TspAlgorithms.Allowed);

      HttpListener listener = new HttpListener();
      listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
      listener.Start();
      Console.WriteLine("TsaServer listening on http://127.0.0.1:{0}/", port);
      long serial = 0;
      while (true)
      {
        HttpListenerContext context = listener.GetContext();
        byte[] reply;
        try
        {
          MemoryStream body = new MemoryStream();
          context.Request.InputStream.CopyTo(body);
          TimeStampRequest request = new TimeStampRequest(body.ToArray());
          reply = responses.Generate(request, BigInteger.ValueOf(++serial), DateTime.UtcNow).GetEncoded();
          context.Response.ContentType = "application/timestamp-reply";
        }
        catch (Exception e)
        {
          context.Response.StatusCode = 400;
          reply = System.Text.Encoding.UTF8.GetBytes(e.Message);
        }
        Console.WriteLine("{0} {1} -> {2}, {3} bytes", DateTime.Now.ToString("HH:mm:ss"), context.Request.ContentType, context.Response.StatusCode, reply.Length);
        context.Response.ContentLength64 = reply.Length;
        context.Response.OutputStream.Write(reply, 0, reply.Length);
        context.Response.Close();
      }
    }
  }
}
