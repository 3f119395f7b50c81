/*
 * Tests for the rules the jobs rely on and for their failure paths: the combo-file limit, refusing
 * a printer that is not online or not listening, reply framing across reads, one receive loop per
 * client, barcode and text field formatting, counters that wrap, font pitch encoding, import
 * filtering, file drop, config table checks, and the PropFile, CsvFile, Check and Logger helpers.
 * Most tests start from Fixture.Fresh, so files are read and written in a private folder.
 */
using System.Data;
using System.Reflection;
using System.Text;
using EVVIVAN.util;
using EVVIVAN.util.data;
using EVVIVAN.util.file;
using EVVIVAN.util.logging;
using Xunit;

namespace EVVIVAN.Tests
{
    /// <summary>
    /// 仕事が頼る規則と異常系
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void Combo_lists_stop_at_ten_files()
        {
            // Four more CSV files on top of the seven bundled lists still give only ten tables.
            Fixture.Fresh(extraCsv: 4);
            Assert.Equal(10, App.Data.ComboData.Tables.Count);
        }

        /// <summary>
        /// A null Status means WS gets no reply. In each case the test expects only WS to be sent,
        /// the matching message logged once, an ERROR state and a disconnected client.
        /// </summary>
        [Theory]
        [InlineData(null, "応答長不良")]
        [InlineData("0000000", "応答型不良")]
        [InlineData("9910000", "オンライン状態ではありません")]
        public void PrintJob_refuses_a_printer_that_is_not_online(string? status, string message)
        {
            using var printer = new FakePrinter { Status = status };
            Fixture.Fresh(printer);
            Fixture.AddValues(1, "1");
            App.RunState? last = null;
            App.ChangeState += (s, e) => last = e.State;

            App.PrintJob(Fixture.Values);
            printer.WaitClosed();

            Assert.Equal(["WS"], printer.Commands);
            Assert.Equal(App.RunState.ERROR, last);
            Assert.Equal(1, Fixture.Log.Count(message));
            Assert.False(App.Client.IsConnected);
        }

        [Fact]
        public void PrintJob_with_nothing_listening_ends_in_error()
        {
            // Disposing first keeps a port number with nothing listening on it, so the connection
            // fails. There is no WaitClosed because no connection is ever accepted.
            var printer = new FakePrinter();
            printer.Dispose();
            Fixture.Fresh(printer);
            Fixture.AddValues(1, "1");
            App.RunState? last = null;
            App.ChangeState += (s, e) => last = e.State;

            App.PrintJob(Fixture.Values);

            Assert.Equal(App.RunState.ERROR, last);
            Assert.False(App.Client.IsConnected);
        }

        [Fact]
        public void A_reply_split_across_reads_keeps_the_connection()
        {
            using var printer = new FakePrinter { SplitReplies = true };
            Fixture.Fresh(printer);
            var client = App.Client;
            client.Connect("127.0.0.1", printer.Port);
            try
            {
                // GetAnswer gives the first comma-separated field of the reply: MODEL-X from
                // MODEL-X,SN0042.
                Assert.Equal("MODEL-X", client.GetAnswer("IR"));
                // 2バイトだけの末尾が届いても受信ループは続く
                Thread.Sleep(300);
                Assert.True(client.IsConnected);
                Assert.Equal("FW 1.23", client.GetAnswer("WV"));
            }
            finally { client.Disconnect(); }
            // The late CR LF is logged once as an error instead of closing the connection.
            Assert.Equal(1, Fixture.Log.Count("ERROR: [CR][LF]"));
        }

        [Fact]
        public void Reconnecting_while_connected_leaves_one_receive_loop()
        {
            using var printer = new FakePrinter();
            Fixture.Fresh(printer);
            // 受信ループがすぐ動けるだけのスレッドを用意する
            ThreadPool.SetMinThreads(16, 16);
            // After six connects, one fewer pool thread is available, meaning each reconnect
            // replaced the earlier receive loop instead of adding another.
            ThreadPool.GetAvailableThreads(out int before, out _);
            for (int i = 0; i < 6; i++)
            {
                App.Client.Connect("127.0.0.1", printer.Port);
                // 50ms 周期の途中で次の接続をする
                Thread.Sleep(125);
            }
            ThreadPool.GetAvailableThreads(out int after, out _);
            App.Client.Disconnect();

            Assert.Equal(1, before - after);
        }

