using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Cms;
using SPS.Crypto;
using static SPS.Crypto.CMS;
using Signature = SPS.Crypto.CMS.Signature;

namespace CryptoClient
{
  /// <summary>
  /// Открытие подписанных сообщений и проверка подписей, сертификатов и штампов времени
  /// (мастера проверки подписи, заверения и удаления подписей).
  /// </summary>
  public static partial class CryptoRoutines
  {
    /// <summary>
    /// Назначение ключа "Установка штампа времени" (id-kp-timeStamping).
    /// </summary>
    const string TimeStampingOid = "1.3.6.1.5.5.7.3.8";

    /// <summary>
    /// Файл (DER или Base64) является подписанным сообщением CMS.
    /// </summary>
    public static bool IsSignedFile(string FileName)
    {
      try
      {
        IsDetached(FileName);
        return true;
      }
      catch (Exception e)
      {
        Settings.Trace("[CryptoRoutines] > [IsSignedFile] - " + e.Message);
        return false;
      }
    }

    /// <summary>
    /// Подпись отсоединенная: сообщение (DER или Base64) не содержит подписанных данных. Читается только
    /// начало файла. Исключение, если файл не является подписанным сообщением CMS.
    /// </summary>
    public static bool IsDetached(string FileName)
    {
      using (Stream input = new Base64BinaryStream(File.OpenRead(FileName), Base64BinaryStream.ConvertType.ToBinary))
      {
        try
        {
          ContentInfoParser contentInfo = new ContentInfoParser((Asn1SequenceParser)new Asn1StreamParser(input).ReadObject());
          if (CmsObjectIdentifiers.SignedData.Equals(contentInfo.ContentType))
          {
            SignedDataParser signedData = SignedDataParser.GetInstance(contentInfo.GetContent(Asn1Tags.Sequence));
            Asn1SetParser digestAlgorithms = signedData.GetDigestAlgorithms();
            while (digestAlgorithms.ReadObject() != null) ;
            return signedData.GetEncapContentInfo().GetContent(Asn1Tags.OctetString) == null;
          }
        }
        catch (Exception e)
        {
          throw new CmsException("Файл не является подписанным сообщением CMS: " + e.Message, e);
        }
      }
      throw new CmsException("Файл не является подписанным сообщением CMS.");
    }

    /// <summary>
    /// Открывает подписанное сообщение. Для отсоединенной подписи DetachedContent - подписанные данные (по ним
    /// считаются хэши для проверки подписей), для присоединенной в ContentOut (если задан) пишутся данные сообщения.
    /// Возвращает описатель сообщения (действует и после закрытия потоков), издателей и серийные номера всех
    /// подписчиков, сертификаты сообщения, подписи верхнего уровня (их заверения и штампы времени - в InnerSignatures)
    /// и по непроверенному состоянию на каждую подпись любого уровня. Progress, вернувший false, прерывает открытие
    /// (OperationCanceledException).
    /// </summary>
    public static void OpenSignedMessage(Stream Message, Stream DetachedContent, Stream ContentOut, out HCRYPTMSG Handle,
      out List<X509IssuerSerial> IssuerSerials, out X509Certificate2Collection Certificates, out List<Signature> Signatures,
      out SortedDictionary<Signature, SignatureStatus> SignaturesStatus, ProgressNotifier Progress)
    {
      Handle = HCRYPTMSG.Open(Message, DetachedContent, ContentOut, Progress);
      Certificates = Handle.Certificates;
      Signatures = new List<Signature>(Handle.Signatures);
      IssuerSerials = new List<X509IssuerSerial>();
      SignaturesStatus = new SortedDictionary<Signature, SignatureStatus>();
      AddSignaturesStatus(Signatures, IssuerSerials, SignaturesStatus);
    }

    static void AddSignaturesStatus(IEnumerable<Signature> Signatures, List<X509IssuerSerial> IssuerSerials, SortedDictionary<Signature, SignatureStatus> SignaturesStatus)
    {
      foreach (Signature signature in Signatures)
      {
        if (!IssuerSerials.Contains(signature.IssuerSerial))
          IssuerSerials.Add(signature.IssuerSerial);
        SignaturesStatus.Add(signature, new SignatureStatus { CertificateErrorMessage = "", ErrorMessage = "" });
        AddSignaturesStatus(signature.InnerSignatures, IssuerSerials, SignaturesStatus);
      }
    }

    /// <summary>
    /// Проверяет цепочку сертификата (X509Chain: доверенные корневые сертификаты пользователя и компьютера,
    /// проверка отзыва по спискам отзыва для всех сертификатов, кроме корневого); сертификаты сообщения служат
    /// дополнительным хранилищем. При ошибке ErrorMessage - состояния цепочки.
    /// </summary>
    public static bool ValidateCertificate(X509Certificate2 Certificate, X509Certificate2Collection Certificates, out string ErrorMessage)
    {
      using (X509Chain chain = new X509Chain())
      {
        if (Certificates != null)
          chain.ChainPolicy.ExtraStore.AddRange(Certificates);
        try
        {
          if (chain.Build(Certificate))
          {
            ErrorMessage = "";
            return true;
          }
        }
        catch (CryptographicException e)
        {
          ErrorMessage = e.Message;
          return false;
        }
        List<string> errors = new List<string>();
        foreach (X509ChainStatus status in chain.ChainStatus)
          errors.Add(String.IsNullOrEmpty(status.StatusInformation) ? status.Status.ToString() : status.StatusInformation.Trim());
        ErrorMessage = String.Join("\r\n", errors);
        return false;
      }
    }

    /// <summary>
    /// Проверяет подпись штампа времени сертификатом TSA и соответствие штампа подписанным им данным.
    /// Null - штамп верен, иначе ошибка проверки.
    /// </summary>
    public static Exception VerifyTimeStamp(TimeStamp TimeStamp, X509Certificate2 Certificate)
    {
      try
      {
        VerifySignature(null, TimeStamp, Certificate);
        return null;
      }
      catch (Exception e)
      {
        return e;
      }
    }

    /// <summary>
    /// Сертификат TSA выдан для установки штампов времени (назначение id-kp-timeStamping).
    /// Null - сертификат подходит, иначе текст ошибки.
    /// </summary>
    public static string VerifyTimeStampCertificate(TimeStamp TimeStamp, X509Certificate2 Certificate)
    {
      foreach (X509Extension extension in Certificate.Extensions)
      {
        X509EnhancedKeyUsageExtension usage = extension as X509EnhancedKeyUsageExtension;
        if (usage != null && usage.EnhancedKeyUsages[TimeStampingOid] != null)
          return null;
      }
      return "Сертификат не предназначен для установки штампов времени.";
    }
  }
}
