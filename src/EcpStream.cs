/*
 * Builds printer command bytes in memory. Each Command call encodes one text command and writes it
 * between a fixed leading byte and two fixed trailing bytes, so one stream can hold many commands
 * back to back until ToArray takes them. The typed helpers only format their arguments into
 * fixed-width fields and pass the text to Command. DefaultEncoding is static and shared by every
 * stream; the outline-font commands use UTF-8 instead.
 */
using System.IO;
using System.Text;
using EVVIVAN.util.logging;

namespace EVVIVAN
{
    /// <summary>
    /// Callers holding this interface get its own default argument values, and these differ for
    /// FormatBarcode: the interface defaults LL, hh and ii to 4, while EcpStream defaults them to
    /// 6.
    /// </summary>
    internal interface IEcpStream
    {
        void Command(string cmd);
        void Command(string cmd, Encoding enc);
        void ResetStream();

        //
        // 用紙送り
        //   direction: 1 前方
        //              2 後方
        //   mm: 送る量
        //
        void Move(int direction, int mm);

        //
        // 有効幅    100〜1120
        // 用紙縦送り 100〜9999(0.1mm精度)
        // ラベル幅  10〜X
        // ラベル送り 60 〜1998-YYYY(0.1mm精度)
        //
        void Paper(int h1, int w1, int h2, int w2);

        //
        // センサ種別 0:なし(送りだけ)
        //            1:反射, 2:透過, 3:透過2, 4:反射2(ユーザ指定)
        // 剥離指定   0:無し
        //            1:有り
        // 動作     'C'(連続)
        //          'D'(剥離)
        //          'E' 剥離(センサ無視)
        // 送り速度  2:通常, 4:倍速(デフォルト), 6:最速, 8:特別
        //
        void Feed(int sensor =2,int cut = 0,char feed ='C',int speed=4,int rebon=0);


        //
        // とりあえず全フォーマットをクリア
        //
        void FormatsClear();

        //
        // フォーマット定義クリア
        //
        void AreaClear(int x1, int y1, int x2, int y2,char mode ='A');

        //
        // 画面標準フォント(位置合わせ用)
        // ff     フォント種類
        // p      フォントピッチ
        //
        void FormatBmpFont(int no, int x, int y, int w, int h, string ff, int p = 0, int dir=0, char deco = 'B');

        //
        // 外字フォント
        // o      フォントオフセット番号
        // ff     フォント種類
        // drv    ドライバ種類
        // p      フォントピッチ
        //
        void FormatOutlineFont(int no, int x, int y, int w, int h, int o = 0, string ff= "CJK",int drv = 0, int p = 0, int dir = 0, char deco = 'B');


        //
        // bmp外字を画面フォントで印刷
        //
        void PrintBmpFont(int no, string data);


        //
        // 外字のアウトラインフォントで印刷
        //
        void PrintOutlineFont(int no, string data);

        //
        // バーコード
        //
        void FormatBarcode(int no, int x, int y, char d = '3', int e = 1, int SS = 2, int LL = 4, int jj = 2, int dir = 0, int llll = 100, string r = "");

        //
        // バーコード
        //
        void FormatBarcode(int no, int x, int y, char d = '3', int e = 1, int ff = 2, int gg = 2, int hh = 4, int ii = 4, int jj = 2, int dir = 0, int llll= 100, string r = "");

        //
        // 二次元コードの定義  DataMatrix
        //
        void FormatDataMatrix(int no, int x, int y, int size = 2, int dir = 0);

        //
        // 二次元コードの定義  DataMatrix
        //
        void FormatDataMatrix(int no, int x, int y, int ee = 20, int size = 2, int gg = 1, int dir = 0);

        //
        // 二次元コードの定義  QRコード
        //
        void FormatQRcode(int no, int x, int y, char level = 'M', int size = 2, char mode = 'A', int dir = 0);
        void PrintBarcode(int no, string data);

        //
        // ラベル発行コマンド
        //  count 印刷枚数
        //  cut:  カット間隔
        //  sensor: センサ種別
        //
        void Print(int count, int cut = 0, int sensor = 2, char mode ='C', int speed = 4, int rebon = 0);
    }
    internal class EcpStream:MemoryStream, IEcpStream
    {
        protected Logger Log = Logger.Default;

        public void Command(string cmd)
        {
            Command(cmd, DefaultEncoding);

        }

        /// <summary>
        /// Writes one command as the leading byte, then the encoded text byte by byte, then the two
        /// trailing bytes.
        /// </summary>
        public void Command(string cmd, Encoding enc)
        {
            var scmd = enc.GetBytes(cmd);
            WriteByte(0x1B);
            foreach (var b in scmd) { WriteByte(b); }
            WriteByte(0x0A);
            WriteByte(0x00);
            Log.debug($"EcpStream Command: {cmd}");
        }

        /// <summary>
        /// SetLength(0) also moves Position back to 0, so the next command is written from the
        /// start.
        /// </summary>
        public void ResetStream() { SetLength(0); }

