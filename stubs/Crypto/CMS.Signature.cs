// Stand-in for the outside SPS.Crypto library (the signed-message handle HCRYPTMSG and the signature
// objects Signature and TimeStamp of SPS.Crypto.CMS), which cannot be had; the CMS work is done here
// with BouncyCastle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509.Store;
using Attribute = Org.BouncyCastle.Asn1.Cms.Attribute;
using ContentInfo = Org.BouncyCastle.Asn1.Cms.ContentInfo;
using SignedData = Org.BouncyCastle.Asn1.Cms.SignedData;
using SignerInfo = Org.BouncyCastle.Asn1.Cms.SignerInfo;
using BcX509Certificate = Org.BouncyCastle.X509.X509Certificate;
using MessageType = SPS.Crypto.CMS.API.CryptProvider.MessageType;

namespace SPS.Crypto
{
    public static partial class CMS
    {
        /// <summary>
        /// A signature of a signed message: a signer, a countersignature or (as <see cref="TimeStamp"/>)
        /// a time-stamp, with the ones below it in <see cref="InnerSignatures"/>.
        /// </summary>
        public class Signature : IComparable<Signature>, IComparable
        {
            readonly int[] path;

            internal Signature(SignerInformation signerInformation, Signature parent, uint kind, int[] path, byte[] encoding)
            {
                SignerInformation = signerInformation;
                Parent = parent;
                Kind = kind;
                this.path = path;
                InnerSignatures = new Signature[0];
                if (signerInformation != null) IssuerSerial = ToIssuerSerial(signerInformation.SignerID);
                StringBuilder id = new StringBuilder(string.Join(".", Array.ConvertAll(path, i => i.ToString())));
                id.Append(':');
                foreach (byte b in DigestUtilities.CalculateDigest("SHA-1", encoding)) id.Append(b.ToString("X2"));
                ID = id.ToString();
            }

            /// <summary>The signer (for a time-stamp: the TSA's signer in the token) as BouncyCastle parsed it.</summary>
            public SignerInformation SignerInformation { get; private set; }
            /// <summary>Issuer DN (as X509Certificate2.Issuer prints it) and serial (hex, as X509Certificate2.SerialNumber) of the signer.</summary>
            public X509IssuerSerial IssuerSerial { get; private set; }
            /// <summary>Bits of <see cref="API.CryptProvider.MessageType"/>: 0x01 signature, 0x1001 countersignature, 0x300/0x500/0x900 time-stamps.</summary>
            public uint Kind { get; private set; }
            /// <summary>Countersignatures and time-stamps of this signature, in the order of its attributes.</summary>
            public Signature[] InnerSignatures { get; internal set; }
            /// <summary>The signature this one is attached to; null for a signer of the message.</summary>
            public Signature Parent { get; private set; }
            /// <summary>Position in the tree and digest of the encoding; equal for the same signature in a message opened again.</summary>
            public string ID { get; private set; }

            public int CompareTo(Signature other)
            {
                if (other == null) return 1;
                for (int i = 0; i < path.Length && i < other.path.Length; i++)
                    if (path[i] != other.path[i]) return path[i].CompareTo(other.path[i]);
                return path.Length != other.path.Length ? path.Length.CompareTo(other.path.Length) : string.CompareOrdinal(ID, other.ID);
            }

            int IComparable.CompareTo(object obj) { return CompareTo(obj as Signature); }

            internal static X509IssuerSerial ToIssuerSerial(SignerID id)
            {
                X509IssuerSerial result = new X509IssuerSerial();
                result.IssuerName = id.Issuer != null ? new X500DistinguishedName(id.Issuer.GetDerEncoded()).Name : string.Empty;
                result.SerialNumber = id.SerialNumber != null ? Hex(id.SerialNumber.ToByteArray()) : string.Empty;
                return result;
            }
        }

