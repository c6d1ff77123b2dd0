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
    /// Данные для удаления подписи из файла, 
    /// или файла, содержащего множество подписей.
    /// </summary>
    public class FileData_DeleteSign: FileData
    {
        /// <summary>
        /// Флаг указывает, необходимо ли конвертировать подписанные данные в кодировку BASE64.
        /// </summary>
        public static bool Base64 { get; set; }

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
        /// Флаг указывает, необходимо ли проверять сертификат подписчика.
        /// </summary>
        public static bool CheckCertificates { get; set; }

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
        /// Подписи в сообщении.
        /// </summary>
        public List<Signature> Signatures =
            new List<Signature>();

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
                // write statuses.
                if (null == value)
                    m_SignaturesStatus =
                    new SortedDictionary<Signature, SignatureStatus>();
                else
                    m_SignaturesStatus = value;
            }
        }

        /// <summary>
        /// Инициализирует данные для удаления подписей из файла, 
        /// или файла, содержащего множество подписей.
        /// </summary>
        /// <param name="Base64">
        /// Флаг указывает, необходимо ли конвертировать подписанные данные в кодировку BASE64.
        /// </param>
        /// <param name="CheckCertificates">
        /// Флаг указывает, необходимо ли проверять сертификат подписчика.
        /// </param>
        public static void Initialize(bool Base64, bool CheckCertificates)
        {
            // Both flags are static and shared by every delete-signature task. Unlike the sign
            // classes there is no certificate collection to reset.
            FileData_DeleteSign.Base64 = Base64;
            FileData_DeleteSign.CheckCertificates = CheckCertificates;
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
        public static void Save(
            out bool Base64, out bool CheckCertificates)
        {
            // Hands back the current shared flags through out parameters.
            Base64 = FileData_DeleteSign.Base64;
            CheckCertificates = FileData_DeleteSign.CheckCertificates;
        }

        /// <summary>
        /// Инициализирует новый экземпляр данных для удаления подписей из файла, 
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
        public FileData_DeleteSign(Guid ID, string InputFile, long InputFileSize, string OutputFile,
            bool Detached,
            string SourceFile) :
            base(ID, InputFile, InputFileSize, OutputFile) {
            // Detached and SourceFile belong to this one file; the shared flags stay static.
            this.Detached = Detached;
            this.SourceFile = SourceFile;
            // CheckedSignatures holds the signatures actually chosen for removal; it starts empty
            // for each file.
            this.CheckedSignatures = new List<Signature>();
            // Each file gets its own status dictionary, so statuses are never shared between
            // files.
            this.SignaturesStatus =
                new SortedDictionary<Signature, SignatureStatus>();
        }
    }
}
