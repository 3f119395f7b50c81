/*
 * Creates the log folder and registers file, console and debug loggers on the shared
 * Logger.Default, then starts MainForm through ContextForms.
 */
using EVVIVAN.util;
using EVVIVAN.util.logging;

namespace EVVIVAN
{
    internal static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            // ロガー登録 (DebugLoggerはメンテナンスタブのログ表示用)
            Directory.CreateDirectory("./Log");
            Logger.Default.Register(new FileLogger("./Log/EVVIVAN.log"));
            Logger.Default.Register(new ConsoleLogger());
            Logger.Default.Register(new DebugLogger());
            ContextForms.Run(typeof(MainForm));
        }
    }
}