        /// <summary>An RFC 3161 time-stamp on a signature (0x500), on the content (0x300) or a CAdES one (0x900).</summary>
        public class TimeStamp : Signature
        {
            internal TimeStamp(TimeStampToken token, SignerInformation tsaSigner, Signature parent, uint kind, int[] path, byte[] encoding, byte[] stampedDataDigest)
                : base(tsaSigner, parent, kind, path, encoding)
            {
                Token = token;
                StampedDataDigest = stampedDataDigest;
                TimeStampTokenInfo info = token.TimeStampInfo;
                Time = info.GenTime.ToLocalTime();
                SerialNumber = Hex(info.SerialNumber.ToByteArray());
                PolicyID = info.Policy;
                HashAlgorithm = DigestUtilities.GetAlgorithmName(new DerObjectIdentifier(info.MessageImprintAlgOid));
                Accuracy = info.GenTimeAccuracy == null ? string.Empty
                    : string.Format("{0} s {1} ms {2} µs", info.GenTimeAccuracy.Seconds, info.GenTimeAccuracy.Millis, info.GenTimeAccuracy.Micros);

                IX509Store store = token.GetCertificates("Collection");
                X509Certificate2Collection certificates = new X509Certificate2Collection();
                foreach (BcX509Certificate c in store.GetMatches(null))
                {
                    X509Certificate2 certificate = new X509Certificate2(c.GetEncoded());
                    certificates.Add(certificate);
                    if (TSACertificate == null && Matches(token.SignerID, c)) TSACertificate = certificate;
                }
                Certificates = certificates.Count > 0 ? certificates : null;
                TSAName = info.Tsa != null ? GeneralNameText(info.Tsa)
                    : TSACertificate != null ? TSACertificate.Subject : IssuerSerial.IssuerName;
            }

            /// <summary>The BouncyCastle token.</summary>
            public TimeStampToken Token { get; private set; }
            /// <summary>
            /// Digest, with the token's imprint algorithm, of the data this token should cover as found in
            /// the message (the parent's signature value, or the content); null where not computed (CAdES).
            /// </summary>
            public byte[] StampedDataDigest { get; private set; }
            public X509Certificate2 TSACertificate { get; private set; }
            public X509Certificate2Collection Certificates { get; private set; }
            /// <summary>The time of the stamp, local time.</summary>
            public DateTime Time { get; private set; }
            public string TSAName { get; private set; }
            public string SerialNumber { get; private set; }
            public string Accuracy { get; private set; }
            public string PolicyID { get; private set; }
            public string HashAlgorithm { get; private set; }

            static string GeneralNameText(GeneralName name)
            {
                if (name.TagNo == GeneralName.DirectoryName)
                    return new X500DistinguishedName(name.Name.ToAsn1Object().GetDerEncoded()).Name;
                return name.Name.ToString();
            }
        }

        /// <summary>
        /// Handle of an opened signed message: the parsed SignedData and its signature tree. It keeps what
        /// it needs in memory (content digests of a detached message), so it stays valid after the streams
        /// it was opened from are closed.
        /// </summary>
        public sealed class HCRYPTMSG
        {
            /// <summary>OIDs of unsigned (or signed) attributes holding time-stamp tokens, and their kinds.</summary>
            static readonly Dictionary<string, uint> TimeStampAttributes = new Dictionary<string, uint>
            {
                { "1.2.840.113549.1.9.16.2.14", MessageType.TimeStampSignature },     // id-aa-signatureTimeStampToken
                { "1.2.840.113549.1.9.16.2.20", MessageType.TimeStampMessage },       // id-aa-ets-contentTimestamp
                { "1.2.840.113549.1.9.16.2.25", MessageType.TimeStampCAdESSignature }, // id-aa-ets-escTimeStamp
                { "1.2.840.113549.1.9.16.2.26", MessageType.TimeStampCAdESSignature }, // id-aa-ets-certCRLTimestamp
                { "1.2.840.113549.1.9.16.2.27", MessageType.TimeStampCAdESSignature }, // id-aa-ets-archiveTimestamp
                { "0.4.0.1733.2.4", MessageType.TimeStampCAdESSignature },            // id-aa-ets-archiveTimestampV3
            };

            readonly IDictionary contentDigests;  // digest OID -> digest of the content, for detached messages

            /// <summary>The parsed message. For a detached message opened with its content, its signers carry the content digests.</summary>
            public CmsSignedData Message { get; private set; }
            /// <summary>The certificates in the message.</summary>
            public X509Certificate2Collection Certificates { get; private set; }
            /// <summary>The signers of the message, each with its countersignatures and time-stamps below it.</summary>
            public Signature[] Signatures { get; private set; }

