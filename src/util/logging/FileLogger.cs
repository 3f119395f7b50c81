/*
 * Appends log lines to a file and keeps numbered backups in rotation. Write opens the stream
 * lazily whenever none is open. Just before opening, BackupFile rolls the file over if it was
 * created on an earlier day, so the date is checked only at open time, not on every line. RollOver
 * closes the stream, shifts the backups up one and renames the current file to the -001 name; the
 * next Write then creates a fresh file.
 */
using System.Text;

namespace EVVIVAN.util.logging
{
    /// <summary>
    /// ファイルロガー
    /// ローテーション方式でバックアップする。
    /// </summary>
    public class FileLogger : BaseLogger, IDisposable
    {
        /// <summary>
        /// ファイルパス
        /// </summary>
        private string _path;

        /// <summary>
        /// ファイルストリーム
        /// </summary>
        private FileStream? _fs;

        /// <summary>
        /// 文字列のエンコーディング
        /// <para>既定値:UTF-8</para>
        /// </summary>
        private Encoding _enc;

        /// <summary>
        /// バックアップファイルの世代数
        /// </summary>
        public int MaxBackupFiles { get; set; } = 7;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="path">ファイルパス</param>
        public FileLogger(string path) : this(path, Encoding.UTF8) { }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="path">ファイルパス</param>
        /// <param name="enc">文字列エンコード</param>
        public FileLogger(string path, Encoding enc)
        {
            _path = path;
            _enc = enc;
        }

        /// <summary>
        /// ファイルパス
        /// ※ロック用
        /// </summary>
        private string tpath { get { return _path; } }


        /// <summary>
        /// ファイルオープン
        /// </summary>
        private bool OpenFile()
        {
            lock (tpath)
            {
                // Append creates the file if it is missing and writes at its end; ReadWrite
                // sharing lets other handles read or write the file while it is open.
                _fs = new FileStream(tpath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite, 4096, FileOptions.SequentialScan);
            }
            return _fs != null;
        }

        /// <summary>
        /// Disposeメソッド
        /// </summary>
        public virtual void Dispose()
        {
            // Exchange takes the stream and clears the field in one step, so only one caller
            // disposes it.
            if (_fs != null)
            {
                // CAS処理とnullチェックするので、nullチェックはしない。
                Interlocked.Exchange(ref _fs, null)?.Dispose();
            }
        }

        /// <summary>
        /// バックアップファイル作成チェック
        /// </summary>
        public void BackupFile()
        {
            if (File.Exists(tpath))
            {
                DateTime fileDate = File.GetCreationTime(tpath);
                // Only the date parts are compared, so a file created late yesterday rolls over on
                // the first open today.
                if (fileDate.Date != DateTime.Today) { RollOver(); }
            }
        }

        /// <summary>
        /// ローテーション方式でバックアップファイルを作成する。
        /// ex. hoge.txt | hoge-001.txt | hoge-002.txt | hoge-003.txt
        /// </summary>
        public void RollOver()
        {
            // Closes the stream first so the file is not held open while it is renamed.
            Dispose();

            if (File.Exists(tpath))
            {
                string directory = Path.GetDirectoryName(tpath)!;
                string name = Path.GetFileNameWithoutExtension(tpath);
                string ext = Path.GetExtension(tpath);
                string format = "{0}-{1:000}{2}";

                // 世代交代
                for (int i = MaxBackupFiles; i > 1; i--)
                {
                    // Runs from the highest number down so each move's target is already cleared:
                    // with 7 backups, app-007 is deleted, app-006 becomes app-007, and so on until
                    // app-001 becomes app-002. With 1 or fewer, the loop is skipped.
                    string dest = Path.Join(directory, string.Format(format, name, i, ext));
                    string source = Path.Join(directory, string.Format(format, name, i - 1, ext));

                    if (File.Exists(dest)) { File.Delete(dest); }
                    if (File.Exists(source)) { File.Move(source, dest); }
                }

                // バックアップ
                string backup = Path.Join(directory, string.Format(format, name, 1, ext));
                File.Move(tpath, backup);
            }
        }

        /// <summary>
        /// ファイル書き込み
        /// </summary>
        /// <param name="data"></param>
        protected override void Write(string data)
        {
            if (_fs == null)
            {
                BackupFile();
                OpenFile();
            }

            if (_fs != null)
            {
                // leaveOpen is true, so disposing the writer leaves _fs open. Each new writer
                // writes the encoding's preamble only when the stream is at position 0, that is,
                // at the start of a new file.
                using var wr = new StreamWriter(_fs, _enc, 1024, true);
                wr.WriteLine(data);
                wr.Flush();
            }
        }
    }
}
