// Stand-in for the outside SPS.Crypto library (class SPS.Crypto.CMS: encryption, signer location,
// signature verification), which cannot be had; the CMS work is done here with BouncyCastle.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Esf;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X500;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.X509.Store;
using Attribute = Org.BouncyCastle.Asn1.Cms.Attribute;
using ContentInfo = Org.BouncyCastle.Asn1.Cms.ContentInfo;
using IssuerAndSerialNumber = Org.BouncyCastle.Asn1.Cms.IssuerAndSerialNumber;
using BcX509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace SPS.Crypto
{
    public static partial class CMS
    {
        /// <summary>Progress of the current file in bytes done so far; false cancels (OperationCanceledException).</summary>
        public delegate bool ProgressNotifier(long progress);

        /// <summary>
        /// When set, a signer passes the DER signed attributes (SET OF Attribute) through it and signs
        /// the bytes it returns.
        /// </summary>
        public static Func<byte[], byte[]> SignedAttibutesPreprocess;

        /// <summary>Kind bits of <see cref="Signature.Kind"/>.</summary>
        public static class API
        {
            public static class CryptProvider
            {
                public static class MessageType
                {
                    public const uint Signature = 0x01;
                    public const uint TimeStamp = 0x100;
                    public const uint TimeStampMessage = 0x300;
                    public const uint TimeStampSignature = 0x500;
                    public const uint TimeStampCAdESSignature = 0x900;
                    public const uint CounterSignature = 0x1000;
                }
            }
        }

        const int ChunkSize = 65536;
        const long ReportEvery = 262144;

        /// <summary>Calls the notifier every <see cref="ReportEvery"/> bytes and at the end; throws when it says stop.</summary>
        internal sealed class Progress
        {
            readonly ProgressNotifier notifier;
            long done, reported;
            internal Progress(ProgressNotifier notifier) { this.notifier = notifier; }
            internal void Add(long n, bool end = false)
            {
                done += n;
                if (notifier == null || (!end && done - reported < ReportEvery)) return;
                reported = done;
                if (!notifier(done)) throw new OperationCanceledException();
            }
        }

        /// <summary>The OID of the certificate's key algorithm (1.2.840.113549.1.1.1 for RSA). The int is not used.</summary>
        public static string GetCryptAlgOID(X509Certificate2 certificate, int type)
        {
            if (certificate == null) return null;
            return certificate.GetKeyAlgorithm();
        }

        #region Encrypt / Decrypt
        /// <summary>
        /// Writes the input as DER CMS EnvelopedData for all recipients (RSA key transport, AES-256-CBC
        /// content), streaming the encrypted content.
        /// </summary>
        public static void Encrypt(X509Certificate2Collection recipients, Stream input, Stream output, ProgressNotifier progress)
        {
            if (recipients == null || recipients.Count == 0) throw new ArgumentException("No recipients.", "recipients");
            if (!input.CanSeek)
            {
                MemoryStream copy = new MemoryStream();
                input.CopyTo(copy);
                copy.Position = 0;
                input = copy;
            }
            long length = input.Length - input.Position;

            SecureRandom random = new SecureRandom();
            byte[] key = new byte[32], iv = new byte[16];
            random.NextBytes(key);
            random.NextBytes(iv);

            Asn1EncodableVector recipientInfos = new Asn1EncodableVector();
            foreach (X509Certificate2 recipient in recipients)
            {
                BcX509Certificate cert = DotNetUtilities.FromX509Certificate(recipient);
                RsaKeyParameters publicKey = cert.GetPublicKey() as RsaKeyParameters;
                if (publicKey == null)
                    throw new NotSupportedException("Алгоритм ключа сертификата не поддерживается: " + recipient.Subject);
                Pkcs1Encoding rsa = new Pkcs1Encoding(new RsaEngine());
                rsa.Init(true, new ParametersWithRandom(publicKey, random));
                byte[] encryptedKey = rsa.ProcessBlock(key, 0, key.Length);
                recipientInfos.Add(new RecipientInfo(new KeyTransRecipientInfo(
                    new RecipientIdentifier(new IssuerAndSerialNumber(cert.IssuerDN, cert.SerialNumber)),
                    new AlgorithmIdentifier(PkcsObjectIdentifiers.RsaEncryption, DerNull.Instance),
                    new DerOctetString(encryptedKey))));
            }

            // DER with definite lengths: the ciphertext length is known from the input length.
            long cipherLength = (length / 16 + 1) * 16;
            byte[] head = Concat(
                CmsObjectIdentifiers.Data.GetDerEncoded(),
                new AlgorithmIdentifier(NistObjectIdentifiers.IdAes256Cbc, new DerOctetString(iv)).GetDerEncoded(),
                new byte[] { 0x80 }, EncodeLength(cipherLength));
            long eciLength = head.Length + cipherLength;
            byte[] eciHeader = Concat(new byte[] { 0x30 }, EncodeLength(eciLength));
            byte[] beforeEci = Concat(new DerInteger(0).GetDerEncoded(), new DerSet(recipientInfos).GetDerEncoded());
            long edLength = beforeEci.Length + eciHeader.Length + eciLength;
            byte[] edHeader = Concat(new byte[] { 0x30 }, EncodeLength(edLength));
            long explicitLength = edHeader.Length + edLength;
            byte[] explicitHeader = Concat(new byte[] { 0xA0 }, EncodeLength(explicitLength));
            byte[] type = CmsObjectIdentifiers.EnvelopedData.GetDerEncoded();
            long ciLength = type.Length + explicitHeader.Length + explicitLength;
            byte[] prefix = Concat(new byte[] { 0x30 }, EncodeLength(ciLength), type, explicitHeader, edHeader, beforeEci, eciHeader, head);
            output.Write(prefix, 0, prefix.Length);

            PaddedBufferedBlockCipher cipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(new AesEngine()), new Pkcs7Padding());
            cipher.Init(true, new ParametersWithIV(new KeyParameter(key), iv));
            Progress p = new Progress(progress);
            byte[] buffer = new byte[ChunkSize], encrypted = new byte[ChunkSize + 32];
            long read = 0, written = 0;
            int n;
            while ((n = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                read += n;
                if (read > length) throw new IOException("The input grew while it was encrypted.");
                int m = cipher.ProcessBytes(buffer, 0, n, encrypted, 0);
                output.Write(encrypted, 0, m);
                written += m;
                p.Add(n);
            }
            int last = cipher.DoFinal(encrypted, 0);
            output.Write(encrypted, 0, last);
            written += last;
            if (written != cipherLength) throw new IOException("The input shrank while it was encrypted.");
            Array.Clear(key, 0, key.Length);
            p.Add(0, true);
        }

        /// <summary>Decrypts CMS EnvelopedData with the private key of the recipient's certificate.</summary>
        public static void Decrypt(X509Certificate2 recipient, Stream input, Stream output, ProgressNotifier progress)
        {
            if (recipient == null) throw new ArgumentNullException("recipient");
            CmsEnvelopedDataParser parser = new CmsEnvelopedDataParser(input);
            BcX509Certificate cert = DotNetUtilities.FromX509Certificate(recipient);
            RecipientInformation found = null;
            foreach (RecipientInformation info in parser.GetRecipientInfos().GetRecipients())
                if (Matches(info.RecipientID, cert)) { found = info; break; }
            if (found == null)
                throw new CmsException("Файл зашифрован не для этого сертификата: " + recipient.Subject);

            CmsTypedStream content = found.GetContentStream(GetPrivateKey(recipient));
            Progress p = new Progress(progress);
            byte[] buffer = new byte[ChunkSize];
            int n;
            using (Stream s = content.ContentStream)
                while ((n = s.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, n);
                    p.Add(n);
                }
            p.Add(0, true);
        }

        /// <summary>The certificate's private key for BouncyCastle (RSA keys).</summary>
        internal static AsymmetricKeyParameter GetPrivateKey(X509Certificate2 certificate)
        {
            if (!certificate.HasPrivateKey)
                throw new CryptographicException("Нет закрытого ключа для сертификата: " + certificate.Subject);
            RSA rsa = certificate.PrivateKey as RSA;
            if (rsa == null)
                throw new NotSupportedException("Алгоритм ключа сертификата не поддерживается: " + certificate.Subject);
            return DotNetUtilities.GetRsaKeyPair(rsa).Private;
        }

        /// <summary>Whether a signer or recipient id (issuer and serial, or subject key identifier) names the certificate.</summary>
        internal static bool Matches(X509CertStoreSelector id, BcX509Certificate cert)
        {
            if (id.SerialNumber != null)
                return id.SerialNumber.Equals(cert.SerialNumber) && (id.Issuer == null || id.Issuer.Equivalent(cert.IssuerDN));
            if (id.SubjectKeyIdentifier == null) return false;
            Asn1OctetString extension = cert.GetExtensionValue(X509Extensions.SubjectKeyIdentifier);
            if (extension == null) return false;
            byte[] ski = Asn1OctetString.GetInstance(extension.GetOctets()).GetOctets();
            // BouncyCastle keeps the id either as the raw key identifier or as its DER OCTET STRING.
            return Arrays.AreEqual(id.SubjectKeyIdentifier, ski) || Arrays.AreEqual(id.SubjectKeyIdentifier, new DerOctetString(ski).GetEncoded());
        }

        static byte[] EncodeLength(long length)
        {
            if (length < 0x80) return new[] { (byte)length };
            int size = 0;
            for (long l = length; l > 0; l >>= 8) size++;
            byte[] result = new byte[size + 1];
            result[0] = (byte)(0x80 | size);
            for (int i = size; i > 0; i--, length >>= 8) result[i] = (byte)length;
            return result;
        }

        static byte[] Concat(params byte[][] parts)
        {
            MemoryStream m = new MemoryStream();
            foreach (byte[] part in parts) m.Write(part, 0, part.Length);
            return m.ToArray();
        }
        #endregion

        #region Signatures
        /// <summary>
        /// The DER signed attributes with an id-aa-ets-signerLocation attribute (RFC 5126) added (or
        /// replaced). Null or empty values are left out; the input may be tagged SET (0x31) or [0] (0xA0),
        /// and the result keeps that tag.
        /// </summary>
        public static byte[] AddSignerLocation(byte[] attributes, string country, string locality, string[] postalAddress)
        {
            if (attributes == null) throw new ArgumentNullException("attributes");
            byte[] data = (byte[])attributes.Clone();
            byte tag = data[0];
            data[0] = 0x31;
            Asn1Set set = (Asn1Set)Asn1Object.FromByteArray(data);

            System.Collections.Generic.List<DirectoryString> lines = new System.Collections.Generic.List<DirectoryString>();
            if (postalAddress != null)
                foreach (string line in postalAddress)
                    if (!string.IsNullOrEmpty(line) && lines.Count < 6) lines.Add(new DirectoryString(line));
            if (string.IsNullOrEmpty(country) && string.IsNullOrEmpty(locality) && lines.Count == 0) return attributes;

            Asn1EncodableVector location = new Asn1EncodableVector();
            if (!string.IsNullOrEmpty(country)) location.Add(new DerTaggedObject(true, 0, new DirectoryString(country)));
            if (!string.IsNullOrEmpty(locality)) location.Add(new DerTaggedObject(true, 1, new DirectoryString(locality)));
            if (lines.Count > 0) location.Add(new DerTaggedObject(true, 2, new DerSequence(lines.ToArray())));

            Asn1EncodableVector v = new Asn1EncodableVector();
            foreach (Asn1Encodable a in set)
                if (!Attribute.GetInstance(a).AttrType.Equals(PkcsObjectIdentifiers.IdAAEtsSignerLocation)) v.Add(a);
            v.Add(new Attribute(PkcsObjectIdentifiers.IdAAEtsSignerLocation, new DerSet(new DerSequence(location))));
            byte[] result = new DerSet(v).GetEncoded(Asn1Encodable.Der);
            result[0] = tag;
            return result;
        }

        /// <summary>
        /// Verifies a signature or countersignature of the message with the given certificate's public
        /// key (a time-stamp: its token with the TSA certificate and its imprint); throws on failure.
        /// </summary>
        public static void VerifySignature(HCRYPTMSG message, Signature signature, X509Certificate2 certificate)
        {
            if (signature == null) throw new ArgumentNullException("signature");
            if (certificate == null) throw new ArgumentNullException("certificate");
            BcX509Certificate cert = DotNetUtilities.FromX509Certificate(certificate);
            TimeStamp timeStamp = signature as TimeStamp;
            if (timeStamp != null)
            {
                timeStamp.Token.Validate(cert);
                if (timeStamp.StampedDataDigest != null && !Arrays.AreEqual(
                        timeStamp.StampedDataDigest, timeStamp.Token.TimeStampInfo.GetMessageImprintDigest()))
                    throw new CmsException("Штамп времени выдан для других данных.");
                return;
            }
            if (!Matches(signature.SignerInformation.SignerID, cert))
                throw new CmsException("Сертификат не соответствует подписи.");
            if (!signature.SignerInformation.Verify(cert.GetPublicKey()))
                throw new CmsException("значение подписи не соответствует открытому ключу сертификата");
        }
        #endregion
    }
}