            HCRYPTMSG(CmsSignedData message, IDictionary contentDigests)
            {
                Message = message;
                this.contentDigests = contentDigests;
                Certificates = new X509Certificate2Collection();
                foreach (BcX509Certificate c in message.GetCertificates("Collection").GetMatches(null))
                    Certificates.Add(new X509Certificate2(c.GetEncoded()));
                Signatures = Build(message.GetSignerInfos(), null, new int[0]);
            }

            /// <summary>
            /// Reads a CMS SignedData (DER or BER) from <paramref name="message"/>. For a detached message
            /// the content is read from <paramref name="detachedContent"/> (if given) and digested; for an
            /// attached one the content is written to <paramref name="contentOut"/> (if given). Progress
            /// counts content bytes; when it returns false, OperationCanceledException is thrown.
            /// </summary>
            public static HCRYPTMSG Open(Stream message, Stream detachedContent = null, Stream contentOut = null, ProgressNotifier progress = null)
            {
                MemoryStream data = new MemoryStream();
                message.CopyTo(data);
                ContentInfo contentInfo;
                try
                {
                    contentInfo = ContentInfo.GetInstance(Asn1Object.FromByteArray(data.ToArray()));
                }
                catch (Exception ex)
                {
                    throw new CmsException("Файл не является подписанным сообщением CMS: " + ex.Message, ex);
                }
                if (!CmsObjectIdentifiers.SignedData.Equals(contentInfo.ContentType))
                    throw new CmsException("Файл не является подписанным сообщением CMS.");
                SignedData signedData = SignedData.GetInstance(contentInfo.Content);
                Asn1OctetString content = signedData.EncapContentInfo.Content as Asn1OctetString;
                Progress p = new Progress(progress);

                if (content == null && signedData.EncapContentInfo.Content != null)
                    throw new CmsException("Unsupported encapsulated content.");
                if (content != null)
                {
                    if (contentOut != null)
                    {
                        byte[] octets = content.GetOctets();
                        for (int i = 0; i < octets.Length; i += ChunkSize)
                        {
                            int n = Math.Min(ChunkSize, octets.Length - i);
                            contentOut.Write(octets, i, n);
                            p.Add(n);
                        }
                    }
                    p.Add(0, true);
                    return new HCRYPTMSG(new CmsSignedData(contentInfo), null);
                }
                if (detachedContent == null)
                    return new HCRYPTMSG(new CmsSignedData(contentInfo), null);

                // Digest the detached content once for every algorithm that signers or content
                // time-stamps need.
                Dictionary<string, Org.BouncyCastle.Crypto.IDigest> digests = new Dictionary<string, Org.BouncyCastle.Crypto.IDigest>();
                foreach (Asn1Encodable a in signedData.DigestAlgorithms)
                    AddDigest(digests, AlgorithmIdentifier.GetInstance(a).Algorithm.Id);
                foreach (Asn1Encodable s in signedData.SignerInfos)
                {
                    SignerInfo info = SignerInfo.GetInstance(s);
                    AddDigest(digests, info.DigestAlgorithm.Algorithm.Id);
                    foreach (Asn1Set attributes in new[] { info.AuthenticatedAttributes, info.UnauthenticatedAttributes })
                        if (attributes != null)
                            foreach (Asn1Encodable e in attributes)
                            {
                                Attribute attribute = Attribute.GetInstance(e);
                                if (attribute.AttrType.Id != "1.2.840.113549.1.9.16.2.20") continue;
                                foreach (Asn1Encodable v in attribute.AttrValues)
                                    AddDigest(digests, new TimeStampToken(ContentInfo.GetInstance(v)).TimeStampInfo.MessageImprintAlgOid);
                            }
                }
                byte[] buffer = new byte[ChunkSize];
                int read;
                while ((read = detachedContent.Read(buffer, 0, buffer.Length)) > 0)
                {
                    foreach (Org.BouncyCastle.Crypto.IDigest d in digests.Values) d.BlockUpdate(buffer, 0, read);
                    p.Add(read);
                }
                p.Add(0, true);
                Hashtable hashes = new Hashtable();
                foreach (KeyValuePair<string, Org.BouncyCastle.Crypto.IDigest> d in digests)
                    hashes[d.Key] = DigestUtilities.DoFinal(d.Value);
                return new HCRYPTMSG(new CmsSignedData(hashes, contentInfo), hashes);
            }

