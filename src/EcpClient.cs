/*
 * Talks to a label printer over a single TCP connection. Connect opens the socket and queues a
 * thread-pool loop that polls it every 50 ms, decodes replies in AnalyzeReceive and stores the
 * latest one in a shared ReceiveBuffer. Test and GetAnswer send a command, then poll that buffer
 * until a reply arrives or Timeup elapses. Print sends whatever was composed through PrintData and
 * empties it, while Feed builds its own one-off command. Events raised from sends fire on the
 * caller's thread and those from receiving fire on the pool thread, so handlers may run on either.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using EVVIVAN.util.logging;

namespace EVVIVAN
{
    internal class EcpClient
    {
        /// <summary>
        /// A single-slot mailbox between the receive loop, which sets it, and Test or GetAnswer,
        /// which reset it before sending and then poll Received. A newer reply overwrites an older
        /// one.
        /// </summary>
        private class ReceiveBuffer
        {
            public string Data = "";
            public bool Received = false;
            public void reset()
            {
                Data = "";
                Received = false;
            }
            public void set(string data)
            {
                Data = data;
                Received = true;
            }
        }

        /// <summary>
        /// The current socket, or null when disconnected. The receive loop compares its own socket
        /// against this field to know when to stop.
        /// </summary>
        private TcpClient? _tcp = null;
        private Logger _log = Logger.Default;


        public event EventHandler<byte[]>? OnSend;
        public event EventHandler<byte[]>? OnReceive;
        public event EventHandler<Boolean>? ChangeState;
        public event EventHandler<Exception>? OnError;

        public Encoding Encoding { get; set; } = App.SJIS;
        public bool IsConnected { get; set; } = false;
        /// <summary>
        /// Milliseconds that Test and GetAnswer wait for a reply, checked in 50 ms steps, so the
        /// default of 500 allows about ten checks.
        /// </summary>
        public int Timeup { get; set; } = 500; // レスポンス待ちのタイムアウトｍｓ

    
        public IEcpStream PrintData => _data;
        /// <summary>
        /// Commands added through PrintData accumulate here across calls until Print sends and
        /// clears them.
        /// </summary>
        private EcpStream _data = new EcpStream();

        public EcpClient() { }

        public void Connect(string ip, int port)
        {
            // Closes an existing connection first, which also ends its receive loop because _tcp
            // no longer refers to that socket.
            if (_tcp is not null) { Disconnect(); }

            var tcp = new TcpClient();
            // A failed connect closes the new client and rethrows. After the earlier Disconnect,
            // _tcp stays null and IsConnected stays false.
            try { tcp.Connect(ip, port); } catch { tcp.Close(); throw; }
            _tcp = tcp;
            // The loop runs only while _tcp is its own socket, so Disconnect or a new Connect
            // stops it.
            _ = ThreadPool.QueueUserWorkItem(ReceiveProc, tcp);

            IsConnected = true;
            doChangeState(IsConnected);
            return;
        }

        public bool Disconnect()
        {
            bool ret = false;
            if (_tcp is not null)
            {
                // Shares its lock with checkConnection, and _tcp is checked again inside because
                // the receive loop may call Disconnect at the same moment.
                lock (this)
                {
                    var tmp = _tcp;
                    if (tmp is null) { return ret; } // 受信ループと同時に切断した場合
                    _tcp = null;
                    tmp.Close();
                }
                // Only the caller that actually cleared _tcp gets here, so ChangeState(false) is
                // raised once per connection.
                IsConnected = false;
                doChangeState(IsConnected);
                ret = true;
            }
            return ret;
        }



        protected void doOnSend(byte[] data)
        {
            OnSend?.Invoke(this, data);
        }
        protected void doOnReceive(byte[] data) {
            OnReceive?.Invoke(this, data);
        }
        protected void doOnError(Exception ex)
        {
            OnError?.Invoke(this, ex);
        }
        protected void doChangeState(bool openclose)
        {
            ChangeState?.Invoke(this, openclose);
        }

        public bool Print()
        {
            bool ret = false;
            if (_tcp is null) { return ret; }

            try
            {
                // The buffer is emptied before the write, so if the send throws, the composed
                // label is not kept for the next Print.
                var bs = _data.ToArray();               // ストリームからデータを取ってきて。
                _data.ResetStream();                    // ストリーム初期化
                    
                var ns = _tcp.GetStream();              // 送信
                ns.Write(bs, 0, bs.Length);

                ret = true;
                doOnSend(bs);
            }
            catch (Exception ex)
            {
                doOnError(ex);
            }

            return ret;
        }

        public bool Test(string[] data)
        {
            bool ret = false;
            if (_tcp is null) { return ret; }
            // Command(string) reads the static EcpStream.DefaultEncoding, so it is switched to
            // this client's Encoding here and restored in finally, even when sending throws.
            var oldEncoding = EcpStream.DefaultEncoding;
            try
            {
                EcpStream.DefaultEncoding = Encoding;
                var ms = new EcpStream(); // ストリームを作って。
                foreach (string cmd in data) // コマンドを全部入れて。
                {
                    if(cmd.Length > 0 && cmd[0] !='#') // 空行と、'#'開始行は送らない。
                    {
                        ms.Command(cmd);
                    }
                }
                var bs = ms.ToArray();    // ストリームからデータを取ってきて。
                ms.Dispose();

                // Cleared before sending so a reply left over from an earlier command is not taken
                // as the answer to this one.
                _rb.reset();
                var ns = _tcp.GetStream();          // 送信
                ns.Write(bs, 0, bs.Length);

                // True only means the bytes were written; the reply wait below does not change the
                // result.
                ret = true;
                doOnSend(bs);

                // 応答待ち
                var st = DateTime.Now;
                for (; (DateTime.Now - st).TotalMilliseconds < Timeup;)
                {
                    // コマンドによっては回答が来ないのでタイムアウトまで待って終了する。
                    if (_rb.Received) { break; }
                    Thread.Sleep(50);
                }
            }
            catch (Exception ex)
            {
                doOnError(ex);
            }
            finally
            {
                EcpStream.DefaultEncoding = oldEncoding;
            }
            return ret;
        }
        public string GetAnswer(string cmd)
        {
            string ret = "";
            if (_tcp is null) { return ret; }

            try
            {
                // Unlike Test, this encodes with EcpStream.DefaultEncoding as it currently stands,
                // not with this client's Encoding.
                var ms = new EcpStream();     // ストリームを作って。
                ms.Command(cmd);              // コマンドを入れて。
                var bs = ms.ToArray();        // ストリームからデータを取ってきて。
                ms.Dispose();

                _rb.reset();
                var ns = _tcp.GetStream();          // 送信
                ns.Write(bs, 0, bs.Length);
                doOnSend(bs);
                // 応答待ち
                var st = DateTime.Now;
                for(; (DateTime.Now - st).TotalMilliseconds < Timeup; )
                {
                    // AnalyzeReceive's text starts with the ten characters '[SOH][STX]', so this
                    // takes the seven characters that follow them. If no reply arrives within
                    // Timeup, the result stays empty.
                    if(_rb.Received) { ret = _rb.Data.Substring(10,7); break; }
                    Thread.Sleep(50);
                }
            }
            catch(Exception ex) 
            {
                doOnError(ex);
            }
            return ret;
        }

        public string GetStatus()
        {
            return GetAnswer("WS");
        }

        public bool Feed(int cnt)
        {
            bool ret = false;
            if (_tcp is null) { return ret; }

            try
            {
                var ms = new EcpStream();     // ストリームを作って。
                // Positive counts feed in direction 1. Zero or negative counts use direction 2
                // with the absolute value, so -30 sends 'U2;0030'.
                ms.Move(cnt > 0? 1:2, Math.Abs(cnt));              // コマンドを入れて。
                var bs = ms.ToArray();        // ストリームからデータを取ってきて。
                ms.Dispose();

                var ns = _tcp.GetStream();          // 送信
                ns.Write(bs, 0, bs.Length);

                ret = true;
                doOnSend(bs);
            }
            catch(Exception ex)
            {
                doOnError(ex);
            }

            return ret;
        }
        private bool checkConnection()
        {
            bool ret = false;
            if (_tcp is not null)
            {
                lock (this)
                {
                    try
                    {
                        var s = _tcp.Client;
                        // Poll reports readable both when data is waiting and when the peer has
                        // closed. Readable with nothing available therefore means the printer
                        // closed the connection, and a SocketException also counts as not
                        // connected.
                        ret = !(s.Poll(1, SelectMode.SelectRead) && (s.Available == 0));
                    }
                    catch (SocketException) { }
                }
            }
            return ret;
        }


        private void ReceiveProc(object? stateInfo)
        {
            var tcp = (TcpClient)stateInfo!;
            // Runs until Disconnect or a new Connect sets _tcp to null or to another socket.
            while (_tcp == tcp)
            {
                try
                {
                    if (!checkConnection())
                    {
                        doOnError(new ApplicationException("サーバー側による切断")); // プリンタ側の切断
                        Disconnect();
                        break;
                    }
                    else
                    {
                        if (tcp.Available > 0)
                        {
                            var ns = tcp.GetStream();
                            // Reads exactly the bytes already available, one chunk per pass. If
                            // Read returns fewer, the chunk is neither reported nor analysed.
                            var len = tcp.Available;
                            var dat = new byte[len];
                            var cnt = ns.Read(dat, 0, len);
                            if (cnt == len)
                            {
                                doOnReceive(dat);
                                AnalyzeReceive(dat,cnt);
                            }
                        }
                        Thread.Sleep(50);
                    }
                }
                catch (Exception ex)
                {
                    // 切断済みの古いソケットのエラーは、新しい接続を切らない。
                    if (_tcp == tcp) { doOnError(ex); Disconnect(); }
                    break;
                }
            }
        }

        private class Bytes
        {
            public const byte SOH = 0x01; // /x01
            public const byte STX = 0x02; // /x02
            public const byte ETX = 0x03; // /x03
            public const byte EOT = 0x04; // /x04
            public const byte CR = 0x0D; // /x0D
            public const byte LF = 0x0A; // /x0A
        }

        //
        // 応答
        //  先頭 [SOH][STX]
        //  末尾 [ETX][EOT][CR][LF]
        //  それ以外はエラーとしてログ出力
        //
        private void AnalyzeReceive(byte[] d, int cnt)
        {
            // A reply split across reads is judged one chunk at a time, so either part can be
            // logged as an error. A chunk too short for the head or tail counts as malformed.
            string ret = "";

            // An 8-byte chunk SOH STX x y ETX EOT CR LF passes both checks and is logged at DEBUG.
            // A chunk missing either frame is logged at ERROR but is still stored as the reply.
            bool head = cnt >= 2 && d[0] == Bytes.SOH && d[1] == Bytes.STX;
            bool tail = cnt >= 4 && d[cnt - 4] == Bytes.ETX && d[cnt - 3] == Bytes.EOT && d[cnt - 2] == Bytes.CR && d[cnt - 1] == Bytes.LF;
            bool isER = (!(head & tail));

            using var ms = new MemoryStream();
            // Control bytes become bracketed names written as UTF-8, and every other byte is
            // copied raw. The whole buffer is then decoded with the client's Encoding.
            Action<string> em = (string _s) =>
            {
                var b = Encoding.UTF8.GetBytes(_s);
                ms.Write(b, 0, b.Length);
            };
            for (int i = 0; i < cnt; i++)
            {
                byte b = d[i];
                switch (b)
                {
                    case Bytes.SOH: em("[SOH]"); continue;
                    case Bytes.STX: em("[STX]"); continue;
                    case Bytes.ETX: em("[ETX]"); continue;
                    case Bytes.EOT: em("[EOT]"); continue;
                    case Bytes.CR: em("[CR]"); continue;
                    case Bytes.LF: em("[LF]"); continue;
                    default: ms.WriteByte(b); break;
                }
            }
            ret = Encoding.GetString(ms.ToArray());
            _log.log(isER ? LogLevel.ERROR : LogLevel.DEBUG, ret);

            _rb.set(ret);
            return;
        }

        private ReceiveBuffer _rb = new ReceiveBuffer();
    }
}
