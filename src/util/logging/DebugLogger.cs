namespace EVVIVAN.util.logging
{
    /// <summary>
    /// デバッグウインドウエミュレータロガー
    /// </summary>
    public class DebugLogger : BaseLogger
    {
        /// <summary>
        /// ログレベル
        /// </summary>
        public override LogLevel Level { get; set; }

        /// <summary>
        /// ログ書き込みハンドラ
        /// </summary>
        /// <param name="data">書き込みデータ</param>
        protected override void Write(string data)
        {
            // With no subscribers the line is silently dropped.
            OnLogging?.Invoke(this, data);
        }

        /// <summary>
        /// ログ書き込みハンドラ
        /// </summary>
        public event EventHandler<string>? OnLogging;
    }
}
