namespace EVVIVAN
{
    /// <summary>
    /// アプリケーション構成の初期化
    /// (.NET 6 以降で生成されるクラスの .NET Framework 用)
    /// </summary>
    internal static class ApplicationConfiguration
    {
        /// <summary>
        /// 初期化
        /// </summary>
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
