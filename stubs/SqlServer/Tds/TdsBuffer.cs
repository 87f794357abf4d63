// Stand-in for SQL Server: TDS byte buffers (reading requests, writing response tokens).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SqlServerStandIn.Tds
{
    /// <summary>Reads little-endian TDS values from one request message.</summary>
    public sealed class TdsReader
    {
        private readonly byte[] _data;
        public int Pos;

        public TdsReader(byte[] data, int pos = 0) { _data = data; Pos = pos; }

        public int Length => _data.Length;
        public bool AtEnd => Pos >= _data.Length;
        public byte Byte() => _data[Pos++];
        public ushort UShort() { var v = BitConverter.ToUInt16(_data, Pos); Pos += 2; return v; }
        public short Short() { var v = BitConverter.ToInt16(_data, Pos); Pos += 2; return v; }
        public int Int() { var v = BitConverter.ToInt32(_data, Pos); Pos += 4; return v; }
        public uint UInt() { var v = BitConverter.ToUInt32(_data, Pos); Pos += 4; return v; }
        public long Long() { var v = BitConverter.ToInt64(_data, Pos); Pos += 8; return v; }
        public ulong ULong() { var v = BitConverter.ToUInt64(_data, Pos); Pos += 8; return v; }
        public byte[] Bytes(int n) { var b = new byte[n]; Array.Copy(_data, Pos, b, 0, n); Pos += n; return b; }
        public string Unicode(int chars) { var s = Encoding.Unicode.GetString(_data, Pos, chars * 2); Pos += chars * 2; return s; }
        public string BVarChar() => Unicode(Byte());
        public string UsVarChar() => Unicode(UShort());
        public void Skip(int n) => Pos += n;

        /// <summary>Skips the ALL_HEADERS block of a batch, RPC or transaction request.</summary>
        public void SkipAllHeaders()
        {
            int total = BitConverter.ToInt32(_data, Pos);
            // A length under 4 or past the end of the message leaves Pos where it was, and the
            // headers themselves, such as the transaction descriptor that SQL Server reads from
            // them, are skipped unread.
            if (total >= 4 && total <= _data.Length - Pos) Pos += total;
        }

        /// <summary>Reads a partially length-prefixed (PLP) value.</summary>
        public byte[] Plp()
        {
            ulong total = ULong();
            if (total == 0xFFFFFFFFFFFFFFFF) return null;
            var ms = new MemoryStream();
            while (true)
            {
                int chunk = Int();
                if (chunk == 0) break;
                ms.Write(_data, Pos, chunk);
                Pos += chunk;
            }
            return ms.ToArray();
        }
    }

    /// <summary>Collects the bytes of one response message.</summary>
    public sealed class TdsWriter
    {
        private readonly MemoryStream _ms = new MemoryStream();

        public long Length => _ms.Length;
        public byte[] ToArray() => _ms.ToArray();
        public void Clear() => _ms.SetLength(0);
        public void PatchUShort(long offset, int v)
        {
            var pos = _ms.Position;
            _ms.Position = offset; _ms.WriteByte((byte)(v & 0xFF)); _ms.WriteByte((byte)((v >> 8) & 0xFF));
            _ms.Position = pos;
        }
        public int ReadUShortAt(long offset) { var b = _ms.GetBuffer(); return b[offset] | b[offset + 1] << 8; }
        public void Byte(int b) => _ms.WriteByte((byte)b);
        public void Bytes(byte[] b) => _ms.Write(b, 0, b.Length);
        public void UShort(int v) { Byte(v & 0xFF); Byte((v >> 8) & 0xFF); }
        public void Int(int v) => Bytes(BitConverter.GetBytes(v));
        public void UInt(uint v) => Bytes(BitConverter.GetBytes(v));
        public void Long(long v) => Bytes(BitConverter.GetBytes(v));
        public void ULong(ulong v) => Bytes(BitConverter.GetBytes(v));
        public void Unicode(string s) => Bytes(Encoding.Unicode.GetBytes(s ?? ""));
        public void BVarChar(string s) { s ??= ""; Byte(s.Length); Unicode(s); }
        public void UsVarChar(string s) { s ??= ""; UShort(s.Length); Unicode(s); }

        /// <summary>Writes a token whose body is prefixed by a 2-byte length.</summary>
        public void LengthPrefixed(int token, Action<TdsWriter> body)
        {
            var inner = new TdsWriter();
            body(inner);
            var b = inner.ToArray();
            Byte(token);
            UShort(b.Length);
            Bytes(b);
        }
    }
}
