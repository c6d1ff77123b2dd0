using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using static SPS.Crypto.CMS;
using SPS.UI;
using static CryptoClient.CryptoRoutines;

namespace CryptoClient
{
    /// <summary>
    /// Данные для задания подписи файла.
    /// </summary>
    public class FileData_Sign: FileData
    {
        /// <summary>
        /// Флаг указывает, необходимо ли конвертировать подписанные данные в кодировку BASE64.
        /// </summary>
        public static bool Base64
        {
            get;
            set;
        }

        /// <summary>
        /// Backing field for Certificates; the setter never lets it become null, so Initialize can
        /// call Clear and AddRange on it without a null check.
        /// </summary>
        static X509Certificate2Collection m_Certificates;

        /// <summary>
        /// Сертификаты подписчика (кроме сертификата, используемого для подписи).
        /// </summary>
        public static X509Certificate2Collection Certificates
        {
            get { return m_Certificates; }
            set
            {
                // A null assignment is replaced by an empty collection, which keeps every later
                // read of Certificates free of null checks.
                if (null == value)
                    m_Certificates = new X509Certificate2Collection();
                else
                    m_Certificates = value;
            }
        }

        /// <summary>
        /// Флаг указывает, необходимо ли задавать присоединенную отсоединенную подпись.
        /// </summary>
        public static bool Detached
        {
            get;
            set;
        }

        /// <summary>
        /// Флаг указывает, необходимо ли упаковать подпись в ZIP.
        /// </summary>
        public static bool Zip
        {
            get;
            set;
        }

        /// <summary>
        /// Флаг указывает, необходимо ли вложить данные о местоположении подписчика. 
        /// </summary>
        public static bool SignerLocation
        {
            get;
            set;
        }

        /// <summary>
        /// Страна местоположения подписчика.
        /// </summary>
        public static string SignerLocation_Country
        {
            get;
            set;
        }

        /// <summary>
        /// Населенный пункт местоположения подписчика.
        /// </summary>
        public static string SignerLocation_Locality
        {
            get;
            set;
        }

        /// <summary>
        /// Почтовый адрес местоположения подписчика.
        /// </summary>
        public static string[] SignerLocation_PostalAddress =
            new string[6];

        /// <summary>
        /// Способ включения сертификата подписчика в подпись файла.
        /// </summary>
        public static X509IncludeOption X509IncludeOption
        {
            get;
            set;
        }

        /// <summary>
        /// Параметры соединения с TSA
        /// для формата CAdES.
        /// </summary>
        public static ConnectionSettings CAdES_ConnectionSettings
        {
            get;
            set;
        }

        /// <summary>
        /// Список учетных записей TSA для метки времени подписанного сообщения.
        /// </summary>
        public static List<ConnectionSettings> MessageTimestamp_TSA
        {
            get;
            set;
        }

        /// <summary>
        /// Список учетных записей TSA для метки времени подписи.
        /// </summary>
        public static List<ConnectionSettings> SignatureTimestamp_TSA
        {
            get;
            set;
        }

        /// <summary>
        /// Флаг режима работы КриптоПро с токенами ГОСТ Р 34.10-2012
        /// </summary>
        public static bool TokenGostMode
        {
            get;
            set;
        }

        /// <summary>
        /// Runs once, before any static member is first used, so these defaults hold until
        /// Initialize or a setter changes them.
        /// </summary>
        static FileData_Sign()
        {
            Base64 = false;
            // Without this, m_Certificates would start out null and the first Initialize call
            // would throw on Clear.
            Certificates = new X509Certificate2Collection();
            Detached = false;
            Zip = false;
            SignerLocation = false;
            // EndCertOnly puts only the signer's own certificate into the signature unless a
            // caller chooses otherwise.
            X509IncludeOption = X509IncludeOption.EndCertOnly;
        }

        /// <summary>
        /// Инициализирует данные для задания подписи файла.
        /// </summary>
        /// <param name="Base64">
        /// Флаг указывает, необходимо ли конвертировать подписанные данные в кодировку BASE64.
        /// </param>
        /// <param name="Detached">
        /// Флаг указывает, необходимо ли задавать присоединенную отсоединенную подпись.
        /// </param>
        /// <param name="Certificates">Сертификаты подписчика (кроме сертификата, используемого для подписи).</param>
        public static void Initialize(
            bool Base64, bool Detached, X509Certificate2Collection Certificates)
        {
            // These settings are static, so one call changes them for every FileData_Sign task,
            // and the tasks themselves hold none of them.
            FileData_Sign.Base64 = Base64;
            FileData_Sign.Detached = Detached;
            // The shared collection is emptied and refilled in place rather than replaced, so any
            // code holding a reference to it sees the new contents.
            FileData_Sign.Certificates.Clear();
            // A null argument leaves the collection empty instead of failing.
            if (null != Certificates)
                FileData_Sign.Certificates.AddRange(Certificates);
        }

        /// <summary>
        /// Сохраняет введенные значения.
        /// </summary>
        /// <param name="Base64">
        /// Флаг указывает, необходимо ли конвертировать подписанные данные в кодировку BASE64.
        /// </param>
        /// <param name="Attached">
        /// Флаг указывает, необходимо ли задавать присоединенную подпись.
        /// </param>
        public static void Save(out bool Base64, out bool Attached)
        {
            Base64 = FileData_Sign.Base64;
            // Callers take an "attached" flag, so the stored Detached value is inverted here; for
            // example Detached = true is saved as Attached = false.
            Attached = !FileData_Sign.Detached;
        }

        /// <summary>
        /// Инициализирует новый экземпляр данных для задания подписи файла.
        /// </summary>
        /// <param name="ID">Идентификатор.</param>
        /// <param name="InputFile">Входной файл.</param>
        /// <param name="InputFileSize">Размер входного файла.</param>
        /// <param name="OutputFile">Выходной файл.</param>
        public FileData_Sign(Guid ID, string InputFile, long InputFileSize, string OutputFile) :
            base(ID, InputFile, InputFileSize, OutputFile) {
        }
    }
}
