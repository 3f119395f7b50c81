/*
 * Hosts the label-printing window. Five grids are bound, by their Tag, to the tables of the same
 * name in App.Data.PrintData, and they are bound again after every import because an import
 * replaces those tables. Pending grid edits are committed into the tables before printing and
 * before saving on close. Printing runs on a pool thread with a snapshot of the value rows, and
 * state changes raised on any thread are marshalled onto the status label.
 */
using EVVIVAN.util.events;

namespace EVVIVAN
{
    public partial class MainForm : Form
    {
        public MainForm()
        {
            InitializeComponent();
            // Subscribed before App.Initialize so that a state change raised during start-up
            // already reaches the label.
            App.ChangeState += App_ChangeState;
            App.Initialize();
            BindTables();
            // インポートでテーブルが作り直されるので再バインド
            App.Data.OnLoadPrintData += (s, e) => BindTables();
            tab4.Initialize();
            DragAndDrop.RegisterFileDrop(this, onFileDrop);
        }
        private DataGridView[] Grids => [gridPrintValues, gridPrintFormat, gridPrintBarcord, gridPrintOthers, gridConfig];
        // 各グリッドをTagのテーブルにバインド
        private void BindTables()
        {
            foreach (var grid in Grids)
            {
                // A Tag with no matching table gives null, and CommitEdits skips a null
                // DataSource.
                grid.DataSource = App.Data.PrintData.Tables[(string)grid.Tag];
            }
        }
        // 編集中の値を確定
        private void CommitEdits()
        {
            foreach (var grid in Grids)
            {
                grid.EndEdit();
                if (grid.DataSource != null)
                {
                    // Pushes the grid's pending current-row edit into the DataRow, so Select and
                    // SavePrintData see the value just typed.
                    BindingContext[grid.DataSource].EndCurrentEdit();
                }
            }
        }
        // Mono の DataGridView は新規行(*)への入力で落ちるため、印刷データの行はボタンで追加する
        private void btnAddRow_Click(object sender, EventArgs e)
        {
            var tbl = App.Data.PrintData.Tables["PrintValues"]!;
            tbl.Rows.Add(tbl.NewRow());
            tabMain.SelectedTab = tabValues;
            // AllowUserToAddRows is off, so there is no placeholder row and the last grid row is
            // the one just added.
            gridPrintValues.CurrentCell = gridPrintValues[0, gridPrintValues.Rows.Count - 1];
            gridPrintValues.Focus();
        }
        private void btnPrint_Click(object sender, EventArgs e)
        {
            CommitEdits();
            var rows = App.Data.PrintData.Tables["PrintValues"]!.Select();
            // 応答のデバッグ表示がUIスレッドを使うので、印刷は別スレッドで行う
            Task.Run(() => App.PrintJob(rows));
        }
        private void App_ChangeState(object? sender, App.ChangeStateEventArgs e)
        {
            if (InvokeRequired)
            {
                // BeginInvoke does not wait, so the printing thread is not blocked by the UI.
                BeginInvoke(() => App_ChangeState(sender, e));
                return;
            }
            lblState.Text = $"状態：{e.State}";
        }
        private void onFileDrop(object? sender, DataHandledEventArgs<string[]> e)
        {
            // 起動時引数と同じく、最初にインポートできたファイルを現在のデータファイルにする
            foreach (string path in e.Data)
            {
                if (App.Data.ImportPrintData(path))
                {
                    App.Data.CurrentDataPath = path;
                    e.Handled = true;
                    break;
                }
            }
        }
        private void MainForm_FormClosed(object? sender, FormClosedEventArgs e)
        {
            CommitEdits();
            App.Data.SavePrintData();
        }
    }
}
