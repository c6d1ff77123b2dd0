using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Cms;
using SPS.Crypto;
using static SPS.Crypto.CMS;
using Attribute = Org.BouncyCastle.Asn1.Cms.Attribute;
using ContentInfo = Org.BouncyCastle.Asn1.Cms.ContentInfo;
using MessageType = SPS.Crypto.CMS.API.CryptProvider.MessageType;
using Signature = SPS.Crypto.CMS.Signature;
using SignedData = Org.BouncyCastle.Asn1.Cms.SignedData;
using SignerInfo = Org.BouncyCastle.Asn1.Cms.SignerInfo;

namespace CryptoClient
{
  /// <summary>
  /// Заверение подписей (мастер заверения подписи).
  /// </summary>
  public static partial class CryptoRoutines
  {
    /// <summary>
    /// Заверяет подписи сообщения, открытого в Handle: к каждой подписи или заверяющей подписи из CheckedSignatures
    /// (дерево подписей сообщения - Signatures) добавляется заверяющая подпись (неподписываемый атрибут
    /// 1.2.840.113549.1.9.6) каждым сертификатом Certificates; сертификаты включаются по IncludeOption (кроме уже
    /// имеющихся в сообщении - MessageCertificates); штампы времени и CAdES - как в Sign. Штамп времени сообщения
    /// ставится на данные сообщения: Source для отсоединенной подписи, иначе содержимое Input. В Output пишется все
    /// новое сообщение (DER). Progress, вернувший false, - OperationCanceledException.
    /// </summary>
    public static void CoSign(Stream Input, Stream Output, Stream Source, HCRYPTMSG Handle, X509Certificate2Collection MessageCertificates,
      X509Certificate2Collection Certificates, X509IncludeOption IncludeOption, List<Signature> Signatures, List<Signature> CheckedSignatures,
      List<ConnectionSettings> MessageTSA, List<ConnectionSettings> SignatureTSA, ConnectionSettings CAdES, ProgressNotifier Progress)
    {
      if (Certificates == null || Certificates.Count == 0)
        throw new ArgumentException(Properties.Resources.Sign_Certificates_NoCertificates);

      HashDataStream content = new HashDataStream(MessageTSA == null ? Stream.Null : Source ?? new CmsSignedDataParser(Input).GetSignedContent().ContentStream, Certificates);
      CopyData(content, null, Progress, 0);
      Asn1EncodableVector signerInfos = new Asn1EncodableVector();
      foreach (Signature signature in Signatures)
        signerInfos.Add(CoSign(signature, CheckedSignatures, Certificates, MessageTSA, SignatureTSA, CAdES, content));

      SignedData signedData = SignedData.GetInstance(Handle.Message.ContentInfo.Content);
      Asn1EncodableVector certificates = new Asn1EncodableVector();
      if (signedData.Certificates != null)
        foreach (Asn1Encodable certificate in signedData.Certificates)
          certificates.Add(certificate);
      Asn1Set added = GetSignCertificates(Certificates, IncludeOption);
      if (added != null)
        foreach (Asn1Encodable certificate in added)
          if (!MessageCertificates.Contains(new X509Certificate2(certificate.GetEncoded())))
            certificates.Add(certificate);
      byte[] message = new ContentInfo(CmsObjectIdentifiers.SignedData, new SignedData(signedData.DigestAlgorithms, signedData.EncapContentInfo,
        certificates.Count > 0 ? new DerSet(certificates) : null, signedData.CRLs, new DerSet(signerInfos))).GetEncoded(Asn1Encodable.Der);
      Output.Write(message, 0, message.Length);
    }

    /// <summary>
    /// SignerInfo подписи: ее заверяющие подписи (каждая - так же) и, если подпись отмечена (по ID), новые заверяющие
    /// подписи сертификатами Certificates; прочие неподписываемые атрибуты (штампы времени) остаются как были.
    /// </summary>
    static SignerInfo CoSign(Signature Signature, List<Signature> CheckedSignatures, X509Certificate2Collection Certificates,
      List<ConnectionSettings> MessageTSA, List<ConnectionSettings> SignatureTSA, ConnectionSettings CAdES, HashDataStream Content)
    {
      SignerInfo info = Signature.SignerInformation.ToSignerInfo();
      Asn1EncodableVector counterSignatures = new Asn1EncodableVector();
      foreach (Signature inner in Signature.InnerSignatures)
        if ((inner.Kind & MessageType.CounterSignature) != 0)
          counterSignatures.Add(CoSign(inner, CheckedSignatures, Certificates, MessageTSA, SignatureTSA, CAdES, Content));
      if (CheckedSignatures.Exists(s => s.ID == Signature.ID))
      {
        HashDataStream value = new HashDataStream(new MemoryStream(info.EncryptedDigest.GetOctets()), Certificates);
        CopyData(value, null, null, 0);
        foreach (Asn1Encodable counterSignature in MakeSignerInfos(value, Certificates, MessageTSA, SignatureTSA, CAdES, SignHashWithStoreKey, Content))
          counterSignatures.Add(counterSignature);
      }
      if (counterSignatures.Count == 0)
        return info;

      Asn1EncodableVector attributes = new Asn1EncodableVector();
      if (info.UnauthenticatedAttributes != null)
        foreach (Asn1Encodable attribute in info.UnauthenticatedAttributes)
          if (!Attribute.GetInstance(attribute).AttrType.Equals(PkcsObjectIdentifiers.Pkcs9AtCounterSignature))
            attributes.Add(attribute);
      attributes.Add(new Attribute(PkcsObjectIdentifiers.Pkcs9AtCounterSignature, new DerSet(counterSignatures)));
      return new SignerInfo(info.SignerID, info.DigestAlgorithm, info.AuthenticatedAttributes, info.DigestEncryptionAlgorithm,
        info.EncryptedDigest, new DerSet(attributes));
    }
  }
}