        public void Move(int direction, int mm)
        {
            // Fields are zero-padded, so Move(1, 30) gives 'U1;0030'.
            Command($@"U{direction};{mm:0000}");
        }

        public void Paper(int h1, int w1, int h2, int w2)
        {
            // With the Config defaults, Paper(530, 850, 490, 870) gives 'D0530,0850,0490,0870'.
            Command($@"D{h1:0000},{w1:0000},{h2:0000},{w2:0000}");
        }

        public void Feed(int sensor = 2, int cut = 0, char feed = 'C', int speed = 4, int rebon = 0)
        {
            // All five fields are written as single characters with no separators, so the defaults
            // give 'T20C40'.
            Command($@"T{sensor:0}{cut:0}{feed}{speed:0}{rebon:0}");
        }

        public void FormatsClear()
        {
            Command($@"C");
        }

        public void AreaClear(int x1, int y1, int x2, int y2, char mode = 'A')
        {
            Command($@"XR;{x1:0000},{y1:0000},{x2:0000},{y2:0000},{mode}");
        }

        public void FormatBmpFont(int no,int x, int y, int w, int h, string ff, int p = 0, int dir=0, char deco = 'B')
        {
            // The pitch sign is '-' for values of 0 or below, followed by the magnitude, so -3
            // becomes "-03".
            Command($"PC{no:000};{x:0000},{y:0000},{w:0},{h:0},{ff},{(p<=0?'-':'+')}{Math.Abs(p):00},{dir:00},{deco}");
        }

        public void PrintBmpFont(int no, string data)
        {
            Command($@"RC{no:000};{data}");
        }

        public void FormatOutlineFont(int no, int x, int y, int w, int h, int o = 0, string ff = "CJK",int drv = 0,int p = 0, int dir = 0, char deco = 'B')
        {
            // Uses the same pitch sign rule as the bitmap font but with three digits, so p = 0
            // becomes '-000'. It is always sent as UTF-8, whatever DefaultEncoding is.
            Command($"PV{no:00};{x:0000},{y:0000},{w:0000},{h:0000},{o:0},{ff},{drv:0},{(p <= 0 ? '-' : '+')}{Math.Abs(p):000},{dir:00},{deco}", Encoding.UTF8);
        }

        public void PrintOutlineFont(int no, string data)
        {
            Command($@"RV{no:00};{data}", Encoding.UTF8);
        }

        public void FormatBarcode(int no, int x, int y, char d = '3', int e = 1, int SS = 2, int LL = 6, int jj = 2, int dir = 0, int llll = 100, string r = "")
        {
            // Copies SS into both ff and gg and LL into both hh and ii, so SS 2 and LL 6 give the
            // fields 02,02,06,06.
            FormatBarcode(no, x, y, d, e, SS, SS, LL, LL, jj, dir, llll, r);
        }

        public void FormatBarcode(int no, int x, int y, char d = '3', int e = 1, int ff = 2, int gg = 2, int hh = 6, int ii = 6, int jj = 2, int dir = 0, int llll = 100, string r = "")
        {
            // The r field and its leading comma are appended only when r is non-empty.
            Command($@"XB{no:00};{x:0000},{y:0000},{d},{e:0},{ff:00},{gg:00},{hh:00},{ii:00},{jj:00},{dir:0},{llll:0000}{(r != "" ? ","+r : "")}");
        }

        public void FormatDataMatrix(int no, int x, int y, int size = 2, int dir = 0)
        {
            // Fills in fixed ee and gg values and passes size and dir through.
            FormatDataMatrix(no, x, y, 20, size, 11, dir);
        }

        public void FormatDataMatrix(int no, int x, int y, int ee = 20, int size = 2, int gg = 1, int dir = 0)
        {
            // DataMatrix, QR and linear barcodes all use the XB prefix and differ in the field
            // after the coordinates: Q here, T for QR, and d for barcodes.
            Command($@"XB{no:00};{x:0000},{y:0000},Q,{ee:00},{size:00},{gg:00},{dir:0}");
        }

        public void FormatQRcode(int no, int x, int y, char level = 'M', int size = 2, char mode = 'A', int dir = 0)
        {
            Command($@"XB{no:00};{x:0000},{y:0000},T,{level},{size:00},{mode},{dir:0},M2");
        }

        public void PrintBarcode(int no, string data)
        {
            Command($@"RB{no:00};{data}");
        }

        public void Print(int count, int cut = 0, int sensor = 2, char mode = 'C', int speed = 4, int rebon =0)
        {
            // With defaults, Print(1) gives 'XS;I,0001,0002C4000': the count, then cut, sensor,
            // mode, speed and rebon packed together, followed by a fixed '00'.
            Command($"XS;I,{count:0000},{cut:000}{sensor:0}{mode}{speed:0}{rebon:0}00");
        }

        /// <summary>
        /// Static, so changing it affects every stream's Command(string), including streams on
        /// other threads. EcpClient.Test swaps it temporarily for this reason.
        /// </summary>
        public static Encoding DefaultEncoding { get; set; } = App.SJIS;
    }

}
