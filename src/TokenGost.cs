/*
 * Lists the X.509 certificates held on PKCS#11 tokens reached through two vendor libraries, and
 * signs digests with the matching private keys. GetCertificates loads each library and walks the
 * slots that hold an initialized token. For each slot it asks GetSlotCertificates for key and
 * certificate pairs linked by CKA_ID, and turns each pair into a Certificate that records the
 * library name, slot ID, token serial and key ID. Sign and GetTokenSerial later reload the library
 * from that stored name and find the slot again through GetSlot, so a Certificate works only while
 * its token stays in that slot. GetCertificates, Sign and GetTokenSerial each load and dispose
 * their own library instance, and no session or login outlives a call.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;

namespace CryptoClient
{
    public class TokenGost
    {
        /// <summary>
        /// A single set of factories serves every library load, attribute and mechanism created in
        /// this class.
        /// </summary>
        static readonly Pkcs11InteropFactories Factories = new Pkcs11InteropFactories();

        /// <summary>
        /// A certificate parsed from a token object's DER bytes, together with what Sign needs to
        /// find the token and private key again: the library file, slot ID and CKA_ID.
        /// </summary>
        public class Certificate : X509Certificate2
        {
            public string Dll { get; private set; }
            public ulong SlotId { get; private set; }
            /// <summary>
            /// Raw CKA_ID shared by the certificate and its private key; Sign searches for this
            /// exact byte value.
            /// </summary>
            public byte[] Id { get; private set; }
            public string IdString { get; private set; }
            public string TokenSerial { get; private set; }

            public Certificate(string dll, ulong slotId, string tokenSerial, byte[] id, byte[] rawData) : base(rawData)
            {
                Dll = dll;
                SlotId = slotId;
                Id = id;
                try
                {
                    // A strict decoder throws on bytes that are not UTF-8; an ID with control
                    // characters is binary too, so both are shown in hex.
                    IdString = new UTF8Encoding(false, true).GetString(id);
                    foreach (char c in IdString)
                        if (char.IsControl(c)) throw new DecoderFallbackException();
                }
                catch
                {
                    // Example: bytes 41 42 43 stay "ABC", while bytes 01 AB end up here as "01AB",
                    // because BitConverter writes "01-AB" and the dashes are removed.
                    IdString = BitConverter.ToString(id).Replace("-", "");
                }

                // The serial is read by the caller from the slot it lists, through its own library
                // instance: a second instance would finalize the library for the first on Dispose.
                TokenSerial = tokenSerial;
            }

            public override string ToString()
            {
                // Produces "library/serial/ID; " followed by the base certificate text, so equal
                // certificates from different tokens or libraries can still be told apart.
                return string.Format("{0}/{1}/{2}; {3}", Dll, TokenSerial, IdString, base.ToString());
            }

            public override string ToString(bool verbose)
            {
                return string.Format("{0}/{1}/{2}; {3}", Dll, TokenSerial, IdString, base.ToString(verbose));
            }
        }

        /// <summary>
        /// Returns the certificates visible without a PIN. Only UnmanagedException is caught, so
        /// any other failure in one library, such as a missing CKA_ID, stops the whole listing.
        /// </summary>
        public static List<Certificate> GetCertificates()
        {
            List<Certificate> certificates = new List<Certificate>();
            // Certificates from both libraries are merged, first jcPKCS11 and then rtPKCS11ECP; a
            // library that is not installed lists nothing.
            foreach (string dll in new string[] { "jcPKCS11.dll", "rtPKCS11ECP.dll" })
                try
                {
                    certificates.AddRange(GetCertificates(dll));
                }
                catch (UnmanagedException ex)
                {
                    Settings.Trace("[TokenGost] > [GetCertificates] - " + dll + " - " + ex.Message);
                }
            return certificates;
        }

        /// <summary>
        /// Lists the certificates from one library; the library instance stays open until every
        /// slot has been read and is disposed when the using block ends.
        /// </summary>
        private static List<Certificate> GetCertificates(string dll)
        {
            List<Certificate> certificates = new List<Certificate>();

            // инициализация
            using (IPkcs11Library pkcs11 = Factories.Pkcs11LibraryFactory.LoadPkcs11Library(Factories, dll, AppType.SingleThreaded))
            {
                // получение списка всех подключенных токенов (слотов)
                List<ISlot> slots = pkcs11.GetSlotList(SlotsType.WithTokenPresent);
                Dictionary<byte[], byte[]> items;
                foreach (ISlot slot in slots)
                {
                    // A blank (not initialized) token holds no objects and refuses sessions.
                    ITokenInfo tokenInfo = slot.GetTokenInfo();
                    if (!tokenInfo.TokenFlags.TokenInitialized)
                        continue;

                    // получаем сертификаты на слоте
                    items = GetSlotCertificates(pkcs11, slot.SlotId, null);
                    foreach (var item in items)
                        certificates.Add(new Certificate(dll, slot.SlotId, tokenInfo.SerialNumber, item.Key, item.Value));
                }
            }

            return certificates;
        }


        /// <summary>
        /// Maps each key's CKA_ID to the DER value of a certificate with the same ID on the given
        /// slot. Without a PIN it searches public keys; with a PIN it logs in as user, searches
        /// private keys and logs out at the end. Byte array keys compare by reference, so two key
        /// objects with equal IDs give two entries, while several certificates for one ID leave
        /// only the last one found.
        /// </summary>
        public static Dictionary<byte[], byte[]> GetSlotCertificates(IPkcs11Library pkcs11, ulong slotId, string pin = null)
        {
            var items = new Dictionary<byte[], byte[]>();

            // получаем нужный слот
            var slot = GetSlot(pkcs11, slotId);

            // получаем все сертификаты через сессию

            // Первый параметр функции bIsSessionReadWrite
            //  true - может быть создан, изменён и уничтожен любой объект
            //  false - могут быть созданы сессионные объекты, но не token объекты
            using (var session = slot.OpenSession(SessionType.ReadOnly))
            {
                List<CKA> getValueIdOfAttributes = new List<CKA>();
                getValueIdOfAttributes.Add(CKA.CKA_ID);

                List<CKA> getValueOfAttributes = new List<CKA>();
                getValueOfAttributes.Add(CKA.CKA_VALUE);

                var searchAttributes = new List<IObjectAttribute>();
                List<IObjectHandle> foundObjects = null;

                if (string.IsNullOrEmpty(pin))
                {
                    searchAttributes.Add(Factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_PUBLIC_KEY));
                }
                else
                {
                    // Login has to come before the search, because private objects are not visible
                    // to a session that is not logged in.
                    session.Login(CKU.CKU_USER, pin);
                    searchAttributes.Add(Factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_PRIVATE_KEY)); 
                }

                // CKA_TOKEN true limits the search to objects stored on the token and leaves out
                // session objects.
                searchAttributes.Add(Factories.ObjectAttributeFactory.Create(CKA.CKA_TOKEN, true));
                foundObjects = session.FindAllObjects(searchAttributes);

                foreach (IObjectHandle objectHandle in foundObjects)
                {
                    var attributes1 = session.GetAttributeValue(objectHandle, getValueIdOfAttributes);
                    // Each handle must return exactly one CKA_ID attribute; anything else aborts
                    // the listing for the slot with an exception.
                    if (attributes1.Count != 1)
                        throw new Exception("Не найден CKA_ID");

                    var id = attributes1[0].GetValueAsByteArray();

                    var searchAttributes2 = new List<IObjectAttribute>();
                    searchAttributes2.Add(Factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE));
                    searchAttributes2.Add(Factories.ObjectAttributeFactory.Create(CKA.CKA_TOKEN, true));
                    searchAttributes2.Add(Factories.ObjectAttributeFactory.Create(CKA.CKA_ID, id));

                    var foundObjects2 = session.FindAllObjects(searchAttributes2);
                    foreach (IObjectHandle objectHandle2 in foundObjects2)
                    {
                        var attributes2 = session.GetAttributeValue(objectHandle2, getValueOfAttributes);
                        if (attributes2.Count != 1)
                            throw new Exception("Не найден CKA_ID");

                        // A certificate object's CKA_VALUE is its DER encoding, which Certificate
                        // passes on to X509Certificate2.
                        items[id] = attributes2[0].GetValueAsByteArray();
                    }
                }

                if (!string.IsNullOrEmpty(pin))
                {
                    session.Logout();
                }
            }

            return items;
        }

        /// <summary>
        /// Signs a digest with the private key whose CKA_ID equals certificate.Id on the slot the
        /// certificate came from. The slot is looked up again by certificate.SlotId, so GetSlot
        /// throws if the token was removed.
        /// </summary>
        public static byte[] Sign(Certificate certificate, byte[] hash, string pin)
        {
            byte[] signature = null;

            // The CKM_GOSTR3410 mechanism used below passes the given bytes to the token without
            // hashing them, so hash must already be the digest.
            using (var pkcs11 = Factories.Pkcs11LibraryFactory.LoadPkcs11Library(Factories, certificate.Dll, AppType.SingleThreaded))
            {
                // получаем нужный слот
                var slot = GetSlot(pkcs11, certificate.SlotId);

                // открываем сессию только на чтение
                using (var session = slot.OpenSession(SessionType.ReadOnly))
                {
                    // вход в сессию под пользователем
                    session.Login(Net.Pkcs11Interop.Common.CKU.CKU_USER, pin);

                    // поиск закрытого ключа
                    var searchAttributes = new List<Net.Pkcs11Interop.HighLevelAPI.IObjectAttribute>();
                    searchAttributes.Add(Factories.ObjectAttributeFactory.Create(Net.Pkcs11Interop.Common.CKA.CKA_CLASS, Net.Pkcs11Interop.Common.CKO.CKO_PRIVATE_KEY));
                    searchAttributes.Add(Factories.ObjectAttributeFactory.Create(Net.Pkcs11Interop.Common.CKA.CKA_TOKEN, true));
                    searchAttributes.Add(Factories.ObjectAttributeFactory.Create(Net.Pkcs11Interop.Common.CKA.CKA_ID, certificate.Id));
                    // Exactly one key must match; both zero matches and several matches end in the
                    // exception below.
                    var foundObjects = session.FindAllObjects(searchAttributes);

                    // проверка, что требуемый закрытый ключ нашелся
                    if (foundObjects.Count != 1)
                        throw new Exception("Не найден закрытый ключ");

                    // получение идентификатора найденного закрытого ключа
                    var privateKey = foundObjects[0];

                    // инициализация механизма подписи
                    var mechanism = Factories.MechanismFactory.Create(Net.Pkcs11Interop.Common.CKM.CKM_GOSTR3410);

                    // подпись
                    signature = session.Sign(mechanism, privateKey, hash);

                    // завершение сессии под пользователем
                    session.Logout();
                }
            }

            return signature;
        }

        /// <summary>
        /// Returns the slot with the given ID among the slots that currently hold a token, so a
        /// slot whose token was removed counts as not found.
        /// </summary>
        public static Net.Pkcs11Interop.HighLevelAPI.ISlot GetSlot(Net.Pkcs11Interop.HighLevelAPI.IPkcs11Library pkcs11, ulong slotId)
        {
            if (pkcs11 == null) throw new ArgumentNullException("pkcs11");

             // получение списка всех подключенных токенов (слотов)
            var slots = pkcs11.GetSlotList(SlotsType.WithTokenPresent);

            // поиск нужного слота
            foreach (var slot in slots)
                if (slot.SlotId == slotId) return slot;

            throw new Exception("Слот не найден");
        }

        /// <summary>
        /// Reads the serial again from whatever token is now in the certificate's slot, which can
        /// differ from Certificate.TokenSerial if another token was inserted there. It loads and
        /// disposes its own library instance, so it should not run while another instance of the
        /// same library is in use.
        /// </summary>
        public static string GetTokenSerial(Certificate certificate)
        {
            using (var pkcs11 = Factories.Pkcs11LibraryFactory.LoadPkcs11Library(Factories, certificate.Dll, AppType.SingleThreaded))
            {
                // получаем нужный слот
                var slot = GetSlot(pkcs11, certificate.SlotId);

                // получаем и возвращаем серийный номер токена
                return slot.GetTokenInfo().SerialNumber;
            }
        }
    }
}
