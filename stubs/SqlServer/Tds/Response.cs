// Stand-in for SQL Server: builds the tokens of one TDS response message.
using System.Collections.Generic;

namespace SqlServerStandIn.Tds
{
    /// <summary>
    /// Appends TDS tokens (rows, DONE, errors, info, ENVCHANGE, return status and values) to one
    /// TdsWriter in call order, with DoneStatus and CurCmd giving DONE codes.
    /// </summary>
    public static class DoneStatus
    {
        public const int Final = 0x00, More = 0x01, Error = 0x02, InXact = 0x04, Count = 0x10, Attn = 0x20, SrvError = 0x100;
    }

    public static class CurCmd
    {
        public const int None = 0, Select = 0xC1, Insert = 0xC3, Delete = 0xC4, Update = 0xC5, Other = 0xE0;
    }

    public sealed class Response
    {
        public readonly TdsWriter W = new TdsWriter();
        /// <summary>
        /// Every error and info token reports this fixed name rather than the server's own name.
        /// </summary>
        public string ServerName = "ESHOP5-STANDIN";

        public void ColMetadata(IList<TdsColumn> cols) => TdsTypes.WriteColMetadata(W, cols);

        public void Row(IList<TdsColumn> cols, object[] values)
        {
            W.Byte(0xD1);
            for (int i = 0; i < cols.Count; i++) TdsTypes.WriteValue(W, cols[i].Type, values[i]);
        }

        /// <summary>DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF).</summary>
        public void Done(int token, int status, int curCmd, long count)
        {
            W.Byte(token); W.UShort(status); W.UShort(curCmd); W.Long(count);
        }

        public void Error(int number, int cls, string message, int line = 1, int state = 1, string proc = "")
            => Message(0xAA, number, cls, message, line, state, proc);

        public void Info(int number, string message) => Message(0xAB, number, 0, message, 1, 1, "");

        private void Message(int token, int number, int cls, string message, int line, int state, string proc)
        {
            W.LengthPrefixed(token, b =>
            {
                b.Int(number); b.Byte(state); b.Byte(cls);
                b.UsVarChar(message.Length > 4000 ? message.Substring(0, 4000) : message);
                b.BVarChar(ServerName); b.BVarChar(proc); b.Int(line);
            });
        }

        public void EnvChange(int type, string newValue, string oldValue)
            => W.LengthPrefixed(0xE3, b => { b.Byte(type); b.BVarChar(newValue); b.BVarChar(oldValue); });

        public void EnvChangeBytes(int type, byte[] newValue, byte[] oldValue)
            => W.LengthPrefixed(0xE3, b =>
            {
                b.Byte(type);
                b.Byte(newValue?.Length ?? 0); if (newValue != null) b.Bytes(newValue);
                b.Byte(oldValue?.Length ?? 0); if (oldValue != null) b.Bytes(oldValue);
            });

        public void ReturnStatus(int value) { W.Byte(0x79); W.Int(value); }

        public void ReturnValue(int ordinal, string name, SqlType type, object value)
        {
            W.Byte(0xAC); W.UShort(ordinal); W.BVarChar(name); W.Byte(0x01); W.UInt(0); W.UShort(0x0009);
            TdsTypes.WriteTypeInfo(W, type);
            TdsTypes.WriteValue(W, type, value);
        }
    }
}
