using System;
using System.Collections.Generic;
using static SPS.Crypto.CMS;
using System.Windows.Forms;
using System.IO;
using SPS.Crypto;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Math;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Net.Pkcs11Interop.Common;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Ess;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Attribute = Org.BouncyCastle.Asn1.Cms.Attribute;
using ContentInfo = Org.BouncyCastle.Asn1.Cms.ContentInfo;
using SignedData = Org.BouncyCastle.Asn1.Cms.SignedData;
using SignerInfo = Org.BouncyCastle.Asn1.Cms.SignerInfo;
using IssuerAndSerialNumber = Org.BouncyCastle.Asn1.Cms.IssuerAndSerialNumber;
using Time = Org.BouncyCastle.Asn1.Cms.Time;
using Signature = SPS.Crypto.CMS.Signature;
using MessageType = SPS.Crypto.CMS.API.CryptProvider.MessageType;

namespace CryptoClient
{
  public class ProceedResult
  {
    public ProceedState State;
    public string Message;

    public ProceedResult()
    {
      State = ProceedState.None;
      Message = String.Empty;
    }

    public ProceedResult(ProceedState State, string Message)
    {
      this.State = State;
      // A null message is stored as an empty string, so Message is never null after construction.
      this.Message = Message == null ? String.Empty : Message;
    }
  }

  /// <summary>
  /// Per-file task data. The ID links a task to its grid rows, and Result starts out as None/empty.
  /// </summary>
  public abstract class FileData
  {
    public Guid ID { get; private set; }

    public ProceedResult Result { get; private set; }

    public string InputFile { get; private set; }

    public long InputFileSize { get; set; }
    
    public string OutputFile { get; set; }

    public TimeSpan ProceedTime { get; set; }

    public FileData(Guid ID, string InputFile, long InputFileSize, string OutputFile)
    {
      this.ID = ID;
      this.Result = new ProceedResult();
      this.InputFile = InputFile;
      this.InputFileSize = InputFileSize;
      this.OutputFile = OutputFile;
    }
  }

  public class FileData_Encrypt : FileData
  {
    public static bool Base64 { get; set; }

    private static X509Certificate2Collection m_Certificates;
    public static X509Certificate2Collection Certificates
    {
      get { return m_Certificates; }
      set
      {
        // Assigning null stores an empty collection, so Certificates is never null.
        if (value == null)
          m_Certificates = new X509Certificate2Collection();
        else
          m_Certificates = value;
      }
    }

    static FileData_Encrypt()
    {
      FileData_Encrypt.Base64 = false;
      FileData_Encrypt.Certificates = new X509Certificate2Collection();
    }

    public static void Initialize(bool Base64, X509Certificate2Collection Certificates)
    {
      FileData_Encrypt.Base64 = Base64;

      // The existing collection is cleared and refilled in place rather than replaced; a null
      // argument leaves it empty.
      FileData_Encrypt.Certificates.Clear();
      if (Certificates != null)
        FileData_Encrypt.Certificates.AddRange(Certificates);
    }

    public static void Save(out bool Base64)
    {
      Base64 = FileData_Encrypt.Base64;
    }

    public FileData_Encrypt(Guid ID, string InputFile, long InputFileSize, string OutputFile) : base(ID, InputFile, InputFileSize, OutputFile)
    {
    }
  }

  public class FileData_Decrypt : FileData
  {
    public X509Certificate2 Certificate { get; set; }
    public List<X509IssuerSerial> IssuerSerials;

    public FileData_Decrypt(Guid ID, string InputFile, long InputFileSize, string OutputFile, X509Certificate2 Certificate) : base(ID, InputFile, InputFileSize, OutputFile)
    {
      this.Certificate = Certificate;
    }
  }

  /// <summary>
  /// Криптографические процедуры программы.
  /// </summary>
  public static class CryptoRoutines
  {
    public enum Status { None, OK, Error }

    /// <summary>
    /// Состояние проверки подписи и сертификата подписчика.
    /// </summary>
    public class SignatureStatus
    {
      public X509Certificate2 Certificate;
      public Status CertificateStatus;
      public string CertificateErrorMessage;
      public Status Status;
      public string ErrorMessage;
    }

    public delegate string EnterPinDelegate(string Serial, bool Repeat);

    /// <summary>
    /// Политика проверки цепочек сертификатов: цепочки строит X509Chain в ValidateCertificate,
    /// устанавливать нечего, поэтому возвращается S_OK.
    /// </summary>
    public static int InstallCertDllVerifyCertificateChainPolicy()
    {
      return 0;
    }

