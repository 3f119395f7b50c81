/*
 * Shared test setup. Fresh gives each test its own temporary working folder seeded from the
 * bundled Data files, clears App state left by earlier tests and, when given a FakePrinter, points
 * Config at that printer's loopback port. FakePrinter reads ESC…LF NUL frames on a background
 * thread, records each body, answers WS, IR and WV in SOH STX … ETX EOT CR LF framing, and counts
 * closed connections so tests can wait for a job to finish. Parallel runs are off because App and
 * the current directory are process-wide.
 */
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using EVVIVAN.util.logging;
using Xunit;

// App と作業フォルダを共有するので1件ずつ実行する
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EVVIVAN.Tests
{
    /// <summary>
    /// テスト用の作業フォルダとログ
    /// </summary>
    static class Fixture
    {
        /// <summary>
        /// Receives every message from DEBUG up; tests count the lines that contain a phrase after
        /// Fresh has cleared the list.
        /// </summary>
        public static readonly ListLogger Log = new();

        /// <summary>
        /// Logger.Default is process-wide, so these loggers are registered once per test run, not
        /// once per test.
        /// </summary>
        static Fixture()
        {
            Logger.Default.Register(Log);
            Logger.Default.Register(new DebugLogger());
        }

        /// <summary>
        /// 同梱Dataだけを持つ新しい作業フォルダで App を初期化し、Config をプリンタに向ける
        /// </summary>
        public static void Fresh(FakePrinter? printer = null, int extraCsv = 0)
        {
            string dir = Path.Combine(Path.GetTempPath(), "evvivan-tests", Guid.NewGuid().ToString("N"));
            string data = Path.Combine(dir, "Data");
            Directory.CreateDirectory(data);
            foreach (string f in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data")))
            {
                File.Copy(f, Path.Combine(data, Path.GetFileName(f)));
            }
            // Each extra file has a header and one row, so extraCsv adds that many candidate combo
            // lists.
            for (int i = 0; i < extraCsv; i++)
            {
                File.WriteAllText(Path.Combine(data, $"extra{i}.csv"), "Code,Print,Display\r\n1,A,\r\n");
            }
            // From here on, relative paths such as Temp/PrintCount.tmp resolve inside the fresh
            // folder.
            Directory.SetCurrentDirectory(dir);
            // 連番はフォルダごとに読み直す
            typeof(AppData).GetField("_count", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(App.Data, null);
            // 前のテストのフォームが残した購読を外す
            foreach (var (type, target, name) in new (Type, object?, string)[] { (typeof(App), null, "OnDebug"), (typeof(App), null, "ChangeState"), (typeof(AppData), App.Data, "OnLoadPrintData") })
            {
                // Setting an event's backing field to null drops every handler. The App fields are
                // static, so their target is null, while OnLoadPrintData belongs to the App.Data
                // instance.
                type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance)!.SetValue(target, null);
            }
            // Once App has started, only its data is reloaded from the new folder.
            if (App.initialized) { App.Data.Initialize(); } else { App.Initialize(); }
            // Cleared after start-up so that log counts see only the test's own messages.
            Log.Clear();
            if (printer != null)
            {
                var conf = App.Data.Config;
                conf.SetString("PrintIP", "127.0.0.1");
                conf.SetInt("PrintPort", printer.Port);
            }
        }

        public static DataRow AddValues(int count, params string[] data)
        {
            var tbl = App.Data.PrintData.Tables["PrintValues"]!;
            var row = tbl.NewRow();
            // Fills Data1 upward. For AddValues(5, "1", "2"), Data1 is "1", Data2 is "2", Count is
            // 5, and the later Data columns keep their defaults.
            for (int i = 0; i < data.Length; i++) { row[$"Data{i + 1}"] = data[i]; }
            row["Count"] = count;
            tbl.Rows.Add(row);
            return row;
        }

        public static DataRow[] Values => App.Data.PrintData.Tables["PrintValues"]!.Select();

        public static DataRow Row(string table, int columnNo) => App.Data.PrintData.Tables[table]!.Rows.Find(columnNo)!;
    }

    sealed class ListLogger : BaseLogger
    {
        private readonly List<string> _lines = [];
        public override LogLevel Level { get; set; } = LogLevel.DEBUG;
        protected override void Write(string data) { lock (_lines) { _lines.Add(data); } }
        public void Clear() { lock (_lines) { _lines.Clear(); } }
        public int Count(string part) { lock (_lines) { return _lines.Count(l => l.Contains(part)); } }
    }

    /// <summary>
    /// テスト用の偽プリンタ: 受けたコマンドを記録し、WS/IR/WV に枠付きで答える
    /// </summary>
    sealed class FakePrinter : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which is read back through Port.
        /// </summary>
        private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
        private readonly List<byte[]> _frames = [];
        private int _closed;
        /// <summary>WS への応答。null なら答えない</summary>
        public string? Status = "0010000";
        /// <summary>true なら応答の末尾 [CR][LF] を 150ms 遅れて送る</summary>
        public bool SplitReplies;

        public FakePrinter()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        private void Serve()
        {
            // Stopping the listener in Dispose makes AcceptTcpClient throw, and the empty catch
            // then ends the thread.
            try
            {
                while (true)
                {
                    using var client = _listener.AcceptTcpClient();
                    var ns = client.GetStream();
                    var frame = new List<byte>();
                    int b;
                    while ((b = ns.ReadByte()) >= 0)
                    {
                        frame.Add((byte)b);
                        // A frame ends at a NUL preceded by LF. For ESC W S LF NUL (5 bytes), the
                        // body is GetRange(1, 2), which is "WS".
                        if (b != 0 || frame.Count < 2 || frame[frame.Count - 2] != 0x0A) { continue; }
                        var body = frame.GetRange(1, frame.Count - 3).ToArray();
                        frame.Clear();
                        lock (_frames) { _frames.Add(body); }
                        string? reply = Encoding.ASCII.GetString(body) switch
                        {
                            "WS" => Status,
                            "IR" => "MODEL-X,SN0042",
                            "WV" => "FW 1.23",
                            _ => null,
                        };
                        if (reply != null)
                        {
                            byte[] r = [0x01, 0x02, .. Encoding.ASCII.GetBytes(reply), 0x03, 0x04, 0x0D, 0x0A];
                            // With SplitReplies, the trailing CR LF is held back 150 ms so that it
                            // arrives as a separate read.
                            int head = SplitReplies ? r.Length - 2 : r.Length;
                            ns.Write(r, 0, head);
                            if (SplitReplies) { Thread.Sleep(150); ns.Write(r, head, 2); }
                        }
                    }
                    // Reached when the program closes its side of the connection; WaitClosed
                    // compares this running total with n.
                    Interlocked.Increment(ref _closed);
                }
            }
            catch (Exception) { }
        }

        public List<byte[]> Frames { get { lock (_frames) { return [.. _frames]; } } }
        /// <summary>
        /// Bodies sent in Shift-JIS may not decode to the same text here, so such tests compare the
        /// bytes in Frames instead.
        /// </summary>
        public List<string> Commands => Frames.Select(f => Encoding.UTF8.GetString(f)).ToList();

        /// <summary>
        /// n 本目の接続がプログラム側から閉じられるまで待つ
        /// </summary>
        public void WaitClosed(int n = 1)
        {
            var end = DateTime.Now.AddSeconds(5);
            while (Volatile.Read(ref _closed) < n && DateTime.Now < end) { Thread.Sleep(20); }
            Assert.True(_closed >= n, $"接続 {n} が閉じられない");
            // 前の受信ループが終わるのを待つ
            Thread.Sleep(120);
        }

        public void Dispose() => _listener.Stop();
    }
}
