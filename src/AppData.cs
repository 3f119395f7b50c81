/*
 * Holds the application's label data in two DataSets. ComboData gets up to ten code/print/display
 * tables read from CSV files under ./Data. PrintData holds the print layout, barcode, other-item,
 * value and Config tables. Initialize must run first: it imports the default label file into
 * PrintData, or builds the built-in defaults when that file is missing or unreadable. An import
 * rebuilds the defaults, overlays only the tables and Config keys those defaults know, and raises
 * OnLoadPrintData even after a failure. A lazily loaded property file keeps serial counters in
 * memory until SaveCounter writes them back.
 */
using System;
using System.Data;
using System.IO;
using EVVIVAN.util.data;
using EVVIVAN.util.file;
using EVVIVAN.util.logging;
using DataType = EVVIVAN.util.data.ConfigTable.DataType;

namespace EVVIVAN
{
    internal class AppData
    {
        /// <summary>
        /// Static, so every AppData instance shares it; most load and save paths here log their
        /// errors to it instead of throwing to the caller.
        /// </summary>
        public static Logger Logger = Logger.Default;

        /// <summary>
        /// Relative paths resolve against the process's current directory, not the executable's
        /// folder, so both files move if the app is started from elsewhere.
        /// </summary>
        private const string DefaultDataPath = "./Temp/PrintData.labeldata";
        private const string TempCounterPath = "./Temp/PrintCount.tmp";

        /// <summary>
        /// This is the target of the parameterless SavePrintData. It starts at the default label
        /// file and changes only through its setter.
        /// </summary>
        public string CurrentDataPath { get; set; } = DefaultDataPath;
        /// <summary>
        /// Path.GetDirectoryName strips the trailing '.' segment and leaves ./Data, which
        /// GetFullPath then expands against the current directory.
        /// </summary>
        public string DataDir => Path.GetFullPath(Path.GetDirectoryName("./Data/.")!);

        public DataSet ComboData { get; } = new DataSet("Combo");
        public DataSet PrintData { get; } = new DataSet("Print");

        /// <summary>
        /// Null until Counter is first read; after that the same PropFile holds every counter
        /// change until SaveCounter writes it.
        /// </summary>
        private PropFile? _count;
        /// <summary>
        /// Loads the counter file on first use only. A missing file gives an empty set, so every
        /// ReadCounter falls back to its min. A read error is logged and also yields an empty set
        /// rather than failing the caller.
        /// </summary>
        private PropFile Counter
        {
            get
            {
                if (_count is null)
                {
                    try
                    {
                        var ct = new PropFile { Encoding = App.SJIS };
                        if (File.Exists(TempCounterPath))
                        {
                            ct.Load(TempCounterPath);
                        }
                        _count = ct;
                    }
                    catch (Exception ex)
                    {
                        Logger.error($"連番ファイル('{TempCounterPath}')の読込不良");
                        Logger.error(ex);
                        _count = new PropFile { Encoding = App.SJIS };
                    }
                }
                return _count;
            }
        }

        /// <summary>
        /// Parses the Config table anew on each access, so it reflects the current PrintData. It
        /// relies on a table named Config being present, which MakePrintData provides.
        /// </summary>
        public ConfigTable Config => ConfigTable.Parse(PrintData.Tables["Config"]!);

