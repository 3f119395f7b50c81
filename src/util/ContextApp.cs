using System.Security.Cryptography;
using System.Text;
using System.Threading;
using EVVIVAN.util.logging;

namespace EVVIVAN.util
{
    /// <summary>
    /// アプリケーション動作コンテキスト
    /// </summary>
    public class ContextApp
    {
        /// <summary>
        /// アプリケーション識別子
        /// </summary>
        public static string AppKey { get; set; } = "";

        /// <summary>
        /// アプリケーション保有オブジェクト
        /// </summary>
        private static Mutex? AppObj;

        /// <summary>
        /// このクラスの実装
        /// </summary>
        private static ContextApp? _Instance = null;

        /// <summary>
        /// SJISエンコーディング
        /// </summary>
        public static Encoding SJIS { get; }

        /// <summary>
        /// コンストラクタ（静的）
        /// </summary>
        static ContextApp()
        {
            // Registering the code page provider must happen before GetEncoding("shift_jis"),
            // otherwise .NET throws because Shift-JIS is not built in.
            AppObj = null;

            // EncodingProviderを有効化しないと、SJIS扱えない。(Core .Net 以降)
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            // shift-jis /MSWIN shift-jis指定
            SJIS = Encoding.GetEncoding("shift_jis");
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ContextApp()
        {
            // ホックされてないと起こらんはず
            var _ = SJIS;

            // とりあえず、ExePath (MakeAppKeyで指定済みならそのまま)
            if (AppKey == "") { MakeAppKey(); }
        }

        /// <summary>
        /// ロガー
        /// </summary>
        public Logger Logger { get { return Logger.Default; } }

        /// <summary>
        /// 識別子作成
        /// ※IsStartで利用する。
        /// </summary>
        /// <param name="mode">作成モード。0(既定):実行パス, 1:マシン名、2:ユーザー名</param>
        public static void MakeAppKey(int mode = 0)
        {
            string key = mode switch
            {
                1 => Environment.MachineName,
                2 => Environment.UserName,
                _ => System.Windows.Forms.Application.ExecutablePath
            };

            // Hashing makes the key a fixed 64-character hex string that is valid inside a mutex
            // name, whatever characters the path or user name holds.
            AppKey = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(key)));
        }

        /// <summary>
        /// アプリケーションが開始時の実行を許可されているか
        /// </summary>
        /// <returns>true:許可,false:不許可(実行中)</returns>
        public bool IsStart()
        {
            // AppKeyが長さ0はチェックしない。
            if (AppKey == "") { return true; }

            // Once this process owns the mutex, a second call returns true without creating
            // another one.
            bool check = AppObj != null && AppKey != "";
            if (!check)
            {
                // Local\: 同一ログインセッション内 Global\: 管理者権限他
                // System権限やリモートデスクトップの別セッションでも使いたいなら、Global を使う。
                AppObj = new Mutex(true, @$"Global\{{{AppKey}}}", out check);
                // 所有できなかったMutexは保持しない。
                if (!check) { AppObj.Dispose(); AppObj = null; }
            }
            // check is the createdNew flag: false means another process already holds a mutex with
            // this name.
            return check;
        }

        /// <summary>
        /// 開放
        /// </summary>
        public void Release()
        {
            if (AppObj != null)
            {
                // ReleaseMutex throws unless called on the thread that acquired the mutex in
                // IsStart.
                AppObj.ReleaseMutex();
                AppObj.Dispose();
                // Clearing the field lets a later IsStart acquire a fresh mutex and makes a second
                // Release a no-op.
                AppObj = null;
            }
        }

        /// <summary>
        /// アプリケーション動作コンテキスト取得
        /// </summary>
        public static ContextApp? Instance
        {
            get { return _Instance; }
        }

        /// <summary>
        /// アプリケーション動作コンテキスト生成
        /// </summary>
        /// <param name="context">設定するアプリケーション動作コンテキスト</param>
        /// <returns>設定したアプリケーション動作コンテキスト</returns>
        public static ContextApp Run(ContextApp context)
        {
            // The last context passed in replaces any earlier one; Instance stays null until Run
            // is called.
            _Instance = context;
            return _Instance;
        }
    }
}
