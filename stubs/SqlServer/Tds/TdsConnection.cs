// Stand-in for SQL Server: one client connection speaking TDS 7.4 without TLS.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SqlServerStandIn.Engine;

namespace SqlServerStandIn.Tds
{
    public sealed class TdsConnection
    {
        private const int PreLogin = 0x12, Login7 = 0x10, SqlBatch = 0x01, Rpc = 0x03, Attention = 0x06, TransMgr = 0x0E;
        private readonly TcpClient _client;
        private readonly Stream _stream;
        private readonly Database _db;
        private readonly BlockingCollection<Message> _queue = new BlockingCollection<Message>();
        private SqlSession _session;
        private int _packetSize = 4096;
        private int _attnReceived, _attnAcked;
        private readonly object _writeLock = new object();

        private sealed class Message { public int Type; public int Status; public byte[] Data; }

        public TdsConnection(TcpClient client, Database db)
        {
            _client = client; _db = db;
            _client.NoDelay = true;
            _stream = client.GetStream();
        }

        public void Run()
        {
            var reader = new Thread(ReadLoop) { IsBackground = true, Name = "tds-read" };
            reader.Start();
            try
            {
                foreach (var m in _queue.GetConsumingEnumerable())
                {
                    if (m.Type == Attention) { AckAttention(); continue; }
                    var resp = new Response();
                    bool keep = Handle(m, resp);
                    if (_attnReceived > _attnAcked) { AckAttention(); }
                    else Send(resp.W.ToArray());
                    if (!keep) break;
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            catch (Exception e) { Log.Write("connection failed: " + e); }
            finally
            {
                try { _session?.Dispose(); } catch { }
                try { _client.Close(); } catch { }
            }
        }

        private void ReadLoop()
        {
            try
            {
                var header = new byte[8];
                while (true)
                {
                    var body = new MemoryStream();
                    int type = -1, first = -1;
                    while (true)
                    {
                        if (!ReadExact(header, 8)) { _queue.CompleteAdding(); return; }
                        int len = header[2] << 8 | header[3];
                        type = header[0];
                        if (first < 0) first = header[1];
                        var chunk = new byte[len - 8];
                        if (!ReadExact(chunk, chunk.Length)) { _queue.CompleteAdding(); return; }
                        body.Write(chunk, 0, chunk.Length);
                        if ((header[1] & 0x01) != 0) break;
                    }
                    if (type == Attention)
                    {
                        Interlocked.Increment(ref _attnReceived);
                        Log.Debug("attention received");
                        try { _session?.Cancel(); } catch { }
                    }
                    _queue.Add(new Message { Type = type, Status = first, Data = body.ToArray() });
                }
            }
            catch (Exception) { _queue.CompleteAdding(); }
        }

        private bool ReadExact(byte[] buf, int n)
        {
            int off = 0;
            while (off < n)
            {
                int r = _stream.Read(buf, off, n - off);
                if (r <= 0) return false;
                off += r;
            }
            return true;
        }

        private void AckAttention()
        {
            if (_attnReceived <= _attnAcked) return;
            _attnAcked = _attnReceived;
            var resp = new Response();
            resp.Done(0xFD, DoneStatus.Attn, CurCmd.None, 0);
            Send(resp.W.ToArray());
        }

        private void Send(byte[] data)
        {
            lock (_writeLock)
            {
                int max = Math.Max(512, _packetSize) - 8;
                int off = 0; byte id = 1;
                do
                {
                    int n = Math.Min(max, data.Length - off);
                    var pkt = new byte[n + 8];
                    pkt[0] = 0x04;
                    pkt[1] = (byte)(off + n >= data.Length ? 0x01 : 0x00);
                    pkt[2] = (byte)((n + 8) >> 8); pkt[3] = (byte)((n + 8) & 0xFF);
                    // The SPID field is always 51 here, where SQL Server puts each session's own
                    // server process id.
                    pkt[4] = 0; pkt[5] = 51; pkt[6] = id++; pkt[7] = 0;
                    Array.Copy(data, off, pkt, 8, n);
                    _stream.Write(pkt, 0, pkt.Length);
                    off += n;
                } while (off < data.Length);
                _stream.Flush();
            }
        }

        private bool Handle(Message m, Response resp)
        {
            if ((m.Status & 0x18) != 0 && _session != null)
            {
                // RESETCONNECTION (0x08) or RESETCONNECTIONSKIPTRAN (0x10)
                _session.Reset((m.Status & 0x10) != 0);
                resp.EnvChangeBytes(18, null, null);
            }
            switch (m.Type)
            {
                case PreLogin: WritePreLogin(resp); return true;
                case Login7: return HandleLogin(m.Data, resp);
                case SqlBatch:
                    {
                        var r = new TdsReader(m.Data);
                        r.SkipAllHeaders();
                        string sql = Encoding.Unicode.GetString(m.Data, r.Pos, m.Data.Length - r.Pos);
                        _session.ExecuteBatch(sql, null, resp);
                        return true;
                    }
                case Rpc:
                    try { HandleRpc(m.Data, resp); }
                    catch (NotSupportedException e)
                    {
                        resp.Error(40000, 16, e.Message);
                        resp.Done(0xFE, DoneStatus.Error, CurCmd.None, 0);
                    }
                    return true;
                case TransMgr: HandleTransaction(m.Data, resp); return true;
                default:
                    resp.Error(4002, 20, "The incoming tabular data stream (TDS) protocol stream is incorrect (message type " + m.Type + ").");
                    resp.Done(0xFD, DoneStatus.Error, CurCmd.None, 0);
                    return false;
            }
        }

        private static void WritePreLogin(Response resp)
        {
            // options: VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS, terminator
            var opts = new List<(byte token, byte[] data)>
            {
                (0x00, new byte[] { 12, 0, 0x07, 0xD0, 0, 0 }),
                (0x01, new byte[] { 0x02 }),
                (0x02, new byte[] { 0x00 }),
                (0x03, new byte[0]),
                (0x04, new byte[] { 0x00 }),
            };
            int offset = opts.Count * 5 + 1;
            foreach (var (token, data) in opts)
            {
                resp.W.Byte(token);
                resp.W.Byte(offset >> 8); resp.W.Byte(offset & 0xFF);
                resp.W.Byte(data.Length >> 8); resp.W.Byte(data.Length & 0xFF);
                offset += data.Length;
            }
            resp.W.Byte(0xFF);
            foreach (var (_, data) in opts) resp.W.Bytes(data);
        }

        private bool HandleLogin(byte[] d, Response resp)
        {
            var r = new TdsReader(d);
            r.Int();                     // length
            // The client's TDS version is read but not used: LOGINACK always reports 7.4, where
            // SQL Server answers with a version both sides support.
            uint tdsVersion = r.UInt();
            int packetSize = r.Int();
            if (packetSize >= 512 && packetSize <= 32767) _packetSize = packetSize;
            string Field(int at)
            {
                int off = BitConverter.ToUInt16(d, at), len = BitConverter.ToUInt16(d, at + 2);
                return len == 0 ? "" : Encoding.Unicode.GetString(d, off, len * 2);
            }
            // Any user name and password are accepted, where SQL Server checks the credentials and
            // refuses a failed login with error 18456.
            string user = Field(40), app = Field(48), database = Field(68);
            // With no database named in the login the session opens master, whereas SQL Server
            // opens the login's default database.
            if (string.IsNullOrEmpty(database)) database = "master";
            _session = new SqlSession(_db, database);
            Log.Write("login user=" + user + " app=" + app + " database=" + database);

            resp.EnvChange(1, database, "master");
            resp.EnvChangeBytes(7, TdsTypes.Collation, null);
            resp.EnvChange(2, "us_english", "");
            resp.Info(5701, "Changed database context to '" + database + "'.");
            // LOGINACK: interface, TDS 7.4, program name, server version 12.0.2000 (SQL Server 2014)
            resp.W.LengthPrefixed(0xAD, b =>
            {
                b.Byte(1);
                b.Byte(0x74); b.Byte(0x00); b.Byte(0x00); b.Byte(0x04);
                b.BVarChar("Microsoft SQL Server");
                b.Byte(12); b.Byte(0); b.Byte(0x07); b.Byte(0xD0);
            });
            resp.EnvChange(4, _packetSize.ToString(), "4096");
            resp.Done(0xFD, DoneStatus.Final, CurCmd.None, 0);
            return true;
        }

        private void HandleRpc(byte[] d, Response resp)
        {
            var r = new TdsReader(d);
            r.SkipAllHeaders();
            while (!r.AtEnd)
            {
                int nameLen = r.UShort();
                string proc; int procId = 0;
                if (nameLen == 0xFFFF) { procId = r.UShort(); proc = ProcName(procId); }
                else proc = r.Unicode(nameLen);
                r.UShort(); // option flags
                var pars = new List<RpcParam>();
                while (!r.AtEnd)
                {
                    byte next = d[r.Pos];
                    if (next == 0xFF || next == 0x80 || next == 0xFE) { r.Pos++; break; }
                    var p = new RpcParam { Name = r.BVarChar() };
                    int status = r.Byte();
                    p.IsOutput = (status & 0x01) != 0;
                    p.Value = TdsTypes.ReadParamValue(r, out p.Type);
                    pars.Add(p);
                }
                _session.ExecuteRpc(proc, pars, resp);
            }
        }

        private static string ProcName(int id) => id switch
        {
            10 => "sp_executesql", 11 => "sp_prepare", 12 => "sp_execute", 13 => "sp_prepexec", 15 => "sp_unprepare",
            1 => "sp_cursor", 2 => "sp_cursoropen", _ => "sp_proc_" + id
        };

        private void HandleTransaction(byte[] d, Response resp)
        {
            var r = new TdsReader(d);
            r.SkipAllHeaders();
            int request = r.UShort();
            switch (request)
            {
                case 5: // TM_BEGIN_XACT
                    {
                        int iso = r.Byte();
                        var level = iso switch
                        {
                            1 => IsolationLevel.ReadUncommitted, 3 => IsolationLevel.RepeatableRead, 4 => IsolationLevel.Serializable,
                            5 => IsolationLevel.Snapshot, _ => IsolationLevel.ReadCommitted
                        };
                        _session.BeginTransaction(level, resp);
                        break;
                    }
                case 7: // TM_COMMIT_XACT
                case 8: // TM_ROLLBACK_XACT
                    {
                        if (!r.AtEnd) r.BVarChar();
                        int flags = r.AtEnd ? 0 : r.Byte();
                        if (request == 7) _session.Commit(resp); else _session.Rollback(resp);
                        // A commit or rollback that asks for a new transaction gets one at read
                        // committed; the isolation level and name the request carries for it are
                        // not read, while SQL Server uses them.
                        if ((flags & 0x01) != 0) _session.BeginTransaction(IsolationLevel.ReadCommitted, resp);
                        break;
                    }
                case 9: // TM_SAVE_XACT
                    _session.SaveTransaction(r.BVarChar(), resp);
                    break;
                default:
                    // Other requests, such as the distributed-transaction ones for the DTC address
                    // or for propagating or promoting a transaction, which SQL Server serves, fail
                    // here with error 3910.
                    resp.Error(3910, 16, "Transaction request " + request + " is not supported by the stand-in.");
                    break;
            }
            resp.Done(0xFD, DoneStatus.Final, CurCmd.None, 0);
        }
    }

    public sealed class RpcParam
    {
        public string Name;
        public bool IsOutput;
        public SqlType Type;
        public object Value;
    }
}
