using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using SPS.Crypto;
using static SPS.Crypto.CMS;
using ContentInfo = Org.BouncyCastle.Asn1.Cms.ContentInfo;
using SignedData = Org.BouncyCastle.Asn1.Cms.SignedData;

namespace CryptoClient
{
  public static partial class CryptoRoutines
  {
    /// <summary>
    /// Добавляет подписи: в Output пишется то же сообщение CMS SignedData из SignedInput с еще одним SignerInfo на каждый
    /// сертификат Certificates (алгоритмы хэширования и сертификаты по IncludeOption добавляются к имеющимся). Данные
    /// присоединенной подписи берутся из сообщения, отсоединенной - из OriginalData. Штампы времени и Progress - как у Sign.
    /// </summary>
    public static void AddSign(Stream SignedInput, Stream Output, HashDataStream OriginalData, X509Certificate2Collection Certificates,
      X509IncludeOption IncludeOption, List<ConnectionSettings> MessageTSA, List<ConnectionSettings> SignatureTSA, ConnectionSettings CAdES,
      ProgressNotifier Progress)
    {
      if (Certificates == null || Certificates.Count == 0)
        throw new ArgumentException(Properties.Resources.Sign_Certificates_NoCertificates);

      SignedData signedData = SignedData.GetInstance(HCRYPTMSG.Open(SignedInput).Message.ContentInfo.Content);
      Asn1OctetString content = signedData.EncapContentInfo.Content as Asn1OctetString;
      HashDataStream data = content != null ? new HashDataStream(new MemoryStream(content.GetOctets()), Certificates) : OriginalData;
      if (data == null)
        throw new CmsException(Properties.Resources.Text_SourceFileNotSet);

      long done = CopyData(data, null, Progress, 0);
      Asn1Set newSignerInfos = MakeSignerInfos(data, Certificates, MessageTSA, SignatureTSA, CAdES, SignHashWithStoreKey);
      // Присоединенная подпись со штампами весит вдвое (как у Sign): вторая половина - запись сообщения.
      if (content != null && (MessageTSA != null || SignatureTSA != null || CAdES != null) && Progress != null && !Progress(done * 2))
        throw new OperationCanceledException();

      List<Asn1Encodable> digestAlgorithms = new List<Asn1Encodable>(signedData.DigestAlgorithms.ToArray());
      foreach (X509Certificate2 certificate in Certificates)
      {
        AlgorithmIdentifier algorithm = new AlgorithmIdentifier(new DerObjectIdentifier(HashDataStream.DigestOidForKey(certificate.GetKeyAlgorithm())));
        if (!digestAlgorithms.Exists(a => AlgorithmIdentifier.GetInstance(a).Algorithm.Equals(algorithm.Algorithm)))
          digestAlgorithms.Add(algorithm);
      }
      List<Asn1Encodable> certificates = new List<Asn1Encodable>(signedData.Certificates != null ? signedData.Certificates.ToArray() : new Asn1Encodable[0]);
      Asn1Set newCertificates = GetSignCertificates(Certificates, IncludeOption);
      if (newCertificates != null)
        foreach (Asn1Encodable certificate in newCertificates)
          if (!certificates.Contains(certificate))
            certificates.Add(certificate);
      List<Asn1Encodable> signerInfos = new List<Asn1Encodable>(signedData.SignerInfos.ToArray());
      signerInfos.AddRange(newSignerInfos.ToArray());

      byte[] message = new ContentInfo(CmsObjectIdentifiers.SignedData, new SignedData(new DerSet(digestAlgorithms.ToArray()), signedData.EncapContentInfo,
        certificates.Count > 0 ? new DerSet(certificates.ToArray()) : null, signedData.CRLs, new DerSet(signerInfos.ToArray()))).GetEncoded(Asn1Encodable.Der);
      Output.Write(message, 0, message.Length);
    }
  }
}