    /// <summary>
    /// True, если сертификат действует сейчас или пользователь согласился использовать недействующий.
    /// </summary>
    public static bool UseCertificateIfNotActive(X509Certificate2 Certificate)
    {
      DateTime now = DateTime.Now;
      if (Certificate.NotBefore <= now && now <= Certificate.NotAfter)
        return true;
      return MessageBox.Show(String.Format("Сертификат \"{0}\" не действует (срок действия с {1:dd.MM.yyyy} по {2:dd.MM.yyyy}). Использовать его?",
        SPS.Crypto.Helper.GetNameComponent(Certificate.Subject, "CN"), Certificate.NotBefore, Certificate.NotAfter),
        Properties.Resources.MessageBox_Caption_Confirm, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes;
    }

    /// <summary>
    /// Получатели зашифрованного файла (DER или Base64); null, если файл не читается или не является
    /// зашифрованным сообщением CMS.
    /// </summary>
    public static List<X509IssuerSerial> GetIssuerSerials(string FileName)
    {
      try
      {
        CmsEnvelopedDataParser parser;
        using (Stream input = new Base64BinaryStream(File.OpenRead(FileName), Base64BinaryStream.ConvertType.ToBinary))
        {
          parser = new CmsEnvelopedDataParser(input);
          List<X509IssuerSerial> result = new List<X509IssuerSerial>();
          foreach (RecipientInformation recipient in parser.GetRecipientInfos().GetRecipients())
          {
            X509IssuerSerial issuerSerial = new X509IssuerSerial();
            issuerSerial.IssuerName = recipient.RecipientID.Issuer == null ? "" : new X500DistinguishedName(recipient.RecipientID.Issuer.GetDerEncoded()).Name;
            issuerSerial.SerialNumber = recipient.RecipientID.SerialNumber == null ? "" : recipient.RecipientID.SerialNumber.ToString(16).ToUpperInvariant();
            result.Add(issuerSerial);
          }
          return result;
        }
      }
      catch (Exception e)
      {
        Settings.Trace("[CryptoRoutines] > [GetIssuerSerials] - " + e.Message);
        return null;
      }
    }

    /// <summary>
    /// Издатель и серийный номер сертификата совпадают с заданными.
    /// </summary>
    public static bool CompareIssuerSerials(X509Certificate2 Certificate, X509IssuerSerial IssuerSerial)
    {
      try
      {
        return new BigInteger(Certificate.SerialNumber, 16).Equals(new BigInteger(IssuerSerial.SerialNumber, 16))
          && new X509Name(Certificate.IssuerName.Name).Equivalent(new X509Name(IssuerSerial.IssuerName));
      }
      catch (ArgumentException)
      {
        return false;
      }
      catch (FormatException)
      {
        return false;
      }
    }

    /// <summary>
    /// Ищет сертификат по издателю и серийному номеру в хранилищах текущего пользователя.
    /// </summary>
    public static X509Certificate2 FindCertificate(X509IssuerSerial IssuerSerial, params StoreName[] Stores)
    {
      return FindCertificate(IssuerSerial, null, Stores);
    }

    /// <summary>
    /// Ищет сертификат по издателю и серийному номеру сначала в Certificates, затем в хранилищах текущего пользователя.
    /// </summary>
    public static X509Certificate2 FindCertificate(X509IssuerSerial IssuerSerial, X509Certificate2Collection Certificates, params StoreName[] Stores)
    {
      if (Certificates != null)
        foreach (X509Certificate2 certificate in Certificates)
          if (CompareIssuerSerials(certificate, IssuerSerial))
            return certificate;
      foreach (StoreName storeName in Stores)
      {
        X509Store store = new X509Store(storeName, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadOnly);
        try
        {
          foreach (X509Certificate2 certificate in store.Certificates)
            if (CompareIssuerSerials(certificate, IssuerSerial))
              return certificate;
        }
        finally
        {
          store.Close();
        }
      }
      return null;
    }

    public static DialogResult ShowTimeStampInfo(IWin32Window Owner, object Reserved, TimeStamp TimeStamp)
    {
      return TimeStampInfo.Show(Owner, TimeStamp);
    }

    #region Sign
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
    #endregion

    #region Verify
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
      foreach (System.Security.Cryptography.X509Certificates.X509Extension extension in Certificate.Extensions)
      {
        X509EnhancedKeyUsageExtension usage = extension as X509EnhancedKeyUsageExtension;
        if (usage != null && usage.EnhancedKeyUsages[TimeStampingOid] != null)
          return null;
      }
      return "Сертификат не предназначен для установки штампов времени.";
    }
    #endregion

    #region AddSign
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
    #endregion

    #region CoSign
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
    #endregion

    #region DeleteSign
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
    #endregion
  }
}
