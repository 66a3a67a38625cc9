namespace BackBillCfg
{
    partial class FrmMain
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblServerName = new System.Windows.Forms.Label();
            this.txtServerName = new System.Windows.Forms.TextBox();
            this.lblUserName = new System.Windows.Forms.Label();
            this.txtUserName = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.lblDataBase = new System.Windows.Forms.Label();
            this.txtDataBase = new System.Windows.Forms.TextBox();
            this.lblShareDir = new System.Windows.Forms.Label();
            this.txtShareDir = new System.Windows.Forms.TextBox();
            this.lblShareUid = new System.Windows.Forms.Label();
            this.txtShareUid = new System.Windows.Forms.TextBox();
            this.lblSharePwd = new System.Windows.Forms.Label();
            this.txtSharePwd = new System.Windows.Forms.TextBox();
            this.lblWorkGroup = new System.Windows.Forms.Label();
            this.txtWorkGroup = new System.Windows.Forms.TextBox();
            this.lblLocalLogDir = new System.Windows.Forms.Label();
            this.txtLocalLogDir = new System.Windows.Forms.TextBox();
            this.lblBackUpDir = new System.Windows.Forms.Label();
            this.txtBackUpDir = new System.Windows.Forms.TextBox();
            this.lblExeTime = new System.Windows.Forms.Label();
            this.txtExeTime = new System.Windows.Forms.TextBox();
            this.lblExeTime2 = new System.Windows.Forms.Label();
            this.txtExeTime2 = new System.Windows.Forms.TextBox();
            this.lblTransSec = new System.Windows.Forms.Label();
            this.numTransSec = new System.Windows.Forms.NumericUpDown();
            this.lblBackUpDays = new System.Windows.Forms.Label();
            this.numBackUpDays = new System.Windows.Forms.NumericUpDown();
            this.chkIsLocal = new System.Windows.Forms.CheckBox();
            this.chkChangeSrc = new System.Windows.Forms.CheckBox();
            this.chkIsBackup = new System.Windows.Forms.CheckBox();
            this.chkIsCancelPresc = new System.Windows.Forms.CheckBox();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnTest = new System.Windows.Forms.Button();
            this.lblMsg = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.numTransSec)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numBackUpDays)).BeginInit();
            this.SuspendLayout();
            // 
            // lblServerName
            // 
            this.lblServerName.AutoSize = true;
            this.lblServerName.Location = new System.Drawing.Point(12, 18);
            this.lblServerName.Name = "lblServerName";
            this.lblServerName.TabIndex = 0;
            this.lblServerName.Text = "服务器：";
            // 
            // txtServerName
            // 
            this.txtServerName.Location = new System.Drawing.Point(120, 15);
            this.txtServerName.Name = "txtServerName";
            this.txtServerName.Size = new System.Drawing.Size(220, 21);
            this.txtServerName.TabIndex = 1;
            // 
            // lblUserName
            // 
            this.lblUserName.AutoSize = true;
            this.lblUserName.Location = new System.Drawing.Point(12, 45);
            this.lblUserName.Name = "lblUserName";
            this.lblUserName.TabIndex = 2;
            this.lblUserName.Text = "用户名：";
            // 
            // txtUserName
            // 
            this.txtUserName.Location = new System.Drawing.Point(120, 42);
            this.txtUserName.Name = "txtUserName";
            this.txtUserName.Size = new System.Drawing.Size(220, 21);
            this.txtUserName.TabIndex = 3;
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(12, 72);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.TabIndex = 4;
            this.lblPassword.Text = "密码：";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(120, 69);
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new System.Drawing.Size(220, 21);
            this.txtPassword.TabIndex = 5;
            // 
            // lblDataBase
            // 
            this.lblDataBase.AutoSize = true;
            this.lblDataBase.Location = new System.Drawing.Point(12, 99);
            this.lblDataBase.Name = "lblDataBase";
            this.lblDataBase.TabIndex = 6;
            this.lblDataBase.Text = "数据库：";
            // 
            // txtDataBase
            // 
            this.txtDataBase.Location = new System.Drawing.Point(120, 96);
            this.txtDataBase.Name = "txtDataBase";
            this.txtDataBase.Size = new System.Drawing.Size(220, 21);
            this.txtDataBase.TabIndex = 7;
            // 
            // lblShareDir
            // 
            this.lblShareDir.AutoSize = true;
            this.lblShareDir.Location = new System.Drawing.Point(12, 126);
            this.lblShareDir.Name = "lblShareDir";
            this.lblShareDir.TabIndex = 8;
            this.lblShareDir.Text = "共享目录：";
            // 
            // txtShareDir
            // 
            this.txtShareDir.Location = new System.Drawing.Point(120, 123);
            this.txtShareDir.Name = "txtShareDir";
            this.txtShareDir.Size = new System.Drawing.Size(220, 21);
            this.txtShareDir.TabIndex = 9;
            // 
            // lblShareUid
            // 
            this.lblShareUid.AutoSize = true;
            this.lblShareUid.Location = new System.Drawing.Point(12, 153);
            this.lblShareUid.Name = "lblShareUid";
            this.lblShareUid.TabIndex = 10;
            this.lblShareUid.Text = "共享用户：";
            // 
            // txtShareUid
            // 
            this.txtShareUid.Location = new System.Drawing.Point(120, 150);
            this.txtShareUid.Name = "txtShareUid";
            this.txtShareUid.Size = new System.Drawing.Size(220, 21);
            this.txtShareUid.TabIndex = 11;
            // 
            // lblSharePwd
            // 
            this.lblSharePwd.AutoSize = true;
            this.lblSharePwd.Location = new System.Drawing.Point(12, 180);
            this.lblSharePwd.Name = "lblSharePwd";
            this.lblSharePwd.TabIndex = 12;
            this.lblSharePwd.Text = "共享密码：";
            // 
            // txtSharePwd
            // 
            this.txtSharePwd.Location = new System.Drawing.Point(120, 177);
            this.txtSharePwd.PasswordChar = '*';
            this.txtSharePwd.Name = "txtSharePwd";
            this.txtSharePwd.Size = new System.Drawing.Size(220, 21);
            this.txtSharePwd.TabIndex = 13;
            // 
            // lblWorkGroup
            // 
            this.lblWorkGroup.AutoSize = true;
            this.lblWorkGroup.Location = new System.Drawing.Point(12, 207);
            this.lblWorkGroup.Name = "lblWorkGroup";
            this.lblWorkGroup.TabIndex = 14;
            this.lblWorkGroup.Text = "工作组：";
            // 
            // txtWorkGroup
            // 
            this.txtWorkGroup.Location = new System.Drawing.Point(120, 204);
            this.txtWorkGroup.Name = "txtWorkGroup";
            this.txtWorkGroup.Size = new System.Drawing.Size(220, 21);
            this.txtWorkGroup.TabIndex = 15;
            // 
            // lblLocalLogDir
            // 
            this.lblLocalLogDir.AutoSize = true;
            this.lblLocalLogDir.Location = new System.Drawing.Point(12, 234);
            this.lblLocalLogDir.Name = "lblLocalLogDir";
            this.lblLocalLogDir.TabIndex = 16;
            this.lblLocalLogDir.Text = "本地目录：";
            // 
            // txtLocalLogDir
            // 
            this.txtLocalLogDir.Location = new System.Drawing.Point(120, 231);
            this.txtLocalLogDir.Name = "txtLocalLogDir";
            this.txtLocalLogDir.Size = new System.Drawing.Size(220, 21);
            this.txtLocalLogDir.TabIndex = 17;
            // 
            // lblBackUpDir
            // 
            this.lblBackUpDir.AutoSize = true;
            this.lblBackUpDir.Location = new System.Drawing.Point(12, 261);
            this.lblBackUpDir.Name = "lblBackUpDir";
            this.lblBackUpDir.TabIndex = 18;
            this.lblBackUpDir.Text = "备份目录：";
            // 
            // txtBackUpDir
            // 
            this.txtBackUpDir.Location = new System.Drawing.Point(120, 258);
            this.txtBackUpDir.Name = "txtBackUpDir";
            this.txtBackUpDir.Size = new System.Drawing.Size(220, 21);
            this.txtBackUpDir.TabIndex = 19;
            // 
            // lblExeTime
            // 
            this.lblExeTime.AutoSize = true;
            this.lblExeTime.Location = new System.Drawing.Point(12, 288);
            this.lblExeTime.Name = "lblExeTime";
            this.lblExeTime.TabIndex = 20;
            this.lblExeTime.Text = "执行时间：";
            // 
            // txtExeTime
            // 
            this.txtExeTime.Location = new System.Drawing.Point(120, 285);
            this.txtExeTime.Name = "txtExeTime";
            this.txtExeTime.Size = new System.Drawing.Size(220, 21);
            this.txtExeTime.TabIndex = 21;
            // 
            // lblExeTime2
            // 
            this.lblExeTime2.AutoSize = true;
            this.lblExeTime2.Location = new System.Drawing.Point(12, 315);
            this.lblExeTime2.Name = "lblExeTime2";
            this.lblExeTime2.TabIndex = 22;
            this.lblExeTime2.Text = "执行时间2：";
            // 
            // txtExeTime2
            // 
            this.txtExeTime2.Location = new System.Drawing.Point(120, 312);
            this.txtExeTime2.Name = "txtExeTime2";
            this.txtExeTime2.Size = new System.Drawing.Size(220, 21);
            this.txtExeTime2.TabIndex = 23;
            // 
            // lblTransSec
            // 
            this.lblTransSec.AutoSize = true;
            this.lblTransSec.Location = new System.Drawing.Point(12, 342);
            this.lblTransSec.Name = "lblTransSec";
            this.lblTransSec.TabIndex = 24;
            this.lblTransSec.Text = "同步间隔(秒)：";
            // 
            // numTransSec
            // 
            this.numTransSec.Location = new System.Drawing.Point(120, 339);
            this.numTransSec.Maximum = new decimal(new int[] {
            86400,
            0,
            0,
            0});
            this.numTransSec.Name = "numTransSec";
            this.numTransSec.Size = new System.Drawing.Size(220, 21);
            this.numTransSec.TabIndex = 25;
            // 
            // lblBackUpDays
            // 
            this.lblBackUpDays.AutoSize = true;
            this.lblBackUpDays.Location = new System.Drawing.Point(12, 369);
            this.lblBackUpDays.Name = "lblBackUpDays";
            this.lblBackUpDays.TabIndex = 26;
            this.lblBackUpDays.Text = "备份保留天数：";
            // 
            // numBackUpDays
            // 
            this.numBackUpDays.Location = new System.Drawing.Point(120, 366);
            this.numBackUpDays.Maximum = new decimal(new int[] {
            3650,
            0,
            0,
            0});
            this.numBackUpDays.Name = "numBackUpDays";
            this.numBackUpDays.Size = new System.Drawing.Size(220, 21);
            this.numBackUpDays.TabIndex = 27;
            // 
            // chkIsLocal
            // 
            this.chkIsLocal.AutoSize = true;
            this.chkIsLocal.Location = new System.Drawing.Point(12, 393);
            this.chkIsLocal.Name = "chkIsLocal";
            this.chkIsLocal.TabIndex = 28;
            this.chkIsLocal.Text = "本地局域网拷贝";
            this.chkIsLocal.UseVisualStyleBackColor = true;
            // 
            // chkChangeSrc
            // 
            this.chkChangeSrc.AutoSize = true;
            this.chkChangeSrc.Location = new System.Drawing.Point(182, 393);
            this.chkChangeSrc.Name = "chkChangeSrc";
            this.chkChangeSrc.TabIndex = 29;
            this.chkChangeSrc.Text = "后台统计";
            this.chkChangeSrc.UseVisualStyleBackColor = true;
            // 
            // chkIsBackup
            // 
            this.chkIsBackup.AutoSize = true;
            this.chkIsBackup.Location = new System.Drawing.Point(12, 417);
            this.chkIsBackup.Name = "chkIsBackup";
            this.chkIsBackup.TabIndex = 30;
            this.chkIsBackup.Text = "备份数据库";
            this.chkIsBackup.UseVisualStyleBackColor = true;
            // 
            // chkIsCancelPresc
            // 
            this.chkIsCancelPresc.AutoSize = true;
            this.chkIsCancelPresc.Location = new System.Drawing.Point(182, 417);
            this.chkIsCancelPresc.Name = "chkIsCancelPresc";
            this.chkIsCancelPresc.TabIndex = 31;
            this.chkIsCancelPresc.Text = "作废处方";
            this.chkIsCancelPresc.UseVisualStyleBackColor = true;
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(120, 449);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(100, 25);
            this.btnSave.TabIndex = 32;
            this.btnSave.Text = "保存";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnTest
            // 
            this.btnTest.Location = new System.Drawing.Point(240, 449);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size(100, 25);
            this.btnTest.TabIndex = 33;
            this.btnTest.Text = "测试连接";
            this.btnTest.UseVisualStyleBackColor = true;
            this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
            // 
            // lblMsg
            // 
            this.lblMsg.Location = new System.Drawing.Point(12, 484);
            this.lblMsg.Name = "lblMsg";
            this.lblMsg.Size = new System.Drawing.Size(330, 60);
            this.lblMsg.TabIndex = 34;
            // 
            // FrmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(360, 554);
            this.Controls.Add(this.lblMsg);
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.chkIsCancelPresc);
            this.Controls.Add(this.chkIsBackup);
            this.Controls.Add(this.chkChangeSrc);
            this.Controls.Add(this.chkIsLocal);
            this.Controls.Add(this.numBackUpDays);
            this.Controls.Add(this.numTransSec);
            this.Controls.Add(this.txtExeTime2);
            this.Controls.Add(this.txtExeTime);
            this.Controls.Add(this.txtBackUpDir);
            this.Controls.Add(this.txtLocalLogDir);
            this.Controls.Add(this.txtWorkGroup);
            this.Controls.Add(this.txtSharePwd);
            this.Controls.Add(this.txtShareUid);
            this.Controls.Add(this.txtShareDir);
            this.Controls.Add(this.txtDataBase);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.txtUserName);
            this.Controls.Add(this.txtServerName);
            this.Controls.Add(this.lblBackUpDays);
            this.Controls.Add(this.lblTransSec);
            this.Controls.Add(this.lblExeTime2);
            this.Controls.Add(this.lblExeTime);
            this.Controls.Add(this.lblBackUpDir);
            this.Controls.Add(this.lblLocalLogDir);
            this.Controls.Add(this.lblWorkGroup);
            this.Controls.Add(this.lblSharePwd);
            this.Controls.Add(this.lblShareUid);
            this.Controls.Add(this.lblShareDir);
            this.Controls.Add(this.lblDataBase);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.lblUserName);
            this.Controls.Add(this.lblServerName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "FrmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "后台划价服务设置";
            this.Load += new System.EventHandler(this.FrmMain_Load);
            ((System.ComponentModel.ISupportInitialize)(this.numTransSec)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numBackUpDays)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblServerName;
        private System.Windows.Forms.TextBox txtServerName;
        private System.Windows.Forms.Label lblUserName;
        private System.Windows.Forms.TextBox txtUserName;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Label lblDataBase;
        private System.Windows.Forms.TextBox txtDataBase;
        private System.Windows.Forms.Label lblShareDir;
        private System.Windows.Forms.TextBox txtShareDir;
        private System.Windows.Forms.Label lblShareUid;
        private System.Windows.Forms.TextBox txtShareUid;
        private System.Windows.Forms.Label lblSharePwd;
        private System.Windows.Forms.TextBox txtSharePwd;
        private System.Windows.Forms.Label lblWorkGroup;
        private System.Windows.Forms.TextBox txtWorkGroup;
        private System.Windows.Forms.Label lblLocalLogDir;
        private System.Windows.Forms.TextBox txtLocalLogDir;
        private System.Windows.Forms.Label lblBackUpDir;
        private System.Windows.Forms.TextBox txtBackUpDir;
        private System.Windows.Forms.Label lblExeTime;
        private System.Windows.Forms.TextBox txtExeTime;
        private System.Windows.Forms.Label lblExeTime2;
        private System.Windows.Forms.TextBox txtExeTime2;
        private System.Windows.Forms.Label lblTransSec;
        private System.Windows.Forms.NumericUpDown numTransSec;
        private System.Windows.Forms.Label lblBackUpDays;
        private System.Windows.Forms.NumericUpDown numBackUpDays;
        private System.Windows.Forms.CheckBox chkIsLocal;
        private System.Windows.Forms.CheckBox chkChangeSrc;
        private System.Windows.Forms.CheckBox chkIsBackup;
        private System.Windows.Forms.CheckBox chkIsCancelPresc;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnTest;
        private System.Windows.Forms.Label lblMsg;
    }
}
