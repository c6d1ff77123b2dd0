using System;
using System.Collections.Generic;
using static SPS.Crypto.CMS;
using System.Windows.Forms;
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

    public static DialogResult ShowTimeStampInfo(IWin32Window Owner, object Reserved, TimeStamp TimeStamp)
    {
      return TimeStampInfo.Show(Owner, TimeStamp);
    }
  }
}