        [Fact]
        public void Barcodes_and_other_text_follow_their_widths_check_character_and_value_modes()
        {
            using var printer = new FakePrinter();
            Fixture.Fresh(printer);
            Fixture.Row("PrintBarcord", 1)["ValueMode"] = "x319";
            var code39 = Fixture.Row("PrintBarcord", 2);
            // ItemArray sets every column of the row in schema order, replacing the bundled
            // settings for that row.
            code39.ItemArray = [2, true, "3", "Data", 100, 100, 3, 1, 0, 0, "12345", "", "2", "T"];
            var nw7 = Fixture.Row("PrintBarcord", 3);
            nw7.ItemArray = [3, true, "B", "Code", 100, 100, 40, 1, 100, 0, "", "", "", ""];
            var other = Fixture.Row("PrintOthers", 2);
            other["Enabled"] = true;
            other["Data"] = "ABC";
            // One values row, with Data1 to Data3 set to 1, 2 and 01, feeds the fields checked
            // below.
            Fixture.AddValues(1, "1", "2", "01");

            App.PrintJob(Fixture.Values);
            printer.WaitClosed();

            var cmds = printer.Commands;
            // 太さ3 → 太幅9、チェック文字T / 細幅40 → 太幅は既定6、ピッチ範囲外 → 2
            Assert.Contains("XB02;0100,0100,3,2,03,03,09,09,02,0,0001,T", cmds);
            Assert.Contains("XB03;0100,0100,B,1,40,40,06,06,02,0,0001", cmds);
            Assert.Contains("PC092;0030,0400,4,4,j,+01,00,B", cmds);
            // Value commands arrive in this order, with the barcodes before the other-text fields.
            Assert.Equal(["RB01;011", "RB02;12345", "RB03;1201", "RC091;1201", "RC092;ABC"],
                cmds.Where(c => c.StartsWith("RB") || c.StartsWith("RC")));
        }

        [Fact]
        public void Special_codes_print_todays_date_and_counters_that_wrap()
        {
            using var printer = new FakePrinter();
            Fixture.Fresh(printer);
            File.WriteAllText("Temp/PrintCount.tmp", "@特殊3=998\r\n", App.SJIS);
            Fixture.Row("PrintFormat", 7)["Enabled"] = true;
            Fixture.AddValues(1, "", "", "", "", "", "", "90");
            Fixture.AddValues(3, "", "", "", "", "", "", "3");

            App.PrintJob(Fixture.Values);
            printer.WaitClosed();

            string today = DateTime.Today.ToString("yyyy/MM/dd");
            // Data7 of 90 prints today's date. The counter row with count 3 prints 998 and 999,
            // then wraps to 000.
            Assert.Equal([$"RV07;{today}", "RV07;998", "RV07;999", "RV07;000"],
                printer.Commands.Where(c => c.StartsWith("RV07")));
            // 998 plus three labels is 1001, which is stored as 1, so the counter stays within
            // three digits.
            Assert.Equal(["@特殊3=1"], File.ReadAllLines("Temp/PrintCount.tmp", App.SJIS));
        }

