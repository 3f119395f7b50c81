/*
 * End-to-end tests, each running one user-facing job: building tables at start-up, printing in
 * both print modes against a FakePrinter, saving and reloading print data, the maintenance tab's
 * buttons and log box, and log file rollover. The print tests call App.PrintJob directly and then
 * WaitClosed, so every command has been received before Commands is read.
 */
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using EVVIVAN.util.logging;
using Xunit;

namespace EVVIVAN.Tests
{
    /// <summary>
    /// 1つの仕事に1つのテスト
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void Start_builds_the_print_tables_and_the_combo_lists()
        {
            Fixture.Fresh();
            // Clearing the flag forces a full App.Initialize rather than the data-only reload that
            // Fresh does.
            App.initialized = false;
            App.Initialize();

            string[] tables = [.. App.Data.PrintData.Tables.Cast<DataTable>().Select(t => t.TableName).OrderBy(n => n)];
            Assert.Equal(["Config", "PrintBarcord", "PrintFormat", "PrintOthers", "PrintValues"], tables);
            Assert.Equal(7, App.Data.ComboData.Tables.Count);
            var kind = App.Data.ComboData.Tables["品種"]!;
            Assert.Equal(4, kind.Rows.Count);
            Assert.Equal(["01", "ふじ", "ふじ"], kind.Rows[0].ItemArray);
            Assert.Equal("1号機", App.Data.ComboData.Tables["機械No"]!.Rows[0]["Display"]);
        }

        [Fact]
        public void PrintJob_in_mode_1_prints_one_label_per_count_and_steps_the_counter()
        {
            using var printer = new FakePrinter();
            Fixture.Fresh(printer);
            // Field 7 is printed only when its format row is enabled, and the RV07 assertions
            // depend on it.
            Fixture.Row("PrintFormat", 7)["Enabled"] = true;
            Fixture.AddValues(3, "1", "2", "01", "", "", "", "3");

            App.PrintJob(Fixture.Values);
            printer.WaitClosed();

            var cmds = printer.Commands;
            // WS comes first, so a printer that is not online stops the job before any setup
            // command is sent.
            Assert.Equal(["WS", "D0530,0850,0490,0870", "T20C20", "C"], cmds.Take(4));
            Assert.Contains("PV07;0001,0001,0048,0048,0,CJK,0,+001,00,B", cmds);
            Assert.Contains("XB01;0620,0000,T,M,11,A,0,M2", cmds);
            Assert.Contains("PC091;0570,0240,1,1,i,+01,00,B", cmds);
            // Mode 1 issues one label at a time: a count of 3 gives three XS commands, each with
            // quantity 0001, and the per-label fields are sent again before each one.
            Assert.Equal(3, cmds.Count(c => c == "XS;I,0001,0002C2000"));
            Assert.Equal(3, cmds.Count(c => c == "RV01;No.1"));
            Assert.Contains("RV02;個選", cmds);
            // Data7 of "3" prints a counter that advances by one per label, from 000 to 002, and
            // the next value, 3, is saved under @特殊3 in Temp/PrintCount.tmp.
            Assert.Equal(["RV07;000", "RV07;001", "RV07;002"], cmds.Where(c => c.StartsWith("RV07")));
            Assert.Equal(["RB01;1201000", "RB01;1201001", "RB01;1201002"], cmds.Where(c => c.StartsWith("RB01")));
            Assert.Equal("XS;I,0001,0002C2000", cmds.Last());
            Assert.Equal(["@特殊3=3"], File.ReadAllLines("Temp/PrintCount.tmp", App.SJIS));
        }

        [Fact]
        public void PrintJob_in_mode_0_sends_one_command_per_row_with_its_count()
        {
            using var printer = new FakePrinter();
            Fixture.Fresh(printer);
            App.Data.Config.SetInt("PrintMode", 0);
            Fixture.Row("PrintFormat", 7)["Enabled"] = true;
            Fixture.AddValues(2, "2", "", "", "", "", "", "3");
            Fixture.AddValues(4, "3");

            App.PrintJob(Fixture.Values);
            printer.WaitClosed();

            var cmds = printer.Commands;
            // Mode 0 sends one XS per row, carrying the row's Count as the quantity, so counts 2
            // and 4 become 0002 and 0004.
            Assert.Equal(["XS;I,0002,0002C2000", "XS;I,0004,0002C2000"], cmds.Where(c => c.StartsWith("XS")));
            Assert.Equal(["RV01;No.2", "RV01;No.3"], cmds.Where(c => c.StartsWith("RV01")));
            // The counter prints once, for the first row, and the second row's empty Data7 gives
            // an empty RV07. No counter file is written in this mode.
            Assert.Equal(["RV07;000", "RV07;"], cmds.Where(c => c.StartsWith("RV07")));
            Assert.False(File.Exists("Temp/PrintCount.tmp"));
        }

