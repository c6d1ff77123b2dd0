using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Net.Pkcs11Interop.Common;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Ess;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using SPS.Crypto;
using static SPS.Crypto.CMS;
using Attribute = Org.BouncyCastle.Asn1.Cms.Attribute;
using ContentInfo = Org.BouncyCastle.Asn1.Cms.ContentInfo;
using SignedData = Org.BouncyCastle.Asn1.Cms.SignedData;
using SignerInfo = Org.BouncyCastle.Asn1.Cms.SignerInfo;
using IssuerAndSerialNumber = Org.BouncyCastle.Asn1.Cms.IssuerAndSerialNumber;
using Time = Org.BouncyCastle.Asn1.Cms.Time;

namespace CryptoClient
{
  public static partial class CryptoRoutines
  {
    /// <summary>
    /// Подпись хэша подписываемых атрибутов ключом сертификата; возвращает значение подписи для SignerInfo.
    /// </summary>
    internal delegate byte[] SignHashDelegate(X509Certificate2 Certificate, string DigestOid, byte[] Hash);

    const int SignChunkSize = 65536;

    /// <summary>
    /// Подписывает данные Input каждым сертификатом Certificates: в Output пишется CMS SignedData (присоединенная подпись -
    /// с содержимым, отсоединенная - без него), сертификаты включаются по IncludeOption. MessageTSA - штамп времени на данные
    /// (подписываемый атрибут), SignatureTSA - на значение подписи, CAdES - штамп службы CAdES на значение подписи
    /// (id-aa-ets-escTimeStamp); null - не нужен. Пустой адрес CAdES - настройки по умолчанию: службы штампов времени,
    /// сохраненные в настройках программы. Progress получает число обработанных байт файла (присоединенная подпись со
    /// штампами читает данные дважды); false - OperationCanceledException.
    /// </summary>
    public static void Sign(HashDataStream Input, Stream Output, bool Detached, X509Certificate2Collection Certificates, X509IncludeOption IncludeOption,
      List<ConnectionSettings> MessageTSA, List<ConnectionSettings> SignatureTSA, ConnectionSettings CAdES, ProgressNotifier Progress, bool TokenGostMode, EnterPinDelegate EnterPin)
    {
      // Токен ГОСТ: поток данных создан без сертификатов, хэш данных считается здесь; подпись - ключом токена.
      if (TokenGostMode)
        Sign(new HashDataStream(Input, Certificates), Output, Detached, Certificates, IncludeOption, MessageTSA, SignatureTSA, CAdES, Progress,
          (Certificate, DigestOid, Hash) => SignHashWithToken((TokenGost.Certificate)Certificate, Hash, EnterPin));
      else
        Sign(Input, Output, Detached, Certificates, IncludeOption, MessageTSA, SignatureTSA, CAdES, Progress, SignHashWithStoreKey);
    }

