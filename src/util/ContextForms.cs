using System.Text;
using System.Windows.Forms;

namespace EVVIVAN.util
{
    using System;
    using EVVIVAN.util.logging;

    /// <summary>
    /// アプリケーション動作コンテキスト WindowsForms
    /// </summary>
    public class ContextForms : ContextApp
    {
        /// <summary>
        /// 起動時インスタンス
        /// </summary>
        private object? _Object;

        /// <summary>
        /// 起動
        /// </summary>
        /// <param name="start">起動オブジェクト</param>
        public static void Run(Type start)
        {
            // The context is published before Start so that code running in the start type's
            // constructor can reach ContextApp.Instance.
            var context = new ContextForms();
            ContextApp.Run(context);
            context.Start(start);
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private ContextForms() { }

        /// <summary>
        /// 起動
        /// </summary>
        /// <param name="start">起動オブジェクト</param>
        private void Start(Type start)
        {
            if (IsStart())
            {
                // Initialize must run before any form is created, which is why it precedes
                // CreateInstance.
                ApplicationConfiguration.Initialize();
                Logger.info($"{Application.ProductName} 開始 - {Application.ProductVersion}");

                // Handlers are registered before the start object is built, so exceptions thrown
                // by its constructor are already routed to them.
                RegisterHandler();
                _Object = Activator.CreateInstance(start);

                // If the start type is not a Form, the message loop runs without a main form and
                // ends only when Application.Exit is called.
                if (this.MainForm != null) { Application.Run(this.MainForm); }
                else { Application.Run(); }
            }
            else { Logger.warn("二重起動が検出されました。"); }
        }

        /// <summary>
        /// メインフォーム
        /// </summary>
        public Form? MainForm
        {
            // null when the start object is not a Form or has not been created yet.
            get { return _Object as Form; }
        }

        /// <summary>
        /// イベントハンドラー登録
        /// </summary>
        private void RegisterHandler()
        {
            // UnhandledExceptionMode
            // CatchException: 未トラップ例外をThreadExceptionハンドラで処理する。メッセージループ開始前のみ設定する。
            if (!Application.MessageLoop) { Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException); }

            // アプリケーション終了ハンドラ
            Application.ApplicationExit += new EventHandler(Application_ApplicationExit);

            // 未トラップ例外ハンドラ
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);

            // アプリドメイン（スレッド）にエラーハンドラがない処理落ち
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
        }

        /// <summary>
        /// アプリケーション終了
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A System.EventArgs that contains the event data.</param>
        private void Application_ApplicationExit(object? sender, EventArgs e)
        {
            // Release runs before the log line, so the single-instance lock is freed even if
            // logging throws.
            try
            {
                Release();
                Logger.info($"{Application.ProductName} 終了 - {Application.ProductVersion}");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// 未トラップ例外
        /// Application.SetUnhandledExceptionModeの引数を変えると挙動が変わる。
        /// ・ThrowException→ThreadExceptionがハンドルされない。
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A System.Threading.ThreadExceptionEventArgs that contains the event data.</param>
        private void Application_ThreadException(object? sender, System.Threading.ThreadExceptionEventArgs e)
        {
            var ex = e.Exception;
            Logger.error(ex);
            var icon = MessageBoxIcon.Error;
            var btn = MessageBoxButtons.AbortRetryIgnore;

            var message = new StringBuilder();
            message.AppendLine(ex.Message);
            message.AppendLine();
            message.AppendLine("※中止しない場合、アプリケーションは終了しませんが正常動作しない場合があります。");

            // Retry and Ignore both leave the application running; only Abort ends it.
            if (MessageBox.Show(message.ToString(), "未トラップ例外", btn, icon) == DialogResult.Abort)
            { Application.Exit(); }
        }

        /// <summary>
        /// メインスレッド以外のエラーハンドラにより捕捉されなかった強制終了処理落ち
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A System.UnhandledExceptionEventArgs that contains the event data.</param>
        private void CurrentDomain_UnhandledException(object? sender, UnhandledExceptionEventArgs e)
        {
            // This event cannot stop the process from terminating, so the handler only records the
            // error.
            try
            {
                // The cast throws if a non-Exception object was thrown; the catch then exits.
                var ex = (Exception)e.ExceptionObject;
                Logger.error(ex);
            }
            catch
            {
                // Cannot access a disposed object. Object name:'SafeFileHandle'.
                Application.Exit();
            }
        }
    }
}
