/*
 * Holds the state the whole program shares (the printer client, user data, logger and run-state
 * event) and runs label print jobs and printer resets over that one client. PrintJob connects to
 * the configured address, checks that the status reply shows the printer online, and sends the
 * paper and feed settings. It then registers a format for each enabled text, barcode and other
 * field, and prints the data rows either as one layout per row with a copy count or as one label
 * at a time while stepping the "@特殊" counters. Initialize is expected to run first, because it
 * hooks error logging and debug relays and calls Data.Initialize. Every job raises ChangeState and
 * shows errors on the main form.
 */
using System.Data;
using System.Text;
using EVVIVAN.util;
using EVVIVAN.util.data;
using EVVIVAN.util.logging;
using static EVVIVAN.EcpClient;

namespace EVVIVAN
{
    static class App
    {
        // システムロガー
        public static Logger Logger = Logger.Default;
        // 印刷用TCPクライアント
        public static EcpClient Client => _client;
        /// <summary>
        /// The one connection object reused by every job and reset; each of those connects it at
        /// the start and disconnects it in a finally block.
        /// </summary>
        private static readonly EcpClient _client = new();
        // 多重起動防止
        public static bool initialized = false;
        // ユーザーデータ集合
        public static AppData Data { get; } = new AppData();
        /// <summary>
        /// Relays text from each DebugLogger that Logger.Find returns during Initialize; a logger
        /// registered after that point is not relayed.
        /// </summary>
        public static event EventHandler<string>? OnDebug;
        // コードページ用Shift-JISエンコーディング
        public static Encoding SJIS => ContextApp.SJIS;
        // 稼働状態
        public enum RunState
        {
            /// <summary>
            /// In this class, COMMUNICATING is raised right after connecting, STOP after success
            /// and ERROR on any caught exception; nothing here raises RUN.
            /// </summary>
            STOP,
            RUN,
            COMMUNICATING,
            ERROR,
        };
        // 状態変更イベントデータ
        public class ChangeStateEventArgs : EventArgs
        {
            public RunState State { get; }
            public string Message { get; }
            public ChangeStateEventArgs(RunState state, string message = "")
            {
                State = state;
                Message = message;
            }
        }
        // 状態変更イベント
        public static event EventHandler<ChangeStateEventArgs>? ChangeState;
        /// <summary>
        /// Every call in this class passes Client as the sender.
        /// </summary>
        public static void doChangeState(object? s, ChangeStateEventArgs e)
        {
            ChangeState?.Invoke(s, e);
        }
        // バージョン取得
        public static string ProductVersion
        {
            get
            {
                // Keeps only the text before the first '+', so "1.2.0+abc123" becomes "1.2.0"; a
                // version without '+' is returned whole.
                return Application.ProductVersion.Split('+')[0];
            }
        }
        // 初期化
        public static void Initialize()
        {
            // 初期化済み確認
            if (initialized)
            {
                // A second call returns here, so the error handler and debug relays are not
                // attached twice, which would log each error and relay each debug message twice.
                return;
            }
            // The flag is set before any work is done, so if Data.Initialize throws, a later call
            // still returns at once without retrying.
            initialized = true;
            // 通信エラー処理
            Client.OnError += (s, e) =>
            {
                Logger.error(e);
            };
            // 全体データ
            Data.Initialize();
            // デバッグ用記録処理
            foreach (ILogger logger in Logger.Find(typeof(DebugLogger)))
            {
                ((DebugLogger)logger).OnLogging += (o, data) =>
                {
                    OnDebug?.Invoke(o, data);
                };
            }
            Logger.info("App 初期化完了");
            // 引数処理
            Logger.info("起動時引数処理");
            // Index 0 holds the program itself, which is why the loop starts at 1.
            string[] args = Environment.GetCommandLineArgs();
            List<string> paths = new List<string>();
            for (int i = 1; i < args.Length; i++)
            {
                string arg = args[i];
                Logger.info($"->['{arg}']");
                // Arguments that are not existing files are logged and otherwise ignored.
                if (File.Exists(arg))
                {
                    paths.Add(arg);
                }
            }
            // The first file that ImportPrintData accepts becomes CurrentDataPath and the rest are
            // skipped; if none is accepted, CurrentDataPath is left as it was.
            foreach (string path in paths)
            {
                if (Data.ImportPrintData(path))
                {
                    Data.CurrentDataPath = path;
                    break;
                }
            }
        }