        [Fact]
        public void Font_pitch_is_written_as_sign_and_magnitude()
        {
            using var stream = new EcpStream();
            // A pitch of -3 must be written as -03 and a pitch of 3 as +03; the outline form uses
            // three digits, -003.
            stream.FormatBmpFont(1, 0, 0, 1, 1, "i", -3);
            stream.FormatBmpFont(2, 0, 0, 1, 1, "i", 3);
            stream.FormatOutlineFont(3, 0, 0, 20, 20, p: -3);

            // Commands end in LF NUL, so splitting on it leaves each command with its leading ESC.
            var cmds = Encoding.UTF8.GetString(stream.ToArray()).Split(["\n\0"], StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(["\u001bPC001;0000,0000,1,1,i,-03,00,B", "\u001bPC002;0000,0000,1,1,i,+03,00,B",
                "\u001bPV03;0000,0000,0020,0020,0,CJK,0,-003,00,B"], cmds);
        }

        [Fact]
        public void Import_drops_unknown_tables_and_keys_skips_a_malformed_config_and_refuses_other_files()
        {
            Fixture.Fresh();
            // Copy keeps both schema and rows; the extra table, the unknown Bogus key and the
            // changed port test what an import keeps.
            var saved = App.Data.PrintData.Copy();
            saved.Tables.Add("Extra").Columns.Add("A", typeof(string));
            saved.Tables["Extra"]!.Rows.Add("a");
            saved.Tables["Config"]!.Rows.Add("Bogus", "", "String", "x");
            saved.Tables["Config"]!.Rows.Find("PrintPort")!["Value"] = "9300";
            DataSetFile.Save("known.labeldata", saved);
            var bad = new DataSet();
            var config = bad.Tables.Add("Config");
            // An int Key makes this Config malformed, while its PrintValues table is still valid.
            config.Columns.Add("Key", typeof(int));
            config.Columns.Add("Value", typeof(string));
            config.Rows.Add(1, "x");
            var values = App.Data.PrintData.Tables["PrintValues"]!.Clone();
            values.Rows.Add("7", "", "", "", "", "", "", 2);
            bad.Tables.Add(values);
            DataSetFile.Save("bad.labeldata", bad);
            File.WriteAllText("plain.labeldata", "<NewDataSet />");

            // The import keeps the known tables, drops Extra and Bogus with one log line, and
            // takes the saved port.
            Assert.True(App.Data.ImportPrintData("known.labeldata"));
            Assert.Null(App.Data.PrintData.Tables["Extra"]);
            Assert.Null(App.Data.Config["Bogus"]);
            Assert.Equal(9300, App.Data.Config.GetInt("PrintPort"));
            Assert.Equal(1, Fixture.Log.Count("不要な設定行"));

            // The malformed Config is skipped and logged, yet the import succeeds: the port falls
            // back to 9100 and the values row is taken.
            Assert.True(App.Data.ImportPrintData("bad.labeldata"));
            Assert.Equal(1, Fixture.Log.Count("テーブル(Config)の形式不良"));
            Assert.Equal(9100, App.Data.Config.GetInt("PrintPort"));
            Assert.Equal("7", Assert.Single(Fixture.Values)["Data1"]);

            // A file with no known tables is refused.
            Assert.False(App.Data.ImportPrintData("plain.labeldata"));
        }

        [Fact]
        public void A_file_dropped_on_the_main_window_is_imported_and_becomes_the_current_data()
        {
            Fixture.Fresh();
            Fixture.AddValues(5, "9");
            string path = Path.GetFullPath("drop.labeldata");
            App.Data.SavePrintData(path);
            App.Data.Initialize();
            using var form = new MainForm();
            var drop = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { path }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy);

            // OnDragDrop is protected, so it is invoked through reflection to deliver the drop as
            // the window would receive it.
            typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(form, [drop]);

            Assert.Equal("9", Assert.Single(Fixture.Values)["Data1"]);
            Assert.Equal(path, App.Data.CurrentDataPath);
            var grid = (DataGridView)form.Controls.Find("gridPrintValues", true)[0];
            // The same table instance shows that the grids were bound again after the import
            // replaced the tables.
            Assert.Same(App.Data.PrintData.Tables["PrintValues"], grid.DataSource);
            // Sets the shared path back to the Temp data file for later tests.
            App.Data.CurrentDataPath = "./Temp/PrintData.labeldata";
        }

        [Theory]
        [InlineData("no Value column")]
        [InlineData("Key not string")]
        [InlineData("no primary key")]
        [InlineData("primary key on Value")]
        public void ConfigTable_refuses_a_table_without_string_Key_and_Value_keyed_on_Key(string fault)
        {
            var t = new DataTable("Config");
            t.Columns.Add("Key", fault == "Key not string" ? typeof(int) : typeof(string));
            if (fault != "no Value column") { t.Columns.Add("Value", typeof(string)); }
            if (fault != "no primary key") { t.PrimaryKey = [t.Columns[fault == "primary key on Value" ? "Value" : "Key"]!]; }

            // Each case must fail: Key and Value must both exist as strings, and the primary key
            // must be Key.
            Assert.Throws<InvalidDataException>(() => ConfigTable.Parse(t));
        }

