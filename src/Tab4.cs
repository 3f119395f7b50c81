/*
 * Tab4 is a panel for sending test and maintenance commands to a printer and watching debug
 * output. Each button handler reads PrintIP and PrintPort from App.Data.Config, connects the
 * shared App.Client, sends one request, reports any exception through App.Logger and disconnects
 * in a finally block, so every click opens and closes its own connection. Initialize must be
 * called after construction to route App.OnDebug messages into txtLog. The radio buttons set
 * App.Client.Encoding.
 */
using System.Runtime.CompilerServices;
using EVVIVAN.util.logging;
using EVVIVAN.util.data;
using System.Text;

namespace EVVIVAN
{
    public partial class Tab4 : UserControl
    {
        public Tab4()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Each call adds another handler, so calling this twice would append every debug message
        /// twice.
        /// </summary>
        public void Initialize()
        {
            App.OnDebug += (s, d) =>
            {
                // InvokeRequired is true when the event is raised off the thread that created the
                // control; Invoke then runs onDebug on that thread and blocks the raiser until it
                // finishes.
                if (InvokeRequired)
                {
                    Invoke(() => { onDebug(s, d); });
                    return;
                }
                else
                {
                    onDebug(s, d);
                }
            };
        }
        /// <summary>
        /// Any exception is swallowed so a logging failure never reaches whoever raised the debug
        /// event.
        /// </summary>
        private void onDebug(object? sender, string data)
        {
            var t = txtLog;
            try
            {
                // Only one line is dropped per call, so the box stays near 30 lines rather than
                // being cut back to exactly 30.
                if (t.Lines.Length > 30)
                {
                    // If the text has no newline, IndexOf returns -1 and the start index becomes
                    // 0, so the text is kept whole.
                    t.Text = t.Text.Substring(t.Text.IndexOf('\n') + 1);
                }
                if (!t.IsDisposed)
                {
                    t.AppendText(data + Environment.NewLine);
                }
            }
            catch
            {

            }
        }
        private void btnTest1_Click(object sender, EventArgs e)
        {
            var logger = App.Logger;
            var client = App.Client;
            try
            {
                logger.info($"印刷テスト開始");

                ConfigTable config = App.Data.Config;
                String ip = config.GetString("PrintIP");
                int port = config.GetInt("PrintPort");
                logger.info($"接続 -> {ip}:{port}");
                client.Connect(ip, port);

                // Every line of the command box, including blank ones, is passed to the client in
                // order.
                client.Test(txtCommands.Lines);

                logger.info($"印刷テスト完了");

            }
            catch (Exception ex)
            {
                logger.error(ex);
            }
            finally
            {
                // This runs even when Connect itself threw, so Disconnect must cope with a client
                // that never connected.
                client.Disconnect();
            }
        }

        private void btnFeedF_Click(object sender, EventArgs e)
        {
            var logger = App.Logger;
            var client = App.Client;
            try
            {
                ConfigTable config = App.Data.Config;
                String ip = config.GetString("PrintIP");
                int port = config.GetInt("PrintPort");
                client.Connect(ip, port);
                // The same configured distance drives both feed buttons; the reverse button
                // negates it, e.g. 50 becomes -50.
                int H1 = config.GetInt("PaperH1");
                client.Feed(H1);
            }
            catch (Exception ex)
            {
                logger.error(ex);
            }
            finally
            {
                client.Disconnect();
            }
        }
        private void btnFeedR_Click(object sender, EventArgs e)
        {
            var logger = App.Logger;
            var client = App.Client;
            try
            {
                ConfigTable config = App.Data.Config;
                String ip = config.GetString("PrintIP");
                int port = config.GetInt("PrintPort");
                client.Connect(ip, port);
                int H1 = config.GetInt("PaperH1");
                client.Feed(H1 * -1);
            }
            catch (Exception ex)
            {
                logger.error(ex);
            }
            finally
            {
                client.Disconnect();
            }
        }
        private void btnReset_Click(object sender, EventArgs e)
        {
            // A plain click passes true; holding Ctrl while clicking passes false.
            App.LabelerReset((Control.ModifierKeys & Keys.Control) != Keys.Control);
        }
        private void rb_CheckedChanged(object sender, EventArgs e)
        {
            var t = sender as RadioButton;
            // Switching the selection raises this for both buttons, once for the one being
            // unchecked and once for the one being checked; only the checked one changes the
            // encoding.
            if (t?.Checked == true)
            {
                if (t == rbSJIS)
                {
                    App.Client.Encoding = App.SJIS;
                }
                if (t == rbUTF8)
                {
                    App.Client.Encoding = Encoding.UTF8;
                }
            }
        }

        private void btnSerial_Click(object sender, EventArgs e)
        {
            var logger = App.Logger;
            var client = App.Client;
            try
            {
                ConfigTable config = App.Data.Config;
                String ip = config.GetString("PrintIP");
                int port = config.GetInt("PrintPort");
                logger.info($"接続 -> {ip}:{port}");
                client.Connect(ip, port);
                logger.info($"プリンタ情報取得コマンド");
                // The reply from GetAnswer is not used here; anything it shows must come from the
                // client or the logger.
                client.GetAnswer("IR");
            }
            catch (Exception ex)
            {
                logger.error(ex);
            }
            finally
            {
                client.Disconnect();
            }

        }

        private void btnVersion_Click(object sender, EventArgs e)
        {
            var logger = App.Logger;
            var client = App.Client;
            try
            {
                ConfigTable config = App.Data.Config;
                String ip = config.GetString("PrintIP");
                int port = config.GetInt("PrintPort");
                logger.info($"接続 -> {ip}:{port}");
                client.Connect(ip, port);
                logger.info($"バージョン情報取得コマンド");
                client.GetAnswer("WV");
            }
            catch (Exception ex)
            {
                logger.error(ex);
            }
            finally
            {
                client.Disconnect();
            }

        }
    }
}