    internal static void Sign(HashDataStream Input, Stream Output, bool Detached, X509Certificate2Collection Certificates, X509IncludeOption IncludeOption,
      List<ConnectionSettings> MessageTSA, List<ConnectionSettings> SignatureTSA, ConnectionSettings CAdES, ProgressNotifier Progress, SignHashDelegate SignHash)
    {
      if (Certificates == null || Certificates.Count == 0)
        throw new ArgumentException(Properties.Resources.Sign_Certificates_NoCertificates);

      List<string> digestOids = new List<string>();
      Asn1EncodableVector digestAlgorithms = new Asn1EncodableVector();
      foreach (X509Certificate2 certificate in Certificates)
      {
        string oid = HashDataStream.DigestOidForKey(certificate.GetKeyAlgorithm());
        if (!digestOids.Contains(oid))
        {
          digestOids.Add(oid);
          digestAlgorithms.Add(new AlgorithmIdentifier(new DerObjectIdentifier(oid)));
        }
      }
      Asn1Set certificates = GetSignCertificates(Certificates, IncludeOption);

      // Отсоединенная подпись и присоединенная со штампами: сначала хэш данных, подписи и штампы, затем (присоединенная)
      // содержимое в Output вторым чтением; присоединенная без штампов пишет содержимое и хэширует за одно чтение.
      bool twice = !Detached && (MessageTSA != null || SignatureTSA != null || CAdES != null);
      long done = 0;
      Asn1Set signerInfos = null;
      if (Detached || twice)
      {
        done = CopyData(Input, null, Progress, done);
        signerInfos = MakeSignerInfos(Input, Certificates, MessageTSA, SignatureTSA, CAdES, SignHash);
      }
      if (Detached)
      {
        byte[] message = new ContentInfo(CmsObjectIdentifiers.SignedData, new SignedData(new DerSet(digestAlgorithms),
          new ContentInfo(CmsObjectIdentifiers.Data, null), certificates, null, signerInfos)).GetEncoded(Asn1Encodable.Der);
        Output.Write(message, 0, message.Length);
        return;
      }
      if (twice)
        Input.Seek(0, SeekOrigin.Begin);

      BerSequenceGenerator contentInfo = new BerSequenceGenerator(Output);
      contentInfo.AddObject(CmsObjectIdentifiers.SignedData);
      BerSequenceGenerator signedData = new BerSequenceGenerator(contentInfo.GetRawOutputStream(), 0, true);
      signedData.AddObject(new DerInteger(1));
      signedData.AddObject(new DerSet(digestAlgorithms));
      BerSequenceGenerator encapContentInfo = new BerSequenceGenerator(signedData.GetRawOutputStream());
      encapContentInfo.AddObject(CmsObjectIdentifiers.Data);
      using (Stream content = new BerOctetStringGenerator(encapContentInfo.GetRawOutputStream(), 0, true).GetOctetOutputStream(SignChunkSize))
        CopyData(Input, content, Progress, done);
      encapContentInfo.Close();
      if (signerInfos == null)
        signerInfos = MakeSignerInfos(Input, Certificates, MessageTSA, SignatureTSA, CAdES, SignHash);
      byte[] tail = certificates == null ? new byte[0] : new DerTaggedObject(false, 0, certificates).GetEncoded(Asn1Encodable.Der);
      signedData.GetRawOutputStream().Write(tail, 0, tail.Length);
      tail = signerInfos.GetEncoded(Asn1Encodable.Der);
      signedData.GetRawOutputStream().Write(tail, 0, tail.Length);
      signedData.Close();
      contentInfo.Close();
    }

    /// <summary>
    /// Читает Input до конца (HashDataStream считает хэш), копируя в Output, если он задан; возвращает Done + прочитанное.
    /// </summary>
    static long CopyData(Stream Input, Stream Output, ProgressNotifier Progress, long Done)
    {
      byte[] buffer = new byte[SignChunkSize];
      int read;
      while ((read = Input.Read(buffer, 0, buffer.Length)) > 0)
      {
        if (Output != null)
          Output.Write(buffer, 0, read);
        Done += read;
        if (Progress != null && !Progress(Done))
          throw new OperationCanceledException();
      }
      return Done;
    }

    /// <summary>
    /// Сертификаты для поля certificates: None - никаких, WholeChain - цепочки подписчиков, иначе - сертификаты подписчиков.
    /// </summary>
    static Asn1Set GetSignCertificates(X509Certificate2Collection Certificates, X509IncludeOption IncludeOption)
    {
      if (IncludeOption == X509IncludeOption.None)
        return null;
      X509Certificate2Collection included = new X509Certificate2Collection();
      foreach (X509Certificate2 certificate in Certificates)
      {
        included.Add(certificate);
        if (IncludeOption != X509IncludeOption.WholeChain)
          continue;
        X509Chain chain = new X509Chain();
        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        chain.Build(certificate);
        foreach (X509ChainElement element in chain.ChainElements)
          included.Add(element.Certificate);
      }
      List<string> thumbprints = new List<string>();
      Asn1EncodableVector result = new Asn1EncodableVector();
      foreach (X509Certificate2 certificate in included)
        if (!thumbprints.Contains(certificate.Thumbprint))
        {
          thumbprints.Add(certificate.Thumbprint);
          result.Add(X509CertificateStructure.GetInstance(Asn1Object.FromByteArray(certificate.RawData)));
        }
      return new DerSet(result);
    }