        /// <summary>
        /// Raised after LoadPrintData or ImportPrintData whether or not they succeeded, so
        /// listeners can rebind to PrintData's current tables.
        /// </summary>
        public event EventHandler<DataSet>? OnLoadPrintData;
        private void doOnLoadPrintData()
        {
            OnLoadPrintData?.Invoke(this,PrintData);
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        public void Initialize()
        {
            try
            {
                // Cleared first because a DataSet rejects two tables with the same name, so
                // running Initialize a second time would otherwise fail on the first CSV.
                ComboData.Tables.Clear();
                foreach (var file in Directory.EnumerateFiles("./Data","*.csv"))
                {
                    var tbl = LoadColumnTable(file);
                    ComboData.Tables.Add(tbl);
                    // Which ten files are kept depends on the order Directory.EnumerateFiles
                    // returns them, and that order is not guaranteed to be sorted.
                    if (ComboData.Tables.Count >= 10) { break; } // ファイル数が多い場合はとりあえず10個にする。
                }
                string defFile = DefaultDataPath;
                if (File.Exists(defFile))
                {
                    // If a default file exists but fails to import, PrintData is left at the
                    // built-in defaults; nothing is written back to disk here.
                    if (!LoadDefaultPrintData()) { MakePrintData(); } // 読込不良は既定値で起動
                }
                else
                {
                    // Creates the Temp folder so that later saves to the default data and counter
                    // paths have a directory to write into.
                    _ = Directory.CreateDirectory(Path.GetDirectoryName(defFile)!);
                    MakePrintData();
                }

                Logger.info("設定読込完了");
            }
            catch (Exception ex) { Logger.error(ex); }
        }

        /// <summary>
        /// 印刷設定保存
        /// </summary>
        public void SavePrintData()
        {
            SavePrintData(CurrentDataPath);
        }

        /// <summary>
        /// Failures are logged and swallowed, so a caller cannot tell from this method whether the
        /// file was written.
        /// </summary>
        public void SavePrintData(string path)
        {
            try
            {
                DataSetFile.Save(path, PrintData);
                Logger.info($"'{path}' ファイルへ設定保存完了");
            }
            catch (Exception ex)
            {
                Logger.error($"'{path}' ファイルへの設定保存不良");
                Logger.error(ex);
            }
        }

        /// <summary>
        /// Csvファイルを読み込んで指定データを作成
        /// </summary>
        /// <param name="path"></param>
        private DataTable LoadColumnTable(string path)
        {
            var tbl = new DataTable(Path.GetFileNameWithoutExtension(path));
            tbl.Columns.Add("Code", typeof(string));
            tbl.Columns.Add("Print",typeof(string));
            tbl.Columns.Add("Display", typeof(string));
            try
            {
                if (File.Exists(path))
                {
                    var data = CsvFile.ReadAll(path, App.SJIS);
                    // The first CSV row is treated as a header and dropped. An empty file makes
                    // RemoveAt throw; the catch below logs it and an empty table is returned.
                    data.RemoveAt(0);
                    foreach (var cols in data)
                    {
                        // Rows with fewer than three fields are skipped silently, and any fields
                        // beyond the third are ignored.
                        if (cols.Length >= 3)
                        {
                            string  code = cols[0];        // データ・コード
                            string  prt = cols[1];         // 印字データ
                            // Only the display text is trimmed, and only at its end. For the row
                            // '01,A,  ' the display becomes empty and then falls back to the print
                            // text 'A'.
                            string disp = cols[2].TrimEnd();        // 表示データ
                            if (disp == "") { disp = prt; }
                            tbl.Rows.Add(
                                code, prt, disp);
                        }
                    }
                }
            }
            catch(Exception ex) { Logger.error(ex); }
            // Marks the loaded rows as unchanged, so change tracking only sees edits made after
            // loading.
            tbl.AcceptChanges();
            return tbl;
        }

        /// <summary>
        /// PrintFormat テーブル項目作成
        /// </summary>
        /// <returns></returns>
        private DataTable MakePrintFormat()
        {
            var tbl = new DataTable("PrintFormat");
            tbl.Columns.Add("ColumnNo", typeof(int));
            tbl.Columns.Add("Enabled",  typeof(bool));
            tbl.Columns.Add("Editing",  typeof(bool));
            tbl.Columns.Add("Title",    typeof(string));
            tbl.Columns.Add("ColumnWeight", typeof(int));
            tbl.Columns.Add("ListType", typeof(string));
            tbl.Columns.Add("X",        typeof(int));
            tbl.Columns.Add("Y",        typeof(int));
            tbl.Columns.Add("GainW",    typeof(int));
            tbl.Columns.Add("GainH",    typeof(int));
            tbl.Columns.Add("Pitch",    typeof(int));
            tbl.Columns.Add("Direction",typeof(int));
            tbl.Columns.Add("Font",     typeof(string));

            // ColumnNo is the key DataTable.Merge uses during import. Saved rows replace default
            // rows with the same number, and rows with new numbers are added.
            tbl.PrimaryKey = [tbl.Columns["ColumnNo"]!];

            tbl.Rows.Add( 1, true,  true,"機械No", 200, "機械No",   30, 240, 48, 48, 1, 0, "CJK");
            tbl.Rows.Add( 2, true,  true,"共撰" , 200, "共撰",     180, 240, 48, 48, 1, 0, "CJK");
            tbl.Rows.Add( 3, true,  true,"品種" , 200, "品種",      30,  84, 80, 96, 1, 0, "CJK");
            tbl.Rows.Add( 4, true,  true,"等級" , 200, "等級",      30, 400,140,160, 1, 0, "CJK");
            tbl.Rows.Add( 5, true,  true,"階級" , 200, "階級",     460, 400,140,160, 1, 0, "CJK");
            tbl.Rows.Add( 6, true,  true,"荷姿" , 200, "荷姿",     126, 164, 70, 70, 1, 0, "CJK");
            tbl.Rows.Add( 7, false,  false,"予備", 200, "@特殊",     1,   1, 48, 48, 1, 0, "CJK");
   
            tbl.AcceptChanges();
            return tbl;
        }

        /// <summary>
        /// PrintBarcord テーブル項目作成
        /// </summary>
        /// <returns></returns>
        private DataTable MakePrintBarcord()
        {
            var tbl = new DataTable("PrintBarcord");
            tbl.Columns.Add("ColumnNo", typeof(int));
            tbl.Columns.Add("Enabled",  typeof(bool));
            tbl.Columns.Add("BarcordType", typeof(string));
            tbl.Columns.Add("ValueMode",typeof(string));
            tbl.Columns.Add("X",        typeof(int));
            tbl.Columns.Add("Y",        typeof(int));
            tbl.Columns.Add("GainW",    typeof(int));
            tbl.Columns.Add("GainH",    typeof(int));
            tbl.Columns.Add("Pitch",    typeof(int));
            tbl.Columns.Add("Direction",typeof(int));
            tbl.Columns.Add("Data",     typeof(string));
            tbl.Columns.Add("Option1",  typeof(string));
            tbl.Columns.Add("Option2",  typeof(string));
            tbl.Columns.Add("Option3",  typeof(string));

            // Keyed by ColumnNo so the import merge matches rows the same way as for PrintFormat.
            tbl.PrimaryKey = [tbl.Columns["ColumnNo"]!];

            // Only the first barcode slot starts enabled; rows 2 and 3 are disabled with
            // placeholder positions.
            tbl.Rows.Add(1, true, "T", "x1234567", 620, 0, 11, 1, 1, 0, "", "", "", "");
            tbl.Rows.Add(2, false, "T", "Data", 100, 100, 1, 1, 1, 0, "", "", "", "");
            tbl.Rows.Add(3, false, "T", "Data", 100, 100, 1, 1, 1, 0, "", "", "", "");
            tbl.AcceptChanges();
            return tbl;
        }

        /// <summary>
        /// PrintOthers テーブル項目作成
        /// </summary>
        /// <returns></returns>
        private DataTable MakePrintOthers()
        {
            var tbl = new DataTable("PrintOthers");
            tbl.Columns.Add("ColumnNo", typeof(int));
            tbl.Columns.Add("Enabled", typeof(bool));
            tbl.Columns.Add("OtherType", typeof(string));
            tbl.Columns.Add("ValueMode", typeof(string));
            tbl.Columns.Add("X", typeof(int));
            tbl.Columns.Add("Y", typeof(int));
            tbl.Columns.Add("GainW", typeof(int));
            tbl.Columns.Add("GainH", typeof(int));
            tbl.Columns.Add("Pitch", typeof(int));
            tbl.Columns.Add("Direction", typeof(int));
            tbl.Columns.Add("Font", typeof(string));
            tbl.Columns.Add("Data", typeof(string));
            tbl.Columns.Add("Option1", typeof(string));
            tbl.Columns.Add("Option2", typeof(string));
            tbl.Columns.Add("Option3", typeof(string));

            tbl.PrimaryKey = [tbl.Columns["ColumnNo"]!];

            tbl.Rows.Add(1, true, "文字", "x1234567", 570, 240, 1, 1, 1, 0, "i", "", "", "", "");
            tbl.Rows.Add(2, false, "文字", "Data", 30, 400, 4, 4, 1, 0, "j", "", "", "", "");
            tbl.Rows.Add(3, false, "文字", "Data", 30, 400, 4, 4, 1, 0, "j", "", "", "", "");
            tbl.AcceptChanges();
            return tbl;
        }

        /// <summary>
        /// PrintValues テーブル項目作成
        /// </summary>
        /// <returns></returns>
        private DataTable MakePrintValues()
        {
            var tbl = new DataTable("PrintValues");
            // Every data column defaults to an empty string and Count defaults to 0, so a row
            // added without values holds no DBNull. No rows and no primary key are created, so an
            // import's Merge simply appends the saved rows.
            tbl.Columns.Add("Data1", typeof(string)).DefaultValue = "";
            tbl.Columns.Add("Data2", typeof(string)).DefaultValue = "";
            tbl.Columns.Add("Data3", typeof(string)).DefaultValue = "";
            tbl.Columns.Add("Data4", typeof(string)).DefaultValue = "";
            tbl.Columns.Add("Data5", typeof(string)).DefaultValue = "";
            tbl.Columns.Add("Data6", typeof(string)).DefaultValue = "";
            tbl.Columns.Add("Data7", typeof(string)).DefaultValue = "";
            tbl.Columns.Add("Count", typeof(int)).DefaultValue = 0;

            tbl.AcceptChanges();
            return tbl;
        }

        /// <summary>
        /// Config テーブル作成
        /// </summary>
        /// <returns></returns>
        private DataTable MakeConfig()
        {
            // Builds a key/label/type/default-value table through ConfigTable; paper sizes are in
            // 0.1 mm units, as their labels state.
            var tbl = ConfigTable.Make("Config");

            tbl.Add("PrintIP",    "ラベラーIP",   DataType.String, "192.168.10.20");
            tbl.Add("PrintPort",  "ラベラーPort", DataType.Int,   "9100");
            tbl.Add("PaperH1",    "用紙ピッチ(0.1mm)",DataType.Int,   "530");
            tbl.Add("PaperW1",    "有効印字幅(0.1mm)",DataType.Int,   "850");
            tbl.Add("PaperH2",    "有効印字長(0.1mm)",DataType.Int,   "490");
            tbl.Add("PaperW2",    "用紙幅    (0.1mm)",DataType.Int,   "870");
            tbl.Add("SenesorType","先頭センサ種別", DataType.Int, "2");
            tbl.Add("FeedCut",    "用紙送りカット", DataType.Int, "0");
            tbl.Add("FeedType",   "用紙送り動作", DataType.String, "C");
            tbl.Add("FeedSpeed",  "用紙送り速度", DataType.Int, "2");
            tbl.Add("PrintCut",   "発行時カット間隔", DataType.Int, "0");
            tbl.Add("PrintMode",  "印刷モード", DataType.Int, "1");
            // Records the allowed range for each numeric setting in the same units. For example,
            // PaperW1 from 100 to 1120 means 10 mm to 112 mm.
            tbl.SetMinMax("PrintPort", 1, 65535);
            tbl.SetMinMax("PaperH1", 100, 9999);
            tbl.SetMinMax("PaperW1", 100, 1120);
            tbl.SetMinMax("PaperH2", 60, 9979);
            tbl.SetMinMax("PaperW2", 300, 1120);
            tbl.SetMinMax("PrintCut", 0, 100);
            tbl.SetToolTip("PrintIP","ラベラーは IPv4 です");
            tbl.SetToolTip("PrintPort", "Raw 印刷ポートを使うためデフォルトは 9100");
            tbl.SetToolTip("PaperH1", "ロール紙の1印刷毎の送り量\n10 = 1mm");
            tbl.SetToolTip("PaperW1", "ラベルの横幅\n10 = 1mm");
            tbl.SetToolTip("PaperH2", "ラベルの縦幅\n10 = 1mm\n但し、原点補正に数値調整");
            tbl.SetToolTip("PaperW2", "ロール紙の横幅\n10 = 1mm");
            tbl.SetToolTip("SenesorType", "先頭検出用のセンサ種類を指定");
            tbl.SetToolTip("FeedCut", "フィード時のカット指定");
            tbl.SetToolTip("FeedType", "フィード時動作の指定");
            tbl.SetToolTip("PrintCut", "発行時印刷枚数による自動カット\n 0 = 連続発行");
            // Each list entry is 'value:label', and the part before the colon matches the stored
            // defaults. For example, the SenesorType default 2 is the third entry.
            tbl.SetValueList("SenesorType", ["0:無し","1:反射","2:透過(通常)","3:透過","4:反射(手動)"]);
            tbl.SetValueList("FeedCut",["0:無","1:有"]);
            tbl.SetValueList("FeedType", ["C:連続(orカット)", "D:剥離", "E:剥離(センサ無視)"]);
            tbl.SetValueList("FeedSpeed", ["2:通常","4:倍速", "6:最速", "8:特別"]);
            tbl.SetValueList("PrintMode", ["0:旧式", "1:１枚毎"]);
            tbl.AcceptChanges();
            // The underlying DataTable is returned so it can sit in PrintData beside the other
            // tables.
            return tbl.Source;
        }

        /// <summary>
        /// 印刷設定作成
        /// </summary>
        private void MakePrintData()
        {
            // Clearing first lets this rebuild PrintData repeatedly. Tables are added in a fixed
            // order: format, barcode, others, values, Config.
            PrintData.Tables.Clear();

            var tbl = MakePrintFormat();
            PrintData.Tables.Add(tbl);
            tbl = MakePrintBarcord();
            PrintData.Tables.Add(tbl);
            tbl = MakePrintOthers();
            PrintData.Tables.Add(tbl);
            tbl = MakePrintValues();
            PrintData.Tables.Add(tbl);
            tbl = MakeConfig();
            PrintData.Tables.Add(tbl);
        }

        /// <summary>
        /// デフォルトの入力データファイル名を指定してロード
        /// </summary>
        public bool LoadDefaultPrintData()
        {
            // Uses import rather than a plain load, so a partial or older default file is laid
            // over the current defaults.
            return ImportPrintData(DefaultDataPath);
        }

        /// <summary>
        /// 指定のファイル名の入力データファイルをロード(XML形式)
        /// </summary>
        public bool LoadPrintData(string path)
        {
            // Unlike ImportPrintData, this does not clear or rebuild PrintData first, so the
            // result depends on what DataSetFile.Load does with the tables already there.
            var ret = false;
            try
            {
                DataSetFile.Load(path, PrintData);
                ret = true;
            }
            catch (Exception ex)
            {
                Logger.error(ex);
            }
            finally
            {
                doOnLoadPrintData(); // 完全成功出来なくてもとりあえず通知する。
            }
            return ret;
        }


        /// <summary>
        /// 指定のファイル名の入力データファイルをロード(XML形式)
        /// </summary>
        public bool ImportPrintData(string path)
        {
            var ret = false;
            try
            {
                Logger.info($"PrintData データインポート開始({Path.GetFileName(path)})");
                // The file is read into a separate DataSet first. PrintData is rebuilt only when
                // that read returns a non-null set; otherwise it is left as it was and false is
                // returned.
                var impd = DataSetFile.Load(path);
                if (impd is not null)
                {
                    // Resets PrintData to the built-in defaults, so anything missing from the file
                    // keeps its default and anything the defaults lack is dropped.
                    MakePrintData();
                    // ロードした要素で同じ名前のテーブルを抽出
                    foreach (DataTable itbl in impd.Tables)
                    {
                        var itblName = itbl.TableName;
                        var tbl = PrintData.Tables[itblName];
                        if (tbl is not null)
                        {
                            // Config rows are matched one by one on Key and only their Value is
                            // copied, so labels, types, ranges and value lists come from
                            // MakeConfig, not from the file.
                            if (itblName == "Config")
                            {
                                // config はプロパティ形式になっているのでで特別処理。
                                try
                                {
                                    // Throws when the format is bad. The warning is then logged
                                    // and the table is skipped.
                                    ConfigTable.Importable(itbl); // インポート可能なコンフィグかの確認。フォーマット不良の場合はExceptionが飛ぶ。
                                    foreach (DataRow row in itbl.Rows)
                                    {
                                        var key = (string)row["Key"];
                                        var tc = tbl.Rows.Find(key);
                                        if (tc is not null) { tc["Value"] = row["Value"]; }
                                        else
                                        {
                                            Logger.warn($"不要な設定行('{itblName}':'{row["Value"]}')が破棄されます。");
                                        }
                                    }
                                }
                                catch
                                {
                                    Logger.warn($"テーブル({itblName})の形式不良");
                                }
                            }
                            else
                            {
                                // Merge matches on the primary key where one exists. A saved
                                // PrintFormat row with ColumnNo 3 overwrites default row 3, while
                                // a saved row 8 is added as a new row.
                                tbl.Merge(itbl);
                            }
                        }
                        else
                        {
                            Logger.warn($"不要なテーブル({itblName})が破棄されます。");
                        }
                    }
                    Logger.debug("PrintData データインポート成功");
                    // True means the file was read, though individual tables or Config rows may
                    // still have been discarded with the warnings above.
                    ret = true;
                }
            }
            catch (Exception ex)
            {
                Logger.error(ex);
            }
            finally
            {
                doOnLoadPrintData(); // 完全成功出来なくてもとりあえず通知する。
            }
            return ret;
        }
        //========= 連続印字情報ファイル操作
        /// <summary>
        /// 連番を読み込む
        /// </summary>
        /// <param name="key"></param>
        /// <param name="min"></param>
        /// <returns></returns>
        public int ReadCounter(string key, int min = 0)
        {
            // Reading through Counter means the first call of any counter method also loads the
            // counter file.
            var pf = Counter;
            // A key that has never been written returns min instead of throwing.
            if (!pf.ContainsKey(key)) { return min; }
            return pf.ReadInt(key);
        }

        /// <summary>
        /// 連番カウンタをメモリ上で増加
        /// </summary>
        /// <param name="key"></param>
        /// <param name="max"></param>
        public void IncrementCounter(string key, int max, int min = 0)
        {
            var pf = Counter;
            // Calls ReadCounter with its default min of 0, so a missing key becomes 1. With max
            // 999, a stored 999 becomes 1000, exceeds max and wraps to min.
            var count = ReadCounter(key) + 1;
            if (count > max) { count = min; }
            // Only the in-memory copy changes; SaveCounter must be called to persist it.
            pf.WriteInt(key, count);
        }

        public void SaveCounter()
        {
            // Writes every counter held in memory to the temp file. Unlike the other save paths,
            // exceptions here are not caught and reach the caller.
            Counter.Save(TempCounterPath);
        }

        /// <summary>
        /// 連番カウンタをメモリ上への保存
        /// </summary>
        /// <param name="key"></param>
        /// <param name="count"></param>
        public void WriteCounter(string key, int count)
        {
            // Overwrites the stored value with no range check, in memory only.
            Counter.WriteInt(key, count);
        }
    }
}
