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
  public static partial class CryptoRoutines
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
  }
}