    /// <summary>
    /// SignerInfo на каждый сертификат: подписываемые атрибуты (тип содержимого, время подписи, хэш данных, сертификат
    /// подписчика, штамп времени сообщения) проходят через CMS.SignedAttibutesPreprocess и подписываются SignHash;
    /// штампы на значение подписи - неподписываемые атрибуты. Content задан - заверяющие подписи (RFC 5652, 11.4): Input -
    /// значение заверяемой подписи, типа содержимого нет, штамп времени сообщения - на данные Content.
    /// </summary>
    static Asn1Set MakeSignerInfos(HashDataStream Input, X509Certificate2Collection Certificates, List<ConnectionSettings> MessageTSA,
      List<ConnectionSettings> SignatureTSA, ConnectionSettings CAdES, SignHashDelegate SignHash, HashDataStream Content = null)
    {
      Asn1EncodableVector signerInfos = new Asn1EncodableVector();
      Attribute messageTimeStamp = null;
      foreach (X509Certificate2 certificate in Certificates)
      {
        string digestOid = HashDataStream.DigestOidForKey(certificate.GetKeyAlgorithm());
        byte[] digest = Input.GetHash(digestOid);
        if (digest == null)
          throw new InvalidOperationException("Хэш подписываемых данных не вычислен.");
        if (MessageTSA != null && messageTimeStamp == null)
          messageTimeStamp = new Attribute(PkcsObjectIdentifiers.IdAAEtsContentTimestamp, new DerSet(GetTimeStamp(MessageTSA, digestOid, Content == null ? digest : Content.GetHash(digestOid))));

        Asn1EncodableVector attributes = new Asn1EncodableVector(
          new Attribute(CmsAttributes.SigningTime, new DerSet(new Time(DateTime.UtcNow))),
          new Attribute(CmsAttributes.MessageDigest, new DerSet(new DerOctetString(digest))),
          new Attribute(PkcsObjectIdentifiers.IdAASigningCertificateV2, new DerSet(new SigningCertificateV2(new EssCertIDv2(DigestUtilities.CalculateDigest("SHA-256", certificate.RawData))))));
        if (Content == null)
          attributes.Add(new Attribute(CmsAttributes.ContentType, new DerSet(CmsObjectIdentifiers.Data)));
        if (messageTimeStamp != null)
          attributes.Add(messageTimeStamp);
        byte[] signedAttributes = new DerSet(attributes).GetEncoded(Asn1Encodable.Der);
        if (CMS.SignedAttibutesPreprocess != null)
          signedAttributes = CMS.SignedAttibutesPreprocess(signedAttributes);
        byte[] signature = SignHash(certificate, digestOid, DigestUtilities.CalculateDigest(digestOid, signedAttributes));

        Asn1EncodableVector unsignedAttributes = new Asn1EncodableVector();
        if (SignatureTSA != null)
          unsignedAttributes.Add(new Attribute(PkcsObjectIdentifiers.IdAASignatureTimeStampToken,
            new DerSet(GetTimeStamp(SignatureTSA, digestOid, DigestUtilities.CalculateDigest(digestOid, signature)))));
        if (CAdES != null)
          unsignedAttributes.Add(new Attribute(PkcsObjectIdentifiers.IdAAEtsEscTimeStamp, new DerSet(GetTimeStamp(String.IsNullOrEmpty(CAdES.Uri) ?
            new List<ConnectionSettings>(Settings.Load().TSA.Values) : new List<ConnectionSettings> { CAdES }, digestOid, DigestUtilities.CalculateDigest(digestOid, signature)))));

        Org.BouncyCastle.X509.X509Certificate signer = DotNetUtilities.FromX509Certificate(certificate);
        signerInfos.Add(new SignerInfo(new SignerIdentifier(new IssuerAndSerialNumber(signer.IssuerDN, signer.SerialNumber)),
          new AlgorithmIdentifier(new DerObjectIdentifier(digestOid)), (Asn1Set)Asn1Object.FromByteArray(signedAttributes),
          new AlgorithmIdentifier(new DerObjectIdentifier(certificate.GetKeyAlgorithm()), DerNull.Instance), new DerOctetString(signature),
          unsignedAttributes.Count > 0 ? new DerSet(unsignedAttributes) : null));
      }
      return new DerSet(signerInfos);
    }

