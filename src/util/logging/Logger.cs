namespace EVVIVAN.util.logging
{
    /// <summary>
    /// ロガー
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// 既定のロガーインスタンス
        /// </summary>
        private static readonly Lazy<Logger> _Instance = new(() => new Logger());

        /// <summary>
        /// 既定のロガーを取得
        /// </summary>
        public static Logger Default { get { return _Instance.Value; } }

        /// <summary>
        /// ロガー
        /// </summary>
        private List<ILogger> _list = [];

        /// <summary>
        /// ロガーの登録数
        /// </summary>
        public int Count { get { return _list.Count; } }

        /// <summary>
        /// ロガー登録
        /// </summary>
        /// <param name="logger">ロガー</param>
        public void Register(ILogger logger)
        {
            // The same logger can be added twice and will then receive every message twice.
            _list.Add(logger);
        }

        /// <summary>
        /// ロガー登録解除
        /// </summary>
        /// <param name="logger">ロガー</param>
        public void Unregister(ILogger logger)
        {
            // Remove drops only the first occurrence of a duplicate.
            _list.Remove(logger);
        }

        /// <summary>
        /// ロガー検索
        /// </summary>
        /// <param name="targetType">検索するロガーの型</param>
        public ILogger[] Find(Type targetType)
        {
            // This is an exact type match, so subclasses of targetType are not returned.
            return [.. _list.Where(x => x != null && x.GetType() == targetType)];
        }

        /// <summary>
        /// 内部ロガー
        /// </summary>
        /// <param name="level">ログレベル</param>
        /// <param name="message">メッセージ</param>
        public void log(LogLevel level, string message)
        {
            // A logger receives a message when its own Level is at or below the message level,
            // e.g. a WARN logger gets WARN and ERROR but not INFO.
            var loggers = _list.Where(l => l.Level <= level);
            foreach (var logger in loggers) { logger.Log(level, message); }
        }

        /// <summary>
        /// デバックログ
        /// </summary>
        /// <param name="message">メッセージ</param>
        public void debug(string message)
        {
            log(LogLevel.DEBUG, message);
        }

        /// <summary>
        /// 情報ログ
        /// </summary>
        /// <param name="message">メッセージ</param>
        public void info(string message)
        {
            log(LogLevel.INFO, message);
        }


        /// <summary>
        /// 警告ログ
        /// </summary>
        /// <param name="message">メッセージ</param>
        public void warn(string message)
        {
            log(LogLevel.WARN, message);
        }


        /// <summary>
        /// エラー
        /// </summary>
        /// <param name="message">メッセージ</param>
        public void error(string message)
        {
            log(LogLevel.ERROR, message);
        }


        /// <summary>
        /// 例外エラー
        /// </summary>
        /// <param name="ex">例外</param>
        public void error(Exception ex)
        {
            // Exceptions bypass level filtering and go to every registered logger.
            foreach (var logger in _list)
            {
                logger.Err(ex);
            }
        }
    }
}
