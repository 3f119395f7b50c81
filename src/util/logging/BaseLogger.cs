/*
 * Formats log entries and passes them one text line at a time to the subclass's Write, the only
 * member a subclass must supply. Log and Err prefix the first line with Header, formatted with the
 * current time and a label, and prefix later lines with _Indent, a run of spaces as wide as a
 * DEBUG header. UpdateIndent keeps _Indent in step with Header. Err then adds the exception's
 * Source and stack trace between bars of dashes.
 */
namespace EVVIVAN.util.logging
{
    /// <summary>
    /// 基本ロガー
    /// </summary>
    public abstract class BaseLogger : ILogger
    {
        /// <summary>
        /// ログレベル
        /// </summary>
        public virtual LogLevel Level { get; set; } = LogLevel.INFO;

        /// <summary>
        /// ヘッダ
        /// </summary>
        protected string _Header = "{0:yyyy-MM-dd HH:mm:ss.f}:{1,-5}: ";

        /// <summary>
        /// 折り返し用インデント
        /// </summary>
        protected string _Indent = "";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BaseLogger()
        {
            // Computes the indent from the default header, so the very first entry already aligns
            // its continuation lines.
            UpdateIndent();
        }

        /// <summary>
        /// ヘッダ
        /// </summary>
        public string Header
        {
            get { return _Header; }
            set
            {
                _Header = value;
                // The indent is recomputed on every change; assigning _Header directly from a
                // subclass skips this step.
                UpdateIndent();
            }
        }

        /// <summary>
        /// インデント再作成
        /// </summary>
        private void UpdateIndent()
        {
            // デバッグ.Length以上のスペースを作る。
            string data = string.Format(_Header, DateTime.Now, LogLevel.DEBUG);
            // With the default header, the time gives 21 characters, DEBUG fills the 5-wide field
            // and the colons and space add 3, so the indent is 29 spaces.
            _Indent = new string(' ', data.Length);
        }

        /// <summary>
        /// ログ書き出し
        /// </summary>
        /// <param name="data">ログ書き込み文字列</param>
        protected abstract void Write(string data);

        /// <summary>
        /// 出力
        /// </summary>
        /// <param name="level">ログレベル</param>
        /// <param name="message">メッセージ</param>
        public virtual void Log(LogLevel level, string message)
        {
            string head = string.Format(Header, DateTime.Now, Enum.GetName(typeof(LogLevel), level));

            using var reader = new StringReader(message);
            // An empty message gives null here, so only the header is written.
            string? line = reader.ReadLine();
            Write(head + line);

            while ((line = reader.ReadLine()) != null)
            {
                Write(_Indent + line);
            }
        }

        /// <summary>
        /// ログに入力
        /// </summary>
        /// <param name="ex">エラー例外</param>
        public virtual void Err(Exception ex)
        {
            string head = string.Format(Header, DateTime.Now, "Exception");

            using (var reader = new StringReader(ex.Message))
            {
                string? line = reader.ReadLine();
                Write(head + line);
                while ((line = reader.ReadLine()) != null)
                {
                    Write(_Indent + line);
                }
            }

            string bar = new('-', 40);

            if (ex.Source != null)
            {
                Write(bar);
                Write(ex.Source);
            }

            if (ex.StackTrace != null)
            {
                Write(bar);
                using var reader = new StringReader(ex.StackTrace);
                string? line = reader.ReadLine();
                if (line != null) { Write(line); }
                while ((line = reader.ReadLine()) != null)
                {
                    Write(line);
                }
            }
            // The closing bar is written even when Source and StackTrace are both null.
            Write(bar);
        }
    }
}