        // エラーメッセージボックス表示用ユーティリティ
        public static void ShowException(Exception ex)
        {
            // A message is shown only when the context is ContextForms with a main form; otherwise
            // nothing is shown. Invoke marshals the box onto the form's UI thread and waits until
            // it is dismissed, so a worker thread that calls this is blocked meanwhile.
            if (ContextApp.Instance is ContextForms ctx && ctx.MainForm != null)
            {
                Form frm = ctx.MainForm;
                Action act = () =>
                {
                    MessageBox.Show(frm, ex.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                };
                if (frm.InvokeRequired)
                {
                    frm.Invoke(act);
                }
                else
                {
                    act();
                }
            }
        }
        /// <summary>
        /// Same display path as ShowException, but for a plain message string.
        /// </summary>
        public static void ShowError(string message)
        {
            if (ContextApp.Instance is ContextForms ctx && ctx.MainForm != null)
            {
                Form frm = ctx.MainForm;
                Action act = () =>
                {
                    MessageBox.Show(frm, message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                };
                if (frm.InvokeRequired)
                {
                    frm.Invoke(act);
                }
                else
                {
                    act();
                }
            }
        }
        // 印刷設定送信
        static void PrintConfig()
        {
            // The config keys must match the stored names exactly as written here, because each
            // value is looked up by that string.
            ConfigTable conf = Data.Config;
            var p = Client.PrintData;
            int h1 = conf.GetInt("PaperH1");
            int w1 = conf.GetInt("PaperW1");
            int h2 = conf.GetInt("PaperH2");
            int w2 = conf.GetInt("PaperW2");
            int senType = conf.GetInt("SenesorType");
            int fcut = conf.GetInt("FeedCut");
            string mode = conf.GetString("FeedType");
            int speed = conf.GetInt("FeedSpeed");
            p.Paper(h1, w1, h2, w2);
            // Only the first character of FeedType is sent; an empty FeedType throws
            // IndexOutOfRangeException, which PrintJob then reports as an error.
            p.Feed(senType, fcut, mode[0], speed);
            // The ApplicationException thrown on a failed send is caught by PrintJob, which shows
            // it without logging it.
            if (!Client.Print())
            {
                throw new ApplicationException("コマンド送信エラー");
            }
        }
        // 印刷フォーマット設定送信
        static (List<DataRow>, List<DataRow>, List<DataRow>) PrintFormat()
        {
            var p = Client.PrintData;
            p.FormatsClear();
            // 文字データ処理
            List<DataRow> chars = new List<DataRow>();
            // Only enabled rows are returned, so the print loops later fill exactly the fields
            // that got a format here; disabled rows get no format and no data.
            foreach (DataRow r in Data.PrintData.Tables["PrintFormat"].Rows)
            {
                if ((bool)r["Enabled"])
                {
                    chars.Add(r);
                    int xn = (int)r["ColumnNo"];
                    int xx = (int)r["X"];
                    int xy = (int)r["Y"];
                    int gw = (int)r["GainW"];
                    int gh = (int)r["GainH"];
                    int gp = (int)r["Pitch"];
                    int dir = (int)r["Direction"];
                    string xf = (string)r["Font"];
                    // CJK selects the outline font, with width and height passed through
                    // Check.MinMax with 20–1500; any other font name selects the bitmap font, with
                    // 1–9.
                    if (xf == "CJK")
                    {
                        gw = Check.MinMax(gw, 20, 1500);
                        gh = Check.MinMax(gh, 20, 1500);
                        p.FormatOutlineFont(xn, xx, xy, gw, gh, 0, xf, 0, gp, dir, 'B');
                    }
                    else
                    {
                        gw = Check.MinMax(gw, 1, 9);
                        gh = Check.MinMax(gh, 1, 9);
                        p.FormatBmpFont(xn, xx, xy, gw, gh, xf, gp, dir, 'B');
                    }
                }
            }
            // バーコードデータ処理
            var bd = Data.PrintData.Tables["PrintBarcord"];
            List<DataRow> bcodes = new List<DataRow>();
            if (bd != null)
            {
                foreach (DataRow r in bd.Rows)
                {
                    if ((bool)r["Enabled"])
                    {
                        bcodes.Add(r);
                        int xn = (int)r["ColumnNo"];
                        int xx = (int)r["X"];
                        int xy = (int)r["Y"];
                        int gw = (int)r["GainW"];
                        int gh = (int)r["GainH"];
                        int gp = (int)r["Pitch"];
                        int dir = (int)r["Direction"];
                        string xt = (string)r["BarcordType"];
                        string o1 = (string)r["Option1"];
                        string o2 = (string)r["Option2"];
                        string o3 = (string)r["Option3"];

			// An enabled row whose type is not T, Q, 3 or B stays in bcodes with no format
			// registered here, yet PrintValues and PrintLoop still send its data.
			switch (xt)
                        {
                            case "T":
                                {
                                    // Char.TryParse succeeds only for a one-character string, so
                                    // an empty or longer Option1 or Option2 falls back to 'M' or
                                    // 'A'.
                                    char type = Char.TryParse(o1, out char c) ? c : 'M';
                                    char isoType = Char.TryParse(o2, out char s) ? s : 'A';
                                    p.FormatQRcode(xn, xx, xy, type, gw, isoType, dir);
                                    continue;
                                }
                            case "Q":
                                {
                                    // Only the gain width is passed for a DataMatrix; height,
                                    // pitch and the options are read but not used.
                                    p.FormatDataMatrix(xn, xx, xy, gw, dir);
                                    continue;
                                }
                            case "3":
                            case "B":
                                {
                                    int gfw = gw;
                                    // Option2 is the integer for ups and Option3 the check
                                    // character for chk.
                                    int fcw = Int32.TryParse(o1, out int n) ? n : -1;
                                    int ups = Int32.TryParse(o2, out int m) ? m : 1;
                                    char chk = Char.TryParse(o3, out char c) ? c : ' ';
                                    gp = Check.Area(gp, 1, 99, 2);
                                    gfw = Check.Area(gfw, 1, 99, 2);
                                    fcw = Check.Area(fcw, 1, 99, Check.Area(gfw * 3, 1, 99, 6));
                                    // A space means no check character, which is sent as an empty
                                    // string; 'T' is sent as "T".
                                    chk = Check.Contains(chk, new char[] { 'T', 'P', 'N' }, ' ');
                                    string chks = chk == ' ' ? "" : new string(chk, 1);
                                    // xt[0] passes '3' or 'B' as the barcode kind.
                                    p.FormatBarcode(xn, xx, xy, xt[0], ups, gfw, fcw, gp, dir, gh, chks);
                                    continue;
                                }
                        }
                    }
                }
            }
            // その他印刷処理
            var ot = Data.PrintData.Tables["PrintOthers"];
            List<DataRow> others = new List<DataRow>();
            foreach (DataRow r in ot.Rows)
            {
                if ((bool)r["Enabled"])
                {
                    others.Add(r);
                    // Adding 90 keeps these field numbers apart from the text and barcode numbers
                    // taken directly from ColumnNo; ColumnNo 2 becomes 92. The print loops add the
                    // same 90 when filling the field.
                    int xn = (int)r["ColumnNo"] + 90;
                    // Every enabled row is returned, but only rows of type "文字" get a format, and
                    // the print loops also fill only those.
                    if ((string)r["OtherType"] == "文字")
                    {
                        int xx = (int)r["X"];
                        int xy = (int)r["Y"];
                        int gw = (int)r["GainW"];
                        int gh = (int)r["GainH"];
                        int gp = (int)r["Pitch"];
                        int dir = (int)r["Direction"];
                        string xt = (string)r["Font"];
                        if (xt == "CJK")
                        {
                            gw = Check.MinMax(gw, 20, 1500);
                            gh = Check.MinMax(gh, 20, 1500);
                            // For these fields the pitch is also bounded, to ±512 for outline
                            // fonts and ±99 for bitmap fonts.
                            gp = Check.MinMax(gp, -512, 512);
                            p.FormatOutlineFont(xn, xx, xy, gw, gh, 0, xt, 0, gp, dir, 'B');
                        }
                        else
                        {
                            gw = Check.MinMax(gw, 1, 9);
                            gh = Check.MinMax(gh, 1, 9);
                            gp = Check.MinMax(gp, -99, 99);
                            p.FormatBmpFont(xn, xx, xy, gw, gh, xt, gp, dir, 'B');
                        }
                    }
                }
            }
            // コマンド送信
            if (!Client.Print())
            {
                throw new ApplicationException("コマンド送信エラー");
            }
            // 戻り値
            return (chars, bcodes, others);
        }
        // 印刷文字変換処理
        static string makePrintString(string key, string list)
        {
            string str = key;
            if (list == "@特殊")
            {
                str = changePrint(key, list);
            }
            else
            {
                str = getPrint(key, list);
            }
            return str;
        }
        /// <summary>
        /// Linear scan of the named table: the first row whose Code equals key supplies its Print
        /// text; when there is no table or no match, the key itself is printed.
        /// </summary>
        static string getPrint(string key, string list)
        {
            string str = key;
            DataTable? table = Data.ComboData.Tables[list];
            if (table != null)
            {
                foreach (DataRow rw in table.Rows)
                {
                    if ((string)rw["Code"] == key)
                    {
                        str = (string)rw["Print"];
                        break;
                    }
                }
            }
            return str;
        }
        // システム値変換処理
        static string changePrint(string key, string list)
        {
            string str = key;
            DataTable? table = Data.ComboData.Tables[list];
            if (table != null)
            {
                foreach (DataRow rw in table.Rows)
                {
                    if ((string)rw["Code"] == key)
                    {
                        int cod = Convert.ToInt32(key);
                        string fmt = (string)rw["Print"];
                        if (cod >= 90 && cod <= 99)
                        {
                            str = DateTime.Today.ToString(fmt);
                            break;
                        }
                        if (cod < 1 || cod > 9)
                        {
                            break;
                        }
                        str = Data.ReadCounter(list + key, 0).ToString(fmt);
                        break;
                    }
                }
            }
            return str;
        }
        // バーコードデータ作成
        static string makeBarcodeData(DataRow r, string[] d)
        {
            string str = "";
            string vm = (string)r["ValueMode"];
            switch (vm)
            {
                case "Code":
                    str = String.Join("", d);
                    break;
                case "Data":
                    str = (string)r["Data"];
                    break;
                default:
                    if (vm[0] == 'x')
                    {
                        for (int i = 1; i < vm.Length; i++)
                        {
                            int n = vm[i] - '1';
                            if (n >= 0 && n < d.Length)
                            {
                                str += d[n];
                            }
                        }
                    }
                    break;
            }
            return str;
        }
        // 全フォーマット取得
        static List<DataRow> getAllFormat()
        {
            // Select() with no filter returns every row, disabled ones included, so counter steps
            // also follow format rows that are not printed.
            return new List<DataRow>(Data.PrintData.Tables["PrintFormat"].Select());
        }
        // 増分コード取得
        static string[] makeCode(List<DataRow> alls, string[] d)
        {
            string[] ret = (string[])d.Clone();
            foreach (DataRow r in alls)
            {
                string lt = (string)r["ListType"];
                if (lt == "@特殊")
                {
                    int cn = (int)r["ColumnNo"];
                    ret[cn - 1] = changePrint(d[cn - 1], lt);
                }
            }
            return ret;
        }
        // 増分コード加算
        static void IncrementCode(List<DataRow> alls, string[] d)
        {
            foreach (DataRow r in alls)
            {
                string lt = (string)r["ListType"];
                if (lt == "@特殊")
                {
                    int cn = (int)r["ColumnNo"];
                    string cd = d[cn - 1];
                    string ct = lt + cd;
                    DataTable? table = Data.ComboData.Tables[lt];
                    if (table != null)
                    {
                        foreach (DataRow rw in table.Rows)
                        {
                            if ((string)rw["Code"] == cd)
                            {
                                // A matched code that is not numeric throws FormatException here.
                                int cod = Convert.ToInt32(cd);
                                if (cod < 1 || cod > 9)
                                {
                                    break;
                                }
                                // Builds 10^cod − 1, the largest value with cod digits: code 3
                                // gives 999 and code 1 gives 9. That limit goes to
                                // IncrementCounter.
                                int mod = 1;
                                for (int i = 0; i < cod; i++)
                                {
                                    mod *= 10;
                                }
                                mod--;
                                Data.IncrementCounter(ct, mod, 0);
                                break;
                            }
                        }
                    }
                }
            }
        }
        // カウンタの更新
        // 連続印刷でバーコードに仮のカウント値を使用するための処理
        static void UpdateCounter(List<DataRow> alls, string[] d, int count)
        {
            // The counter is advanced by count and saved while it holds that value, then set back
            // in memory to where it started, so the labels that follow step it from the start
            // again. With counter 5 and count 3, 8 is saved, and the labels use 5, 6 and 7 before
            // ending at 8.
            foreach (DataRow r in alls)
            {
                string lt = (string)r["ListType"];
                if (lt == "@特殊")
                {
                    int cn = (int)r["ColumnNo"];
                    string cd = d[cn - 1];
                    string ct = lt + cd;
                    DataTable? table = Data.ComboData.Tables[lt];
                    if (table != null)
                    {
                        foreach (DataRow rw in table.Rows)
                        {
                            if ((string)rw["Code"] == cd)
                            {
                                int cod = Convert.ToInt32(cd);
                                if (cod < 1 || cod > 9)
                                {
                                    break;
                                }
                                int mod = 1;
                                for (int i = 0; i < cod; i++)
                                {
                                    mod *= 10;
                                }
                                mod--;
                                int save = Data.ReadCounter(ct, 0);
                                for (int i = 0; i < count; i++)
                                {
                                    Data.IncrementCounter(ct, mod, 0);
                                }
                                Data.SaveCounter();
                                Data.WriteCounter(ct, save);
                                break;
                            }
                        }
                    }
                }
            }
        }
        // 値撃ち印刷
        static void PrintValues(DataRow[] rows, List<DataRow> chars, List<DataRow> barcodes, List<DataRow> others)
        {
            // Mode 0: each data row is drawn once and sent with its Count as Print's first
            // argument. Counters are neither stepped nor saved, and barcodes get the raw codes
            // instead of the converted values that makeCode produces.
            ConfigTable conf = Data.Config;
            int cut = conf.GetInt("PrintCut");
            int senType = conf.GetInt("SenesorType");
            string fmod = conf.GetString("FeedType");
            int ispeed = conf.GetInt("FeedSpeed");
            int paperW = conf.GetInt("PaperW1");
            int paperH = conf.GetInt("PaperH2");
            var p = Client.PrintData;
            foreach (DataRow rw in rows)
            {
                // A DBNull column becomes "" through ToString.
                string[] d = new string[]
                {
                rw["Data1"].ToString()!,
                rw["Data2"].ToString()!,
                rw["Data3"].ToString()!,
                rw["Data4"].ToString()!,
                rw["Data5"].ToString()!,
                rw["Data6"].ToString()!,
                rw["Data7"].ToString()!
                };
                int cnt = (int)rw["Count"];
                Logger.debug($"印刷行 - '{String.Join("", d)}' - {cnt}");
                // The clear area spans PaperW1 by PaperH2 from the origin.
                p.AreaClear(0, 0, paperW, paperH, 'A');
                foreach (DataRow r in chars)
                {
                    int cn = (int)r["ColumnNo"];
                    string cf = (string)r["Font"];
                    // ColumnNo is 1-based into the seven data values, so it must be 1–7.
                    string str = makePrintString(d[cn - 1], (string)r["ListType"]);
                    if (cf == "CJK")
                    {
                        p.PrintOutlineFont(cn, str);
                    }
                    else
                    {
                        p.PrintBmpFont(cn, str);
                    }
                }
                foreach (DataRow r in barcodes)
                {
                    int cn = (int)r["ColumnNo"];
                    string str = makeBarcodeData(r, d);
                    if (!string.IsNullOrEmpty(str))
                    {
                        p.PrintBarcode(cn, str);
                    }
                }
                foreach (DataRow r in others)
                {
                    int cn = (int)r["ColumnNo"] + 90;
                    if ((string)r["OtherType"] == "文字")
                    {
                        string str = makeBarcodeData(r, d);
                        if (!string.IsNullOrEmpty(str))
                        {
                            if ((string)r["Font"] == "CJK")
                            {
                                p.PrintOutlineFont(cn, str);
                            }
                            else
                            {
                                p.PrintBmpFont(cn, str);
                            }
                        }
                    }
                }
                // Unlike PrintLoop, which sends 1 and loops Count times, this passes the row's
                // Count.
                p.Print(cnt, cut, senType, 'C', ispeed);
                // コマンド送信
                if (!Client.Print())
                {
                    throw new ApplicationException("コマンド送信エラー");
                }
            }
        }
        // ステップ印刷
        static void PrintLoop(DataRow[] rows, List<DataRow> chars, List<DataRow> barcodes, List<DataRow> others)
        {
            ConfigTable conf = Data.Config;
            int cut = conf.GetInt("PrintCut");
            int senType = conf.GetInt("SenesorType");
            string fmod = conf.GetString("FeedType");
            int ispeed = conf.GetInt("FeedSpeed");
            int paperW = conf.GetInt("PaperW1");
            int paperH = conf.GetInt("PaperH2");
            var p = Client.PrintData;
            // The list holds every format row, so counter handling does not depend on the enabled
            // text rows.
            var alls = getAllFormat();
            try
            {
                foreach (DataRow rw in rows)
                {
                    int cnt = (int)rw["Count"];
                    string[] d = new string[]
                    {
                    rw["Data1"].ToString()!,
                    rw["Data2"].ToString()!,
                    rw["Data3"].ToString()!,
                    rw["Data4"].ToString()!,
                    rw["Data5"].ToString()!,
                    rw["Data6"].ToString()!,
                    rw["Data7"].ToString()!
                    };
                    // Runs once per data row before that row's labels, advancing the saved counter
                    // by the whole Count ahead of printing.
                    UpdateCounter(alls, d, cnt);
                    for (int i = 0; i < cnt; i++)
                    {
                        p.AreaClear(0, 0, paperW, paperH, 'A');
                        foreach (DataRow r in chars)
                        {
                            int cn = (int)r["ColumnNo"];
                            string cf = (string)r["Font"];
                            // For "@特殊" columns, this text and the ds values below both read the
                            // counter before this label's IncrementCode, so they match.
                            string str = makePrintString(d[cn - 1], (string)r["ListType"]);
                            if (cf == "CJK")
                            {
                                p.PrintOutlineFont(cn, str);
                            }
                            else
                            {
                                p.PrintBmpFont(cn, str);
                            }
                        }
                        // Recomputed for every label, because the counter changes after each one.
                        var ds = makeCode(alls, d);
                        foreach (DataRow r in barcodes)
                        {
                            int cn = (int)r["ColumnNo"];
                            string str = makeBarcodeData(r, ds);
                            if (!string.IsNullOrEmpty(str))
                            {
                                p.PrintBarcode(cn, str);
                            }
                        }
                        foreach (DataRow r in others)
                        {
                            int cn = (int)r["ColumnNo"] + 90;
                            if ((string)r["OtherType"] == "文字")
                            {
                                string str = makeBarcodeData(r, ds);
                                if (!string.IsNullOrEmpty(str))
                                {
                                    if ((string)r["Font"] == "CJK")
                                    {
                                        p.PrintOutlineFont(cn, str);
                                    }
                                    else
                                    {
                                        p.PrintBmpFont(cn, str);
                                    }
                                }
                            }
                        }
                        p.Print(1, cut, senType, 'C', ispeed);
                        // コマンド送信
                        if (!Client.Print())
                        {
                            throw new ApplicationException("コマンド送信エラー");
                        }
                        // Stepped only after a successful send, so a failed label leaves the
                        // counter at the last label that was sent.
                        IncrementCode(alls, d);
                    }
                }
            }
            finally
            {
                // Saves the counter even when a send throws, so steps for labels already sent are
                // kept.
                Data.SaveCounter();
            }
        }
        // ジョブ印刷
        public static void PrintJob(DataRow[] rows)
        {
            Action<RunState> st = (s) => doChangeState(Client, new ChangeStateEventArgs(s));
            try
            {
                // Returning here still runs the finally block, so Disconnect is called without a
                // connection, and no state change is raised.
                if (rows.Length == 0)
                {
                    return;
                }
                Logger.info("印刷ジョブ開始");
                ConfigTable conf = Data.Config;
                string addr = conf.GetString("PrintIP");
                int port = conf.GetInt("PrintPort");
                int mode = conf.GetInt("PrintMode");
                // 接続
                Logger.info($"接続 -> {addr}:{port}");
                Client.Connect(addr, port);
                st(RunState.COMMUNICATING);
                // ステータス確認
                string sta = Client.GetStatus();
                // The reply must be exactly 7 characters with '1' at index 2, and its first two
                // characters must be one of the listed codes; any other reply stops the job before
                // a setting is sent.
                if (sta.Length != 7)
                {
                    throw new InvalidOperationException($"オンライン確認の応答長不良({sta})");
                }
                if (sta[2] != '1')
                {
                    throw new InvalidOperationException($"オンライン確認の応答型不良({sta})");
                }
                string cd = sta.Substring(0, 2);
                bool isON = cd == "00" || cd == "02" || cd == "05";
                isON |= cd == "27" || cd == "29";
                isON |= cd == "40" || cd == "41";
                if (!isON)
                {
                    throw new InvalidOperationException($"オンライン状態ではありません({sta})");
                }
                // 印刷設定
                PrintConfig();
                // フォーマット設定
                var (chars, barcodes, others) = PrintFormat();
                // 印刷
                switch (mode)
                {
                    case 0:
                        PrintValues(rows, chars, barcodes, others);
                        break;
                    default:
                        PrintLoop(rows, chars, barcodes, others);
                        break;
                }
                // 終了
                Logger.info("印刷ジョブ完了");
                st(RunState.STOP);
            }
            catch (ApplicationException ex)
            {
                st(RunState.ERROR);
                ShowException(ex);
            }
            catch (Exception ex)
            {
                st(RunState.ERROR);
                Logger.error(ex);
                ShowException(ex);
            }
            finally
            {
                // Runs after success, after failure and after the empty-row return.
                Client.Disconnect();
            }
        }
        // リセット
        public static void LabelerReset(bool soft = true)
        {
            Action<RunState> st = (s) => doChangeState(Client, new ChangeStateEventArgs(s));
            try
            {
                Logger.info("リセット開始");
                ConfigTable conf = Data.Config;
                string addr = conf.GetString("PrintIP");
                int port = conf.GetInt("PrintPort");
                // 接続
                Logger.info($"接続 -> {addr}:{port}");
                Client.Connect(addr, port);
                st(RunState.COMMUNICATING);
                // リセット送信
                string[] cmds = new string[]
                {
                    (soft ? "WR" : "W@")
                };
                // A soft reset sends "WR" and a hard one "W@"; there is no status check first, and
                // errors follow the same path as in PrintJob.
                Client.Test(cmds);
                Logger.info("リセット完了");
                st(RunState.STOP);
            }
            catch (ApplicationException ex)
            {
                st(RunState.ERROR);
                ShowException(ex);
            }
            catch (Exception ex)
            {
                st(RunState.ERROR);
                Logger.error(ex);
                ShowException(ex);
            }
            finally
            {
                Client.Disconnect();
            }
        }
    }
}
