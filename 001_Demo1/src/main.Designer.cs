namespace Demo1
{
    partial class main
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(main));
            this.statusStrip2 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.tssl_HTxCnt = new System.Windows.Forms.ToolStripStatusLabel();
            this.tssl_HRxCnt = new System.Windows.Forms.ToolStripStatusLabel();
            this.tssl_KnxUdpStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.tssl_Version = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
            this.tssl_MgmUrl = new System.Windows.Forms.ToolStripStatusLabel();
            this.label1 = new System.Windows.Forms.Label();
            this.lv_DeviceList = new System.Windows.Forms.ListView();
            this.cm_DevList = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.连接设备ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.断开设备ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.测试速度ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cb_ProjectList = new System.Windows.Forms.ComboBox();
            this.button2 = new System.Windows.Forms.Button();
            this.tb_User = new System.Windows.Forms.TextBox();
            this.tb_Pwd = new System.Windows.Forms.TextBox();
            this.tm_baseTime = new System.Windows.Forms.Timer(this.components);
            this.tb_Company = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.tm_Repeat = new System.Windows.Forms.Timer(this.components);
            this.btn_Test = new System.Windows.Forms.Button();
            this.statusStrip2.SuspendLayout();
            this.cm_DevList.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusStrip2
            // 
            this.statusStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.tssl_HTxCnt,
            this.tssl_HRxCnt,
            this.tssl_KnxUdpStatus,
            this.tssl_Version,
            this.toolStripStatusLabel2,
            this.tssl_MgmUrl});
            this.statusStrip2.Location = new System.Drawing.Point(0, 308);
            this.statusStrip2.Name = "statusStrip2";
            this.statusStrip2.Size = new System.Drawing.Size(748, 22);
            this.statusStrip2.TabIndex = 5;
            this.statusStrip2.Text = "statusStrip2";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.AutoSize = false;
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(80, 17);
            this.toolStripStatusLabel1.Text = "Host状态";
            // 
            // tssl_HTxCnt
            // 
            this.tssl_HTxCnt.AutoSize = false;
            this.tssl_HTxCnt.Name = "tssl_HTxCnt";
            this.tssl_HTxCnt.Size = new System.Drawing.Size(100, 17);
            // 
            // tssl_HRxCnt
            // 
            this.tssl_HRxCnt.AutoSize = false;
            this.tssl_HRxCnt.Name = "tssl_HRxCnt";
            this.tssl_HRxCnt.Size = new System.Drawing.Size(100, 17);
            // 
            // tssl_KnxUdpStatus
            // 
            this.tssl_KnxUdpStatus.AutoSize = false;
            this.tssl_KnxUdpStatus.Name = "tssl_KnxUdpStatus";
            this.tssl_KnxUdpStatus.Size = new System.Drawing.Size(131, 17);
            // 
            // tssl_Version
            // 
            this.tssl_Version.AutoSize = false;
            this.tssl_Version.Name = "tssl_Version";
            this.tssl_Version.Size = new System.Drawing.Size(50, 17);
            // 
            // toolStripStatusLabel2
            // 
            this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
            this.toolStripStatusLabel2.Size = new System.Drawing.Size(56, 17);
            this.toolStripStatusLabel2.Text = "检查版本";
            this.toolStripStatusLabel2.Click += new System.EventHandler(this.ToolStripStatusLabel2_Click);
            // 
            // tssl_MgmUrl
            // 
            this.tssl_MgmUrl.Name = "tssl_MgmUrl";
            this.tssl_MgmUrl.Size = new System.Drawing.Size(0, 17);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(567, 113);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(41, 12);
            this.label1.TabIndex = 7;
            this.label1.Text = "label1";
            // 
            // lv_DeviceList
            // 
            this.lv_DeviceList.ContextMenuStrip = this.cm_DevList;
            this.lv_DeviceList.FullRowSelect = true;
            this.lv_DeviceList.GridLines = true;
            this.lv_DeviceList.Location = new System.Drawing.Point(12, 51);
            this.lv_DeviceList.Name = "lv_DeviceList";
            this.lv_DeviceList.Size = new System.Drawing.Size(724, 222);
            this.lv_DeviceList.TabIndex = 8;
            this.lv_DeviceList.UseCompatibleStateImageBehavior = false;
            this.lv_DeviceList.SelectedIndexChanged += new System.EventHandler(this.lv_DeviceList_SelectedIndexChanged);
            // 
            // cm_DevList
            // 
            this.cm_DevList.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.连接设备ToolStripMenuItem,
            this.断开设备ToolStripMenuItem,
            this.测试速度ToolStripMenuItem});
            this.cm_DevList.Name = "cm_DevList";
            this.cm_DevList.Size = new System.Drawing.Size(125, 70);
            // 
            // 连接设备ToolStripMenuItem
            // 
            this.连接设备ToolStripMenuItem.Name = "连接设备ToolStripMenuItem";
            this.连接设备ToolStripMenuItem.Size = new System.Drawing.Size(124, 22);
            this.连接设备ToolStripMenuItem.Text = "连接设备";
            this.连接设备ToolStripMenuItem.Click += new System.EventHandler(this.连接设备ToolStripMenuItem_Click);
            // 
            // 断开设备ToolStripMenuItem
            // 
            this.断开设备ToolStripMenuItem.Name = "断开设备ToolStripMenuItem";
            this.断开设备ToolStripMenuItem.Size = new System.Drawing.Size(124, 22);
            this.断开设备ToolStripMenuItem.Text = "断开设备";
            this.断开设备ToolStripMenuItem.Click += new System.EventHandler(this.断开设备ToolStripMenuItem_Click);
            // 
            // 测试速度ToolStripMenuItem
            // 
            this.测试速度ToolStripMenuItem.Name = "测试速度ToolStripMenuItem";
            this.测试速度ToolStripMenuItem.Size = new System.Drawing.Size(124, 22);
            this.测试速度ToolStripMenuItem.Text = "测试速度";
            this.测试速度ToolStripMenuItem.Click += new System.EventHandler(this.测试速度ToolStripMenuItem_Click);
            // 
            // cb_ProjectList
            // 
            this.cb_ProjectList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_ProjectList.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.cb_ProjectList.FormattingEnabled = true;
            this.cb_ProjectList.Location = new System.Drawing.Point(524, 23);
            this.cb_ProjectList.Name = "cb_ProjectList";
            this.cb_ProjectList.Size = new System.Drawing.Size(115, 20);
            this.cb_ProjectList.TabIndex = 9;
            this.cb_ProjectList.SelectedIndexChanged += new System.EventHandler(this.cb_ProjectList_SelectedIndexChanged);
            // 
            // button2
            // 
            this.button2.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.button2.Location = new System.Drawing.Point(380, 21);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(59, 23);
            this.button2.TabIndex = 10;
            this.button2.Text = "登陆";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // tb_User
            // 
            this.tb_User.Location = new System.Drawing.Point(139, 24);
            this.tb_User.MaxLength = 20;
            this.tb_User.Name = "tb_User";
            this.tb_User.Size = new System.Drawing.Size(108, 21);
            this.tb_User.TabIndex = 11;
            // 
            // tb_Pwd
            // 
            this.tb_Pwd.Location = new System.Drawing.Point(266, 23);
            this.tb_Pwd.MaxLength = 20;
            this.tb_Pwd.Name = "tb_Pwd";
            this.tb_Pwd.PasswordChar = '*';
            this.tb_Pwd.Size = new System.Drawing.Size(108, 21);
            this.tb_Pwd.TabIndex = 12;
            // 
            // tm_baseTime
            // 
            this.tm_baseTime.Enabled = true;
            this.tm_baseTime.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // tb_Company
            // 
            this.tb_Company.Location = new System.Drawing.Point(12, 24);
            this.tb_Company.MaxLength = 20;
            this.tb_Company.Name = "tb_Company";
            this.tb_Company.Size = new System.Drawing.Size(108, 21);
            this.tb_Company.TabIndex = 15;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(18, 7);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(53, 12);
            this.label2.TabIndex = 16;
            this.label2.Text = "公司名称";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(141, 7);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(41, 12);
            this.label3.TabIndex = 17;
            this.label3.Text = "工程师";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(264, 7);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(65, 12);
            this.label4.TabIndex = 18;
            this.label4.Text = "工程师密码";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(456, 26);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(53, 12);
            this.label5.TabIndex = 19;
            this.label5.Text = "工程列表";
            // 
            // tm_Repeat
            // 
            this.tm_Repeat.Enabled = true;
            this.tm_Repeat.Interval = 50;
            this.tm_Repeat.Tick += new System.EventHandler(this.tm_Repeat_Tick);
            // 
            // btn_Test
            // 
            this.btn_Test.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btn_Test.Location = new System.Drawing.Point(645, 21);
            this.btn_Test.Name = "btn_Test";
            this.btn_Test.Size = new System.Drawing.Size(91, 23);
            this.btn_Test.TabIndex = 23;
            this.btn_Test.Text = "连接测试";
            this.btn_Test.UseVisualStyleBackColor = true;
            this.btn_Test.Click += new System.EventHandler(this.Button1_Click);
            // 
            // main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(748, 330);
            this.Controls.Add(this.btn_Test);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tb_Company);
            this.Controls.Add(this.tb_Pwd);
            this.Controls.Add(this.tb_User);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.cb_ProjectList);
            this.Controls.Add(this.lv_DeviceList);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.statusStrip2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "main";
            this.Text = "KNXnetIP 设备管理 V1.1";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.statusStrip2.ResumeLayout(false);
            this.statusStrip2.PerformLayout();
            this.cm_DevList.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.StatusStrip statusStrip2;
        private System.Windows.Forms.ToolStripStatusLabel tssl_KnxUdpStatus;
        private System.Windows.Forms.ToolStripStatusLabel tssl_HTxCnt;
        private System.Windows.Forms.ToolStripStatusLabel tssl_HRxCnt;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListView lv_DeviceList;
        private System.Windows.Forms.ComboBox cb_ProjectList;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.TextBox tb_User;
        private System.Windows.Forms.TextBox tb_Pwd;
        private System.Windows.Forms.Timer tm_baseTime;
        private System.Windows.Forms.ContextMenuStrip cm_DevList;
        private System.Windows.Forms.ToolStripMenuItem 连接设备ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 断开设备ToolStripMenuItem;
        private System.Windows.Forms.TextBox tb_Company;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ToolStripStatusLabel tssl_Version;
        private System.Windows.Forms.ToolStripMenuItem 测试速度ToolStripMenuItem;
        private System.Windows.Forms.Timer tm_Repeat;
        private System.Windows.Forms.Button btn_Test;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel2;
        private System.Windows.Forms.ToolStripStatusLabel tssl_MgmUrl;
    }
}
