// Stand-in for the outside SPS.Crypto library (Base64BinaryStream), which cannot be had; the work is
// done here with BouncyCastle and the framework.
using System;
using System.IO;

namespace SPS.Crypto
{
    /// <summary>
    /// Wraps a stream of CMS data that may be Base64 text. Reading (ToBinary) gives binary
    /// whether the inner stream holds DER or Base64 (PEM armour lines are skipped). Writing in ToBase64
    /// or ToBase64Text writes Base64 text in 64-character lines; writing in ToBinary
    /// passes the bytes through unchanged. Close writes the last group and closes the inner stream.
    /// </summary>
    public class Base64BinaryStream : Stream
    {
        public enum ConvertType { ToBase64, ToBinary, ToBase64Text }

        const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
        const int LineLength = 64;

        readonly Stream inner;
        readonly ConvertType type;
        long position;
        bool closed;

        // Reading.
        int detected; // 0 = not yet, 1 = binary, 2 = Base64
        byte[] raw = new byte[16384];
        int rawPos, rawLen;
        bool rawEnd;
        byte[] decoded = new byte[12288];
        int decPos, decLen;
        int acc, bits;
        bool skipLine;

        // Writing.
        readonly byte[] group = new byte[3];
        int groupLen, lineLen;

        public Base64BinaryStream(Stream stream, ConvertType type)
        {
            if (stream == null) throw new ArgumentNullException("stream");
            inner = stream;
            this.type = type;
        }

        bool Encoding { get { return type == ConvertType.ToBase64 || type == ConvertType.ToBase64Text; } }

        public override bool CanRead { get { return !closed && !Encoding && inner.CanRead; } }
        public override bool CanWrite { get { return !closed && inner.CanWrite; } }
        public override bool CanSeek { get { return false; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { return position; } set { throw new NotSupportedException(); } }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
        public override void Flush() { inner.Flush(); }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (Encoding) throw new NotSupportedException();
            if (count == 0) return 0;
            if (detected == 0) Detect();
            int n;
            if (detected == 1)
            {
                if (rawPos < rawLen)
                {
                    n = Math.Min(count, rawLen - rawPos);
                    Buffer.BlockCopy(raw, rawPos, buffer, offset, n);
                    rawPos += n;
                }
                else n = inner.Read(buffer, offset, count);
            }
            else
            {
                while (decPos == decLen && !(rawEnd && rawPos == rawLen)) Decode();
                n = Math.Min(count, decLen - decPos);
                Buffer.BlockCopy(decoded, decPos, buffer, offset, n);
                decPos += n;
            }
            position += n;
            return n;
        }

        // DER starts with 0x30 ('0', which Base64 of a SEQUENCE never starts with); text that is not
        // Base64 (apart from whitespace and "-----" armour lines) is taken as binary too.
        void Detect()
        {
            while (rawLen < raw.Length)
            {
                int n = inner.Read(raw, rawLen, raw.Length - rawLen);
                if (n <= 0) { rawEnd = true; break; }
                rawLen += n;
            }
            detected = 2;
            int first = 0;
            while (first < rawLen && char.IsWhiteSpace((char)raw[first])) first++;
            if (first < rawLen && raw[first] == 0x30) detected = 1;
            bool armour = false;
            for (int i = 0; i < rawLen && detected == 2; i++)
            {
                char c = (char)raw[i];
                if (armour) { if (c == '\n') armour = false; else if (c < 0x20 && c != '\r' || c > 0x7E) detected = 1; }
                else if (c == '-') armour = true;
                else if (Alphabet.IndexOf(c) < 0 && c != '=' && c != '\r' && c != '\n' && c != ' ' && c != '\t') detected = 1;
            }
        }

        void Decode()
        {
            if (rawPos == rawLen)
            {
                rawPos = 0;
                rawLen = inner.Read(raw, 0, raw.Length);
                if (rawLen <= 0) { rawLen = 0; rawEnd = true; return; }
            }
            decPos = decLen = 0;
            for (; rawPos < rawLen; rawPos++)
            {
                char c = (char)raw[rawPos];
                if (skipLine) { if (c == '\n') skipLine = false; continue; }
                if (c == '-') { skipLine = true; continue; }      // -----BEGIN/END ...-----
                if (c == '=' || char.IsWhiteSpace(c)) continue;
                int v = Alphabet.IndexOf(c);
                if (v < 0) throw new InvalidDataException("Invalid Base64 character '" + c + "'.");
                acc = (acc << 6) | v;
                bits += 6;
                if (bits >= 8)
                {
                    bits -= 8;
                    decoded[decLen++] = (byte)(acc >> bits);
                    acc &= (1 << bits) - 1;
                }
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (closed) throw new ObjectDisposedException(GetType().Name);
            position += count;
            if (!Encoding) { inner.Write(buffer, offset, count); return; }
            char[] text = new char[(count / 3 + 2) * 4 + (count / 3 / (LineLength / 4) + 2) * 2];
            int t = 0;
            for (int i = 0; i < count; i++)
            {
                group[groupLen++] = buffer[offset + i];
                if (groupLen == 3) t = EncodeGroup(text, t);
            }
            WriteText(text, t);
        }

        int EncodeGroup(char[] text, int t)
        {
            int v = group[0] << 16 | (groupLen > 1 ? group[1] << 8 : 0) | (groupLen > 2 ? group[2] : 0);
            text[t++] = Alphabet[(v >> 18) & 63];
            text[t++] = Alphabet[(v >> 12) & 63];
            text[t++] = groupLen > 1 ? Alphabet[(v >> 6) & 63] : '=';
            text[t++] = groupLen > 2 ? Alphabet[v & 63] : '=';
            groupLen = 0;
            lineLen += 4;
            if (lineLen >= LineLength) { text[t++] = '\r'; text[t++] = '\n'; lineLen = 0; }
            return t;
        }

        void WriteText(char[] text, int length)
        {
            byte[] bytes = new byte[length];
            for (int i = 0; i < length; i++) bytes[i] = (byte)text[i];
            inner.Write(bytes, 0, length);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !closed)
            {
                try
                {
                    if (Encoding && inner.CanWrite)
                    {
                        char[] text = new char[8];
                        int t = groupLen > 0 ? EncodeGroup(text, 0) : 0;
                        if (lineLen > 0) { text[t++] = '\r'; text[t++] = '\n'; lineLen = 0; }
                        WriteText(text, t);
                    }
                }
                finally
                {
                    closed = true;
                    inner.Close();
                }
            }
            base.Dispose(disposing);
        }
    }
}