        [Fact]
        public void Saved_print_data_is_imported_onto_the_defaults_at_the_next_start()
        {
            Fixture.Fresh();
            Fixture.AddValues(5, "1", "2");
            App.Data.Config.SetInt("PrintPort", 9200);
            Fixture.Row("PrintFormat", 3)["X"] = 77;
            App.Data.SavePrintData();

            App.Data.Initialize();

            var row = Assert.Single(Fixture.Values);
            Assert.Equal(["1", "2", "", "", "", "", "", 5], row.ItemArray);
            Assert.Equal(9200, App.Data.Config.GetInt("PrintPort"));
            Assert.Equal("C", App.Data.Config.GetString("FeedType"));
            Assert.Equal(77, Fixture.Row("PrintFormat", 3)["X"]);

            // 読めないファイルなら既定値で起動する
            File.WriteAllText("Temp/PrintData.labeldata", "壊れたファイル");
            // A file that cannot be read as data leaves the five default tables and the default
            // port, 9100.
            App.Data.Initialize();
            Assert.Equal(5, App.Data.PrintData.Tables.Count);
            Assert.Equal(9100, App.Data.Config.GetInt("PrintPort"));
        }

        [Fact]
        public void Tab4_buttons_send_their_commands_and_the_log_box_shows_the_replies()
        {
            using var printer = new FakePrinter();
            Fixture.Fresh(printer);
            using var form = new Form();
            var tab = new Tab4();
            form.Controls.Add(tab);
            tab.Initialize();
            form.Show();
            T Find<T>(string name) where T : Control => (T)tab.Controls.Find(name, true)[0];
            // Each button opens and closes its own connection, so WaitClosed is given the running
            // connection count.
            int connections = 0;
            void Click(string name)
            {
                Find<Button>(name).PerformClick();
                printer.WaitClosed(++connections);
            }

            string extra = string.Concat(Enumerable.Range(2, 6).Select(i => $"\r\nRC00{i};x"));
            // The comment line and the blank line are not sent; the remaining eight lines are
            // RC001 to RC007 and WS.
            Find<TextBox>("txtCommands").Text = "# コメント\r\n\r\nRC001;あ\r\nWS" + extra;
            Click("btnTest1");
            Find<RadioButton>("rbUTF8").Checked = true;
            Click("btnTest1");
            Find<RadioButton>("rbSJIS").Checked = true;
            Click("btnFeedF");
            Click("btnFeedR");
            Click("btnReset");
            Click("btnSerial");
            Click("btnVersion");

            var frames = printer.Frames;
            // The first click sends eight frames, indices 0 to 7, so frame 8 is the first frame of
            // the UTF-8 run.
            Assert.Equal(App.SJIS.GetBytes("RC001;あ"), frames[0]);
            Assert.Equal(Encoding.UTF8.GetBytes("RC001;あ"), frames[8]);
            string[] test = ["RC001;あ", "WS", "RC002;x", "RC003;x", "RC004;x", "RC005;x", "RC006;x", "RC007;x"];
            // The first command is skipped because its Shift-JIS bytes do not read back as the
            // same text under UTF-8.
            Assert.Equal([.. test.Skip(1), .. test, "U1;0530", "U2;0530", "WR", "IR", "WV"], printer.Commands.Skip(1));
            var log = Find<TextBox>("txtLog");
            var end = DateTime.Now.AddSeconds(5);
            while (!log.Text.Contains("[SOH][STX]FW 1.23") && DateTime.Now < end)
            {
                // Replies reach the log box through the UI thread, so window messages are pumped
                // while waiting.
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.Contains("[SOH][STX]MODEL-X,SN0042[ETX][EOT][CR][LF]", log.Text);
            Assert.Contains("[SOH][STX]FW 1.23[ETX][EOT][CR][LF]", log.Text);
            Assert.Contains("EcpStream Command: WR", log.Text);
            // 31行を超えると先頭を捨て、各行は1件のログのまま
            Assert.Equal(31, log.Lines.Length);
            // Every kept line has at most one timestamp, so trimming leaves each log entry on its
            // own line.
            Assert.All(log.Lines, l => Assert.True(Regex.Matches(l, @"\d\d:\d\d:\d\d\.\d:").Count <= 1, l));
        }

        [Fact]
        public void FileLogger_indents_continuation_lines_and_rolls_over()
        {
            string dir = Path.Combine(Path.GetTempPath(), "evvivan-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "app.log");
            var logger = new FileLogger(path);

            logger.Log(LogLevel.INFO, "一行目\n二行目");
            logger.RollOver();
            logger.Log(LogLevel.WARN, "新");
            logger.Dispose();

            // RollOver moved the earlier content to app-001.log, and later writes go to a new
            // app.log.
            var old = File.ReadAllLines(Path.Combine(dir, "app-001.log"));
            Assert.Equal(2, old.Length);
            Assert.EndsWith(":INFO : 一行目", old[0]);
            // The continuation line is indented with spaces up to the column where the message
            // text starts on the first line.
            Assert.Equal(new string(' ', old[0].IndexOf('一')) + "二行目", old[1]);
            Assert.EndsWith(":WARN : 新", Assert.Single(File.ReadAllLines(path)));
        }
    }
}
