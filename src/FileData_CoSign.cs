using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using SPS.Crypto;
using static SPS.Crypto.CMS;
using Signature = SPS.Crypto.CMS.Signature;
using static CryptoClient.CryptoRoutines;

namespace CryptoClient
{
    /// <summary>
    /// Данные для задания или проверки заверяющей подписи файла, 
    /// или файла, содержащего множество подписей.
    /// </summary>
    public class FileData_CoSign: FileData
    {
        /// <summary>
        /// Флаг указывает, необходимо ли конвертировать подписанные данные в кодировку BASE64.
        /// </summary>
        public static bool Base64 { get; set; }

        /// <summary>
        /// Флаг указывает, необходимо ли проверять сертификат подписчика.
        /// </summary>
        public static bool CheckCertificates { get; set; }

        /// <summary>
        /// Хэндл сообщения.
        /// </summary>
        public HCRYPTMSG HCRYPTMSG;

        /// <summary>
        /// Список сертификатов, хранящихся в сообщении.
        /// </summary>
        public List<X509IssuerSerial> IssuerSerials;

        /// <summary>
        /// Коллекция сертификатов подписчиков, хранящихся в сообщении.
        /// </summary>
        public X509Certificate2Collection Certificates;

        /// <summary>
        /// Backing field for CoSignCertificates, the signers who will add countersignatures. It is
        /// kept apart from the instance field Certificates, which lists the certificates stored in
        /// the message.
        /// </summary>
        static X509Certificate2Collection m_CoSignCertificates;

        /// <summary>
        /// Коллекция сертификатов подписчиков, 
        /// подписи которых будут добавлены в файл.
        /// </summary>
        public static X509Certificate2Collection CoSignCertificates
        {
            get { return m_CoSignCertificates; }
            set
            {
                // A null assignment becomes an empty collection, so Initialize can clear and
                // refill it without a null check.
                if (null == value)
                    m_CoSignCertificates = new X509Certificate2Collection();
                else
                    m_CoSignCertificates = value;
            }
        }

        /// <summary>
        /// Флаг указывает, является ли подпись файла присоединенной/отсоединенной.
        /// </summary>
        public bool Detached { get; private set; }

        /// <summary>
        /// Файл с подписанными данными.
        /// </summary>
        public string SourceFile { get; private set; }

        /// <summary>
        /// Список подписей, с которыми действительно нужно работать.
        /// </summary>
        public List<Signature> CheckedSignatures { get; private set; }

        /// <summary>
        /// Backing field for SignaturesStatus; the setter never lets it hold null.
        /// </summary>
        SortedDictionary<Signature, SignatureStatus> m_SignaturesStatus;

        /// <summary>
        /// Состояния подписей.
        /// </summary>
        public SortedDictionary<Signature, SignatureStatus> SignaturesStatus
        {
            get { return m_SignaturesStatus; }
            set
            {
                // A null assignment becomes an empty dictionary, so status lookups and inserts
                // need no null check.
                if (null == value)
                    m_SignaturesStatus =
                    new SortedDictionary<Signature, SignatureStatus>();
                else
                    m_SignaturesStatus = value;
            }
        }

        /// <summary>
        /// Подписи в сообщении.
        /// </summary>
        public List<Signature> Signatures =
            new List<Signature>();

        /// <summary>
        /// Способ включения сертификата подписчика в подпись файла.
        /// </summary>
        public static X509IncludeOption X509IncludeOption { get; set; }

        /// <summary>
        /// Параметры соединения с TSA
        /// для формата CAdES.
        /// </summary>
        public static ConnectionSettings
            CAdES_ConnectionSettings { get; set; }

        /// <summary>
        /// Список учетных записей TSA для 
        /// метки времени подписанного сообщения.
        /// </summary>
        public static List<ConnectionSettings>
            MessageTimestamp_TSA { get; set; }

        /// <summary>
        /// Список учетных записей TSA для
        /// метки времени подписи.
        /// </summary>
        public static List<ConnectionSettings>
            SignatureTimestamp_TSA { get; set; }

        /// <summary>
        /// Алгоритм хэширования сообщения.
        /// </summary>
        public string MessageHashAlgorithm
        {
            get;
            set;
        }

        /// <summary>
        /// Runs once, before first use of any static member; without line 576 the first Initialize
        /// call would throw on CoSignCertificates.Clear.
        /// </summary>
        static FileData_CoSign()
        {
            Base64 = false;
            CheckCertificates = false;
            CoSignCertificates = new X509Certificate2Collection();
            // EndCertOnly puts only the countersigner's own certificate into the signature unless
            // changed.
            X509IncludeOption = X509IncludeOption.EndCertOnly;
        }

        /// <summary>
        /// Инициализирует данные для заверения подписи файла.
        /// </summary>
        /// <param name="Base64">
        /// Флаг указывает, необходимо ли конвертировать подписанные данные в кодировку BASE64.
        /// </param>
        /// <param name="CheckCertificates">
        /// Флаг указывает, необходимо ли проверять сертификат подписчика.
        /// </param>
        /// <param name="Certificates">
        /// Сертификаты подписчиков, которые будут заверены.
        /// </param>
        public static void Initialize(bool Base64, bool CheckCertificates,
            X509Certificate2Collection Certificates)
        {
            // These settings are static, so they apply to every countersign task at once.
            FileData_CoSign.Base64 = Base64;
            FileData_CoSign.CheckCertificates = CheckCertificates;

            // The Certificates parameter fills the static CoSignCertificates, not the instance
            // field of the same name. It is emptied and refilled in place, and a null argument
            // leaves it empty.
            CoSignCertificates.Clear();
            if (null != Certificates)
                CoSignCertificates.AddRange(Certificates);
        }

        /// <summary>
        /// Сохраняет введенные значения.
        /// </summary>
        /// <param name="Base64">
        /// Флаг указывает, необходимо ли конвертировать подписанные данные в кодировку BASE64.
        /// </param>
        /// <param name="CheckCertificates">
        /// Флаг указывает, необходимо ли проверять сертификат подписчика.
        /// </param>
        public static void Save(out bool Base64, out bool CheckCertificates)
        {
            // Only the two flags are saved; the certificate selection is not among the out values.
            Base64 = FileData_CoSign.Base64;
            CheckCertificates = FileData_CoSign.CheckCertificates;
        }

        /// <summary>
        /// Инициализирует новый экземпляр данных для задания или проверки заверяющей подписи файла, 
        /// или файла, содержащего множество подписей.
        /// </summary>
        /// <param name="ID">Идентификатор.</param>
        /// <param name="InputFile">Входной файл.</param>
        /// <param name="InputFileSize">Размер входного файла.</param>
        /// <param name="OutputFile">Выходной файл.</param>
        /// <param name="Detached">
        /// Флаг указывает, является ли подпись файла
        /// присоединенной/отсоединенной.
        /// </param>
        /// <param name="SourceFile">Файл с подписанными данными.</param>
        public FileData_CoSign(Guid ID, string InputFile, long InputFileSize, string OutputFile,
            bool Detached,
            string SourceFile) :
            base(ID, InputFile, InputFileSize, OutputFile)
        {
            // Detached and SourceFile describe this one file and are fixed at construction.
            this.Detached = Detached;
            this.SourceFile = SourceFile;
            // CheckedSignatures is a subset of Signatures chosen for processing; it starts empty
            // for each task.
            this.CheckedSignatures = new List<Signature>();
            // Each task gets its own status dictionary, so statuses from different files never
            // mix.
            this.SignaturesStatus =
                new SortedDictionary<Signature, SignatureStatus>();
        }
    }
}
