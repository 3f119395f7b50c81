namespace EVVIVAN.util.logging
{
    /// <summary>
    /// コンソールロガー
    /// </summary>
    public class ConsoleLogger : BaseLogger
    {
        /// <summary>
        /// 書き込み
        /// </summary>
        /// <param name="data"></param>
        protected override void Write(string data)
        {
            // Every call writes one line with no buffering of its own.
            Console.WriteLine(data);
        }
    }
}
