using System;
using System.Collections.Generic;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using SPS.Crypto;
using static SPS.Crypto.CMS;
using Signature = SPS.Crypto.CMS.Signature;
using static CryptoClient.CryptoRoutines;

namespace CryptoClient
{
    /// <summary>
    /// Данные для проверки подписи файла, или файла, 
    /// содержащего множество подписей.
    /// </summary>
    public class FileData_Verify: FileData
    {
        /// <summary>
        /// Флаг указывает, необходимо ли проверять сертификат подписчика.
        /// </summary>
        public static bool CheckCertificates { get; set; }

        /// <summary>
        /// Флаг указывает, закоммичено ли сообщение.
        /// </summary>
        public bool Commited { get; set; }	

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
        /// Подписи в сообщении.
        /// </summary>
        public List<Signature> Signatures = new List<Signature>();

        /// <summary>
        /// Флаг указывает, задавалась ли в сообщении отсоединенная подпись.
        /// </summary>
        public bool Detached { get; private set; }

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
                // A null assignment becomes an empty dictionary, so callers can always read and
                // add status entries without a null check.
                if (null == value)
                    m_SignaturesStatus =
                    new SortedDictionary<Signature, SignatureStatus>();
                else
                    m_SignaturesStatus = value;
            }
        }

        /// <summary>
        /// Инициализирует данные для проверки подписи файла, 
        /// или файла, содержащего множество подписей.
        /// </summary>
        public static void Initialize(bool CheckCertificates)
        {
            // CheckCertificates is static, so this changes the setting for all verify tasks,
            // including ones already created.
            FileData_Verify.CheckCertificates = CheckCertificates;
        }

        /// <summary>
        /// Сохраняет введенные значения.
        /// </summary>
        /// <param name="CheckCertificates">
        /// Флаг указывает, необходимо ли проверять сертификат подписчика.
        /// </param>
        public static void Save(out bool CheckCertificates)
        {
            CheckCertificates = FileData_Verify.CheckCertificates;
        }

        /// <summary>
        /// Инициализирует новый экземпляр данных для проверки подписи файла, 
        /// или файла, содержащего множество подписей.
        /// </summary>
        /// <param name="ID">Идентификатор.</param>
        /// <param name="InputFile">Входной файл.</param>
        /// <param name="InputFileSize">Размер входного файла.</param>
        /// <param name="OutputFile">Выходной файл.</param>
        /// <param name="Detached">Задавалась ли в сообщении отсоединенная подпись.</param>
        public FileData_Verify(
            Guid ID,
            string InputFile, long InputFileSize, 
            string OutputFile, 
            bool Detached, bool Commited
            ):
            base(ID, InputFile, InputFileSize, OutputFile) 
        {
            // Detached and Commited belong to each file and are fixed when the task is built; only
            // CheckCertificates is shared across tasks.
            this.Detached = Detached;
            this.Commited = Commited;
            // Every task starts with its own empty status dictionary, so statuses are never shared
            // between files.
            this.SignaturesStatus =
            new SortedDictionary<Signature, SignatureStatus>();
        }
    }
}