    /// <summary>
    /// Подпись хэша закрытым ключом RSA сертификата из хранилища (PKCS#1 v1.5).
    /// </summary>
    static byte[] SignHashWithStoreKey(X509Certificate2 Certificate, string DigestOid, byte[] Hash)
    {
      RSA rsa = Certificate.HasPrivateKey ? Certificate.PrivateKey as RSA : null;
      if (rsa == null)
        throw new CryptographicException("Нет закрытого ключа RSA для сертификата: " + Certificate.Subject);
      RsaDigestSigner signer = new RsaDigestSigner(new NullDigest(), new DerObjectIdentifier(DigestOid));
      signer.Init(true, DotNetUtilities.GetRsaKeyPair(rsa).Private);
      signer.BlockUpdate(Hash, 0, Hash.Length);
      return signer.GenerateSignature();
    }

    /// <summary>
    /// Подпись хэша закрытым ключом сертификата на токене ГОСТ (TokenGost.Sign, CKM_GOSTR3410). PIN-код запрашивается
    /// у EnterPin, после неверного - повторно (Repeat = true); отказ от ввода - OperationCanceledException.
    /// </summary>
    static byte[] SignHashWithToken(TokenGost.Certificate Certificate, byte[] Hash, EnterPinDelegate EnterPin)
    {
      for (bool repeat = false; ; repeat = true)
        try
        {
          return TokenGost.Sign(Certificate, Hash, EnterPin(Certificate.TokenSerial, repeat));
        }
        catch (Pkcs11Exception e) when (e.RV == CKR.CKR_PIN_INCORRECT)
        {
          Settings.Trace("[CryptoRoutines] > [SignHashWithToken] - " + Certificate.TokenSerial + " - " + e.Message);
        }
    }

    /// <summary>
    /// Штамп времени RFC 3161 на хэш (ContentInfo токена): запрос application/timestamp-query методом POST к службам
    /// списка по порядку, пока одна не выдаст штамп; CertReq, UseNonce и учетные данные берутся из настроек службы.
    /// </summary>
    static Asn1Encodable GetTimeStamp(List<ConnectionSettings> Services, string DigestOid, byte[] Digest)
    {
      Exception error = new InvalidOperationException("Не задана служба штампов времени.");
      foreach (ConnectionSettings service in Services)
        try
        {
          TimeStampRequestGenerator generator = new TimeStampRequestGenerator();
          generator.SetCertReq(service.CertReq);
          TimeStampRequest request = service.UseNonce ? generator.Generate(DigestOid, Digest, new BigInteger(64, new SecureRandom())) : generator.Generate(DigestOid, Digest);
          byte[] body = request.GetEncoded();

          HttpWebRequest http = (HttpWebRequest)WebRequest.Create(service.Uri);
          http.Method = "POST";
          http.ContentType = "application/timestamp-query";
          if (service.AuthType == ConnectionSettings.AuthTypes.CADES_AUTH_BASIC)
            http.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(service.Username + ":" + service.Password));
          else if (!String.IsNullOrEmpty(service.Username))
            http.Credentials = new NetworkCredential(service.Username, service.Password);
          if (!String.IsNullOrEmpty(service.ProxyUri))
            http.Proxy = new WebProxy(service.ProxyUri);
          using (Stream stream = http.GetRequestStream())
            stream.Write(body, 0, body.Length);

          TimeStampResponse response;
          using (WebResponse answer = http.GetResponse())
          using (Stream stream = answer.GetResponseStream())
            response = new TimeStampResponse(stream);
          response.Validate(request);
          if (response.TimeStampToken == null)
            throw new TspException(service.Uri + ": " + response.GetStatusString());
          return response.TimeStampToken.ToCmsSignedData().ContentInfo;
        }
        catch (Exception e)
        {
          Settings.Trace("[CryptoRoutines] > [GetTimeStamp] - " + service.Uri + " - " + e.Message);
          error = e;
        }
      throw new CryptographicException("Не удалось получить штамп времени: " + error.Message, error);
    }
  }
}