            static void AddDigest(Dictionary<string, Org.BouncyCastle.Crypto.IDigest> digests, string oid)
            {
                if (digests.ContainsKey(oid)) return;
                try { digests.Add(oid, DigestUtilities.GetDigest(oid)); }
                catch (SecurityUtilityException) { }   // unknown digest: that signer will not verify
            }

            /// <summary>Digest of the signed content with the given algorithm, or null if unknown.</summary>
            byte[] ContentDigest(string digestOid)
            {
                if (contentDigests != null) return contentDigests[digestOid] as byte[];
                if (Message.SignedContent == null) return null;
                MemoryStream m = new MemoryStream();
                Message.SignedContent.Write(m);
                return DigestUtilities.CalculateDigest(digestOid, m.ToArray());
            }

            Signature[] Build(SignerInformationStore store, Signature parent, int[] parentPath)
            {
                List<Signature> result = new List<Signature>();
                foreach (SignerInformation signer in store.GetSigners())
                    result.Add(Build(signer, parent, Append(parentPath, result.Count)));
                return result.ToArray();
            }

            Signature Build(SignerInformation signer, Signature parent, int[] path)
            {
                SignerInfo info = signer.ToSignerInfo();
                uint kind = parent == null ? MessageType.Signature : MessageType.Signature | MessageType.CounterSignature;
                Signature signature = new Signature(signer, parent, kind, path, info.GetDerEncoded());
                List<Signature> inner = new List<Signature>();
                IEnumerator counters = signer.GetCounterSignatures().GetSigners().GetEnumerator();
                foreach (Asn1Set attributes in new[] { info.AuthenticatedAttributes, info.UnauthenticatedAttributes })
                {
                    if (attributes == null) continue;
                    foreach (Asn1Encodable e in attributes)
                    {
                        Attribute attribute = Attribute.GetInstance(e);
                        string oid = attribute.AttrType.Id;
                        uint tsKind;
                        if (oid == PkcsObjectIdentifiers.Pkcs9AtCounterSignature.Id && attributes == info.UnauthenticatedAttributes)
                        {
                            // BouncyCastle lists the countersignatures in the order of these values.
                            foreach (Asn1Encodable v in attribute.AttrValues)
                                if (counters.MoveNext())
                                    inner.Add(Build((SignerInformation)counters.Current, signature, Append(path, inner.Count)));
                        }
                        else if (TimeStampAttributes.TryGetValue(oid, out tsKind))
                        {
                            foreach (Asn1Encodable v in attribute.AttrValues)
                                inner.Add(MakeTimeStamp(ContentInfo.GetInstance(v), signature, tsKind, Append(path, inner.Count)));
                        }
                    }
                }
                signature.InnerSignatures = inner.ToArray();
                return signature;
            }

            TimeStamp MakeTimeStamp(ContentInfo tokenInfo, Signature parent, uint kind, int[] path)
            {
                TimeStampToken token = new TimeStampToken(tokenInfo);
                SignerInformation tsaSigner = null;
                foreach (SignerInformation s in token.ToCmsSignedData().GetSignerInfos().GetSigners()) { tsaSigner = s; break; }
                string imprintOid = token.TimeStampInfo.MessageImprintAlgOid;
                byte[] digest = null;
                try
                {
                    if (kind == MessageType.TimeStampSignature)
                        digest = DigestUtilities.CalculateDigest(imprintOid, parent.SignerInformation.GetSignature());
                    else if (kind == MessageType.TimeStampMessage)
                        digest = ContentDigest(imprintOid);
                }
                catch (SecurityUtilityException) { }
                return new TimeStamp(token, tsaSigner, parent, kind, path, tokenInfo.GetDerEncoded(), digest);
            }

            static int[] Append(int[] path, int index)
            {
                int[] result = new int[path.Length + 1];
                path.CopyTo(result, 0);
                result[path.Length] = index;
                return result;
            }
        }

        internal static string Hex(byte[] bytes)
        {
            StringBuilder s = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes) s.Append(b.ToString("X2"));
            return s.ToString();
        }
    }
}
