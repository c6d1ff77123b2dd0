using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using SPS.Crypto;
using static SPS.Crypto.CMS;
using Attribute = Org.BouncyCastle.Asn1.Cms.Attribute;
using ContentInfo = Org.BouncyCastle.Asn1.Cms.ContentInfo;
using SignedData = Org.BouncyCastle.Asn1.Cms.SignedData;
using SignerInfo = Org.BouncyCastle.Asn1.Cms.SignerInfo;
using Signature = SPS.Crypto.CMS.Signature;

namespace CryptoClient
{
  public static partial class CryptoRoutines
  {
    /// <summary>
    /// Пишет в Output (DER; Base64 - забота обертки потока) сообщение Handle без подписей ToDelete вместе с их заверениями и
    /// штампами времени: подписи верхнего уровня из Signatures и заверяющие подписи любого уровня. Данные, сертификаты и
    /// остальные подписи остаются как были. Описатель хранит разобранное сообщение, поэтому Input и Source (данные
    /// отсоединенной подписи) заново не читаются. Progress получает число записанных байт; false - OperationCanceledException.
    /// </summary>
    public static void DeleteSign(Stream Input, Stream Output, Stream Source, HCRYPTMSG Handle, List<X509IssuerSerial> IssuerSerials,
      X509Certificate2Collection Certificates, List<Signature> Signatures, List<Signature> ToDelete, ProgressNotifier Progress)
    {
      SignedData signedData = SignedData.GetInstance(Handle.Message.ContentInfo.Content);
      Asn1EncodableVector signerInfos = new Asn1EncodableVector();
      foreach (Signature signature in Signatures)
        if (!ToDelete.Contains(signature))
          signerInfos.Add(WithoutSignatures(signature, ToDelete));
      byte[] message = new ContentInfo(CmsObjectIdentifiers.SignedData, new SignedData(signedData.DigestAlgorithms, signedData.EncapContentInfo,
        signedData.Certificates, signedData.CRLs, new BerSet(signerInfos))).GetEncoded(Asn1Encodable.Der);
      CopyData(new MemoryStream(message), Output, Progress, 0);
    }

    /// <summary>
    /// SignerInfo подписи без заверений из ToDelete (и без заверений внутри оставшихся). Заверения - значения атрибутов
    /// countersignature среди неподписываемых атрибутов, по порядку те же, что подписи в InnerSignatures без штампов
    /// времени; значение подписи и подписываемые атрибуты не меняются, поэтому оставшиеся подписи остаются верными.
    /// </summary>
    static SignerInfo WithoutSignatures(Signature Signature, List<Signature> ToDelete)
    {
      SignerInfo info = Signature.SignerInformation.ToSignerInfo();
      if (info.UnauthenticatedAttributes == null)
        return info;
      Queue<Signature> counterSignatures = new Queue<Signature>();
      foreach (Signature inner in Signature.InnerSignatures)
        if (!(inner is TimeStamp))
          counterSignatures.Enqueue(inner);
      Asn1EncodableVector attributes = new Asn1EncodableVector();
      foreach (Asn1Encodable encodable in info.UnauthenticatedAttributes)
      {
        Attribute attribute = Attribute.GetInstance(encodable);
        if (!attribute.AttrType.Equals(CmsAttributes.CounterSignature))
        {
          attributes.Add(attribute);
          continue;
        }
        Asn1EncodableVector values = new Asn1EncodableVector();
        foreach (Asn1Encodable value in attribute.AttrValues)
        {
          Signature counterSignature = counterSignatures.Dequeue();
          if (!ToDelete.Contains(counterSignature))
            values.Add(WithoutSignatures(counterSignature, ToDelete));
        }
        if (values.Count > 0)
          attributes.Add(new Attribute(attribute.AttrType, new BerSet(values)));
      }
      return new SignerInfo(info.SignerID, info.DigestAlgorithm, info.AuthenticatedAttributes, info.DigestEncryptionAlgorithm,
        info.EncryptedDigest, attributes.Count > 0 ? new BerSet(attributes) : null);
    }
  }
}
