using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace CryptoClient
{
    /// <summary>
    /// Данные для задания дополнительной подписи файла.
    /// </summary>
    public class FileData_AddSign: FileData
    {
        /// <summary>
        /// Флаг указывает, необходимо ли конвертировать подписанные  
        /// данные в кодировку BASE64.
        /// </summary>
        public static bool Base64 { get; set; }

        /// <summary>
        /// Backing field for Certificates; the setter never leaves it null.
        /// </summary>
        static X509Certificate2Collection m_Certificates;

        /// <summary>
        /// Сертификаты подписчиков, подпись которых будет добавлена.
        /// </summary>
        public static X509Certificate2Collection Certificates
        {
            get { return m_Certificates; }
            set
            {
                // A null assignment is replaced by an empty collection so that Initialize can
                // clear and refill it safely.
                if (null == value)
                    m_Certificates = new X509Certificate2Collection();
                else
                    m_Certificates = value;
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
        /// Способ включения сертификата подписчика в подпись файла.
        /// </summary>
        public static X509IncludeOption X509IncludeOption { get; set; }

        /// <summary>
        /// Параметры соединения с TSA
        /// для формата CAdES.
        /// </summary>
        public static ConnectionSettings CAdES_ConnectionSettings { get; set; }

        /// <summary>
        /// Список учетных записей TSA для метки времени подписанного сообщения.
        /// </summary>
        public static List<ConnectionSettings> MessageTimestamp_TSA { get; set; }

        /// <summary>
        /// Список учетных записей TSA для метки времени подписи.
        /// </summary>
        public static List<ConnectionSettings> SignatureTimestamp_TSA { get; set; }

        /// <summary>
        /// Runs once, before first use of any static member; without line 384 the first Initialize
        /// call would throw on Clear.
        /// </summary>
        static FileData_AddSign()
        {
            Base64 = false;
            Certificates = new X509Certificate2Collection();
            // EndCertOnly puts only the signer's own certificate into the added signature unless
            // changed.
            X509IncludeOption = X509IncludeOption.EndCertOnly;
        }

        /// <summary>
        /// Инициализирует данные для задания дополнительной подписи файла.
        /// </summary>
        /// <param name="Base64">
        /// Флаг указывает, необходимо ли конвертировать подписанные данные в кодировку BASE64.
        /// </param>
        /// <param name="Certificates">Сертификаты подписчиков, подпись которых будет добавлена.</param>
        public static void Initialize(bool Base64,
            X509Certificate2Collection Certificates)
        {
            // The settings are static and shared by every add-signature task.
            FileData_AddSign.Base64 = Base64;

            // Emptied and refilled in place so existing references stay valid; a null argument
            // leaves it empty.
            FileData_AddSign.Certificates.Clear();
            if (null != Certificates)
                FileData_AddSign.Certificates.AddRange(Certificates);
        }

        /// <summary>
        /// Сохраняет введенные значения.
        /// </summary>
        /// <param name="Base64">
        /// Флаг указывает, необходимо ли конвертировать подписанные данные в кодировку BASE64.
        /// </param>
        public static void Save(out bool Base64)
        {
            Base64 = FileData_AddSign.Base64;
        }

        /// <summary>
        /// Инициализирует новый экземпляр данных для задания дополнительной подписи файла.
        /// </summary>
        /// <param name="ID">Идентификатор.</param>
        /// <param name="InputFile">Входной файл.</param>
        /// <param name="InputFileSize">Размер входного файла.</param>
        /// <param name="OutputFile">Выходной файл.</param>
        /// <param name="Detached">
        /// Флаг указывает, является ли подпись файла присоединенной/отсоединенной.
        /// </param>
        /// <param name="SourceFile">Файл с подписанными данными.</param>
        public FileData_AddSign(Guid ID, string InputFile, long InputFileSize, string OutputFile,
            bool Detached,
            string SourceFile) :
            base(ID, InputFile, InputFileSize, OutputFile)
        {
            // Detached and SourceFile describe this one file; the source file is kept alongside
            // InputFile and the shared signing settings stay static.
            this.Detached = Detached;
            this.SourceFile = SourceFile;
        }
    }
}
