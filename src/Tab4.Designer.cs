using System;
using System.Windows.Forms;

namespace EVVIVAN
{
    partial class Tab4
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

        #region コンポーネント デザイナーで生成されたコード

        /// <summary> 
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            Label label1;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Tab4));
            btnTest1 = new Button();
            btnFeedF = new Button();
            btnFeedR = new Button();
            txtCommands = new System.Windows.Forms.TextBox();
            txtLog = new System.Windows.Forms.TextBox();
            btnReset = new Button();
            rbUTF8 = new RadioButton();
            rbSJIS = new RadioButton();
            btnSerial = new Button();
            btnVersion = new Button();
            label1 = new Label();
            SuspendLayout();
            // 
            // label1
            // 
            label1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(588, 25);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(162, 30);
            label1.TabIndex = 104;
            label1.Text = "通信文字コード：";
            // 
            // btnTest1
            // 
            btnTest1.Location = new System.Drawing.Point(7, 19);
            btnTest1.Name = "btnTest1";
            btnTest1.Size = new System.Drawing.Size(292, 42);
            btnTest1.TabIndex = 1;
            btnTest1.Text = "通信テスト";
            btnTest1.UseVisualStyleBackColor = true;
            btnTest1.Click += btnTest1_Click;
            // 
            // btnFeedF
            // 
            btnFeedF.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnFeedF.Location = new System.Drawing.Point(7, 441);
            btnFeedF.Name = "btnFeedF";
            btnFeedF.Size = new System.Drawing.Size(143, 42);
            btnFeedF.TabIndex = 98;
            btnFeedF.Text = "正転フィード";
            btnFeedF.UseVisualStyleBackColor = true;
            btnFeedF.Click += btnFeedF_Click;
            // 
            // btnFeedR
            // 
            btnFeedR.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnFeedR.Location = new System.Drawing.Point(156, 441);
            btnFeedR.Name = "btnFeedR";
            btnFeedR.Size = new System.Drawing.Size(143, 42);
            btnFeedR.TabIndex = 99;
            btnFeedR.Text = "逆転フィード";
            btnFeedR.UseVisualStyleBackColor = true;
            btnFeedR.Click += btnFeedR_Click;
            // 
            // txtCommands
            // 
            txtCommands.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            txtCommands.Font = new System.Drawing.Font("Yu Gothic UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            txtCommands.Location = new System.Drawing.Point(7, 67);
            txtCommands.Multiline = true;
            txtCommands.Name = "txtCommands";
            txtCommands.ScrollBars = ScrollBars.Both;
            txtCommands.Size = new System.Drawing.Size(292, 358);
            txtCommands.TabIndex = 2;
            txtCommands.Text = resources.GetString("txtCommands.Text");
            txtCommands.WordWrap = false;
            // 
            // txtLog
            // 
            txtLog.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            txtLog.Font = new System.Drawing.Font("Yu Gothic UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            txtLog.Location = new System.Drawing.Point(309, 67);
            txtLog.Multiline = true;
            txtLog.Name = "txtLog";
            txtLog.ScrollBars = ScrollBars.Both;
            txtLog.Size = new System.Drawing.Size(684, 358);
            txtLog.TabIndex = 100;
            txtLog.WordWrap = false;
            // 
            // btnReset
            // 
            btnReset.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnReset.Location = new System.Drawing.Point(850, 441);
            btnReset.Name = "btnReset";
            btnReset.Size = new System.Drawing.Size(143, 42);
            btnReset.TabIndex = 101;
            btnReset.Text = "リセット";
            btnReset.UseVisualStyleBackColor = true;
            btnReset.Click += btnReset_Click;
            // 
            // rbUTF8
            // 
            rbUTF8.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            rbUTF8.AutoSize = true;
            rbUTF8.Location = new System.Drawing.Point(892, 23);
            rbUTF8.Name = "rbUTF8";
            rbUTF8.Size = new System.Drawing.Size(84, 34);
            rbUTF8.TabIndex = 102;
            rbUTF8.TabStop = true;
            rbUTF8.Text = "UTF-8";
            rbUTF8.UseVisualStyleBackColor = true;
            rbUTF8.CheckedChanged += rb_CheckedChanged;
            // 
            // rbSJIS
            // 
            rbSJIS.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            rbSJIS.AutoSize = true;
            rbSJIS.Checked = true;
            rbSJIS.Location = new System.Drawing.Point(769, 23);
            rbSJIS.Name = "rbSJIS";
            rbSJIS.Size = new System.Drawing.Size(106, 34);
            rbSJIS.TabIndex = 103;
            rbSJIS.TabStop = true;
            rbSJIS.Text = "Shift-JIS";
            rbSJIS.UseVisualStyleBackColor = true;
            rbSJIS.CheckedChanged += rb_CheckedChanged;
            // 
            // btnSerial
            // 
            btnSerial.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnSerial.Location = new System.Drawing.Point(309, 441);
            btnSerial.Name = "btnSerial";
            btnSerial.Size = new System.Drawing.Size(172, 42);
            btnSerial.TabIndex = 105;
            btnSerial.Text = "機種+シリアル";
            btnSerial.UseVisualStyleBackColor = true;
            btnSerial.Click += btnSerial_Click;
            // 
            // btnVersion
            // 
            btnVersion.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnVersion.Location = new System.Drawing.Point(487, 441);
            btnVersion.Name = "btnVersion";
            btnVersion.Size = new System.Drawing.Size(172, 42);
            btnVersion.TabIndex = 106;
            btnVersion.Text = "ファーム番号";
            btnVersion.UseVisualStyleBackColor = true;
            btnVersion.Click += btnVersion_Click;
            // 
            // Tab4
            // 
            AutoScaleMode = AutoScaleMode.None;
            BackColor = System.Drawing.SystemColors.Control;
            Controls.Add(btnVersion);
            Controls.Add(btnSerial);
            Controls.Add(label1);
            Controls.Add(rbSJIS);
            Controls.Add(rbUTF8);
            Controls.Add(btnReset);
            Controls.Add(txtLog);
            Controls.Add(txtCommands);
            Controls.Add(btnFeedR);
            Controls.Add(btnFeedF);
            Controls.Add(btnTest1);
            Font = new System.Drawing.Font("Yu Gothic UI", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, System.Convert.ToByte(128));
            Name = "Tab4";
            Padding = new Padding(4);
            Size = new System.Drawing.Size(1000, 500);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private Button btnTest1;
        private Button btnFeedF;
        private Button btnFeedR;
        private TextBox txtCommands;
        private TextBox txtLog;
        private Button btnReset;
        private RadioButton rbUTF8;
        private RadioButton rbSJIS;
        private Button btnSerial;
        private Button btnVersion;
    }
}