        [Fact]
        public void PropFile_keeps_comments_blank_lines_and_order_and_a_shorter_rewrite_leaves_no_old_text()
        {
            Fixture.Fresh();
            File.WriteAllText("p.prop", "# 連番\n\nb=2\na=1\n");
            var prop = new PropFile();
            prop.Load("p.prop");
            // An existing key is rewritten in place and a new key is appended after the last line,
            // keeping the comment and the blank line.
            prop.WriteInt("b", 3);
            prop.WriteString("c", "z");
            prop.Save("p.prop");
            Assert.Equal(["# 連番", "", "b=3", "a=1", "c=z"], File.ReadAllLines("p.prop"));

            var shorter = new PropFile();
            shorter.WriteInt("a", 1);
            shorter.Save("p.prop");
            // Saving fewer lines leaves nothing of the longer previous file behind.
            Assert.Equal("a=1" + Environment.NewLine, File.ReadAllText("p.prop"));

            // 末尾の \ はエスケープされ、次の行と繋がらない
            var slash = new PropFile();
            slash.WriteString("dir", @"C:\Temp\");
            slash.WriteInt("n", 2);
            slash.Save("p.prop");
            var back = new PropFile();
            back.Load("p.prop");
            // The trailing backslash round-trips and does not join the n line onto dir.
            Assert.Equal(@"C:\Temp\", back.ReadString("dir"));
            Assert.Equal(2, back.ReadInt("n"));
        }

        [Fact]
        public void CsvFile_keeps_a_trailing_empty_field_and_skips_the_header()
        {
            Fixture.Fresh();
            File.WriteAllText("c.csv", "Code,Print,Display\r\na,b,\r\nc,d\r\n");

            // ReadAll returns the header too and keeps a trailing empty field, while a short row
            // keeps its own length; fromText drops the first line.
            Assert.Equal([["Code", "Print", "Display"], ["a", "b", ""], ["c", "d"]], CsvFile.ReadAll("c.csv", App.SJIS));
            Assert.Equal([["a", "b"]], CsvFile.fromText("h1,h2\na,b"));
        }

        [Fact]
        public void Check_keeps_values_within_inclusive_bounds()
        {
            // Area returns the value when min <= value <= max, and otherwise returns the default,
            // which is the last argument.
            Assert.Equal(5, Check.Area(5, 1, 5, 0));
            Assert.Equal(0, Check.Area(6, 1, 5, 0));
            Assert.Equal(9, Check.Area(0, 1, 5, 9));
            // MinMax clamps instead: 12 becomes 10 and -3 becomes 0.
            Assert.Equal(10, Check.MinMax(12, 0, 10));
            Assert.Equal(0, Check.MinMax(-3, 0, 10));
            // Contains returns the value if it is in the list, and the default otherwise.
            Assert.Equal(' ', Check.Contains('X', ['T', 'P', 'N'], ' '));
            Assert.Equal('P', Check.Contains('P', ['T', 'P', 'N'], ' '));
        }

        [Fact]
        public void Logger_passes_a_message_only_to_loggers_at_or_below_its_level()
        {
            // A fresh Logger keeps these messages away from Logger.Default and from the fixture's
            // log.
            var logger = new Logger();
            var warn = new ListLogger { Level = LogLevel.WARN };
            logger.Register(warn);

            logger.info("情報");
            logger.warn("警告");
            logger.error(new InvalidOperationException("例外"));

            Assert.Equal(0, warn.Count("情報"));
            Assert.Equal(1, warn.Count(":WARN : 警告"));
            // error reaches a WARN-level logger, so errors rank at or above WARN.
            Assert.Equal(1, warn.Count("例外"));
        }
    }
}
