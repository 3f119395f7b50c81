using System;
using System.Windows.Forms;

namespace EVVIVAN
{
    partial class MainForm
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージド リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            tabMain = new TabControl();
            tabValues = new TabPage();
            gridPrintValues = new DataGridView();
            tabFormat = new TabPage();
            gridPrintFormat = new DataGridView();
            tabBarcord = new TabPage();
            gridPrintBarcord = new DataGridView();
            tabOthers = new TabPage();
            gridPrintOthers = new DataGridView();
            tabConfig = new TabPage();
            gridConfig = new DataGridView();
            tabMaint = new TabPage();
            tab4 = new Tab4();
            pnlBottom = new Panel();
            btnAddRow = new Button();
            btnPrint = new Button();
            lblState = new Label();
            tabMain.SuspendLayout();
            tabValues.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)gridPrintValues).BeginInit();
            tabFormat.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)gridPrintFormat).BeginInit();
            tabBarcord.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)gridPrintBarcord).BeginInit();
            tabOthers.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)gridPrintOthers).BeginInit();
            tabConfig.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)gridConfig).BeginInit();
            tabMaint.SuspendLayout();
            pnlBottom.SuspendLayout();
            SuspendLayout();
            // 
            // tabMain
            // 
            tabMain.Controls.Add(tabValues);
            tabMain.Controls.Add(tabFormat);
            tabMain.Controls.Add(tabBarcord);
            tabMain.Controls.Add(tabOthers);
            tabMain.Controls.Add(tabConfig);
            tabMain.Controls.Add(tabMaint);
            tabMain.Dock = DockStyle.Fill;
            tabMain.Location = new System.Drawing.Point(0, 0);
            tabMain.Name = "tabMain";
            tabMain.SelectedIndex = 0;
            tabMain.Size = new System.Drawing.Size(1024, 560);
            tabMain.TabIndex = 0;
            // 
            // tabValues
            // 
            tabValues.Controls.Add(gridPrintValues);
            tabValues.Location = new System.Drawing.Point(4, 30);
            tabValues.Name = "tabValues";
            tabValues.Padding = new Padding(3);
            tabValues.Size = new System.Drawing.Size(1016, 526);
            tabValues.TabIndex = 0;
            tabValues.Text = "印刷データ";
            tabValues.UseVisualStyleBackColor = true;
            // 
            // gridPrintValues
            // 
            gridPrintValues.AllowUserToAddRows = false;
            gridPrintValues.Dock = DockStyle.Fill;
            gridPrintValues.Location = new System.Drawing.Point(3, 3);
            gridPrintValues.Name = "gridPrintValues";
            gridPrintValues.Size = new System.Drawing.Size(1010, 520);
            gridPrintValues.TabIndex = 0;
            gridPrintValues.Tag = "PrintValues";
            // 
            // tabFormat
            // 
            tabFormat.Controls.Add(gridPrintFormat);
            tabFormat.Location = new System.Drawing.Point(4, 30);
            tabFormat.Name = "tabFormat";
            tabFormat.Padding = new Padding(3);
            tabFormat.Size = new System.Drawing.Size(1016, 526);
            tabFormat.TabIndex = 1;
            tabFormat.Text = "文字書式";
            tabFormat.UseVisualStyleBackColor = true;
            // 
            // gridPrintFormat
            // 
            gridPrintFormat.AllowUserToAddRows = false;
            gridPrintFormat.Dock = DockStyle.Fill;
            gridPrintFormat.Location = new System.Drawing.Point(3, 3);
            gridPrintFormat.Name = "gridPrintFormat";
            gridPrintFormat.Size = new System.Drawing.Size(1010, 520);
            gridPrintFormat.TabIndex = 0;
            gridPrintFormat.Tag = "PrintFormat";
            // 
            // tabBarcord
            // 
            tabBarcord.Controls.Add(gridPrintBarcord);
            tabBarcord.Location = new System.Drawing.Point(4, 30);
            tabBarcord.Name = "tabBarcord";
            tabBarcord.Padding = new Padding(3);
            tabBarcord.Size = new System.Drawing.Size(1016, 526);
            tabBarcord.TabIndex = 2;
            tabBarcord.Text = "バーコード";
            tabBarcord.UseVisualStyleBackColor = true;
            // 
            // gridPrintBarcord
            // 
            gridPrintBarcord.AllowUserToAddRows = false;
            gridPrintBarcord.Dock = DockStyle.Fill;
            gridPrintBarcord.Location = new System.Drawing.Point(3, 3);
            gridPrintBarcord.Name = "gridPrintBarcord";
            gridPrintBarcord.Size = new System.Drawing.Size(1010, 520);
            gridPrintBarcord.TabIndex = 0;
            gridPrintBarcord.Tag = "PrintBarcord";
            // 
            // tabOthers
            // 
            tabOthers.Controls.Add(gridPrintOthers);
            tabOthers.Location = new System.Drawing.Point(4, 30);
            tabOthers.Name = "tabOthers";
            tabOthers.Padding = new Padding(3);
            tabOthers.Size = new System.Drawing.Size(1016, 526);
            tabOthers.TabIndex = 3;
            tabOthers.Text = "その他印字";
            tabOthers.UseVisualStyleBackColor = true;
            // 
            // gridPrintOthers
            // 
            gridPrintOthers.AllowUserToAddRows = false;
            gridPrintOthers.Dock = DockStyle.Fill;
            gridPrintOthers.Location = new System.Drawing.Point(3, 3);
            gridPrintOthers.Name = "gridPrintOthers";
            gridPrintOthers.Size = new System.Drawing.Size(1010, 520);
            gridPrintOthers.TabIndex = 0;
            gridPrintOthers.Tag = "PrintOthers";
            // 
            // tabConfig
            // 
            tabConfig.Controls.Add(gridConfig);
            tabConfig.Location = new System.Drawing.Point(4, 30);
            tabConfig.Name = "tabConfig";
            tabConfig.Padding = new Padding(3);
            tabConfig.Size = new System.Drawing.Size(1016, 526);
            tabConfig.TabIndex = 4;
            tabConfig.Text = "設定";
            tabConfig.UseVisualStyleBackColor = true;
            // 
            // gridConfig
            // 
            gridConfig.AllowUserToAddRows = false;
            gridConfig.Dock = DockStyle.Fill;
            gridConfig.Location = new System.Drawing.Point(3, 3);
            gridConfig.Name = "gridConfig";
            gridConfig.Size = new System.Drawing.Size(1010, 520);
            gridConfig.TabIndex = 0;
            gridConfig.Tag = "Config";
            // 
            // tabMaint
            // 
            tabMaint.Controls.Add(tab4);
            tabMaint.Location = new System.Drawing.Point(4, 30);
            tabMaint.Name = "tabMaint";
            tabMaint.Padding = new Padding(3);
            tabMaint.Size = new System.Drawing.Size(1016, 526);
            tabMaint.TabIndex = 5;
            tabMaint.Text = "メンテナンス";
            tabMaint.UseVisualStyleBackColor = true;
            // 
            // tab4
            // 
            tab4.Dock = DockStyle.Fill;
            tab4.Location = new System.Drawing.Point(3, 3);
            tab4.Name = "tab4";
            tab4.Size = new System.Drawing.Size(1010, 520);
            tab4.TabIndex = 0;
            // 
            // pnlBottom
            // 
            pnlBottom.Controls.Add(btnAddRow);
            pnlBottom.Controls.Add(btnPrint);
            pnlBottom.Controls.Add(lblState);
            pnlBottom.Dock = DockStyle.Bottom;
            pnlBottom.Location = new System.Drawing.Point(0, 560);
            pnlBottom.Name = "pnlBottom";
            pnlBottom.Size = new System.Drawing.Size(1024, 56);
            pnlBottom.TabIndex = 1;
            // 
            // btnAddRow
            // 
            btnAddRow.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnAddRow.Location = new System.Drawing.Point(721, 7);
            btnAddRow.Name = "btnAddRow";
            btnAddRow.Size = new System.Drawing.Size(143, 42);
            btnAddRow.TabIndex = 2;
            btnAddRow.Text = "行追加";
            btnAddRow.UseVisualStyleBackColor = true;
            btnAddRow.Click += btnAddRow_Click;
            // 
            // btnPrint
            // 
            btnPrint.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnPrint.Location = new System.Drawing.Point(870, 7);
            btnPrint.Name = "btnPrint";
            btnPrint.Size = new System.Drawing.Size(143, 42);
            btnPrint.TabIndex = 1;
            btnPrint.Text = "印刷";
            btnPrint.UseVisualStyleBackColor = true;
            btnPrint.Click += btnPrint_Click;
            // 
            // lblState
            // 
            lblState.AutoSize = true;
            lblState.Location = new System.Drawing.Point(12, 16);
            lblState.Name = "lblState";
            lblState.Size = new System.Drawing.Size(120, 21);
            lblState.TabIndex = 0;
            lblState.Text = "状態：STOP";
            // 
            // MainForm
            // 
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new System.Drawing.Size(1024, 616);
            Controls.Add(tabMain);
            Controls.Add(pnlBottom);
            Font = new System.Drawing.Font("Yu Gothic UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            Name = "MainForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "ラベラー印刷";
            FormClosed += MainForm_FormClosed;
            tabMain.ResumeLayout(false);
            tabValues.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)gridPrintValues).EndInit();
            tabFormat.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)gridPrintFormat).EndInit();
            tabBarcord.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)gridPrintBarcord).EndInit();
            tabOthers.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)gridPrintOthers).EndInit();
            tabConfig.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)gridConfig).EndInit();
            tabMaint.ResumeLayout(false);
            pnlBottom.ResumeLayout(false);
            pnlBottom.PerformLayout();
            ResumeLayout(false);
        }

        #endregion

        private TabControl tabMain;
        private TabPage tabValues;
        private DataGridView gridPrintValues;
        private TabPage tabFormat;
        private DataGridView gridPrintFormat;
        private TabPage tabBarcord;
        private DataGridView gridPrintBarcord;
        private TabPage tabOthers;
        private DataGridView gridPrintOthers;
        private TabPage tabConfig;
        private DataGridView gridConfig;
        private TabPage tabMaint;
        private Tab4 tab4;
        private Panel pnlBottom;
        private Button btnAddRow;
        private Button btnPrint;
        private Label lblState;
    }
}
