namespace FWUtility
{
    partial class FW_Utility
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FW_Utility));
            this.Devices = new System.Windows.Forms.TabControl();
            this.Device1 = new System.Windows.Forms.TabPage();
            this.tbOutput = new System.Windows.Forms.TextBox();
            this.fwBox = new System.Windows.Forms.ComboBox();
            this.messagebox = new System.Windows.Forms.TextBox();
            this.ClearLogsButton = new System.Windows.Forms.Button();
            this.panel7 = new System.Windows.Forms.Panel();
            this.compat = new System.Windows.Forms.TextBox();
            this.compatTB = new System.Windows.Forms.TextBox();
            this.connectedDevicesList = new System.Windows.Forms.ListBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.connectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.enableLog = new System.Windows.Forms.ToolStripMenuItem();
            this.bypassVersionChecking = new System.Windows.Forms.ToolStripMenuItem();
            this.autoLoadLine = new System.Windows.Forms.ToolStripSeparator();
            this.connectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.uSBToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.rescanForDevicesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.serialToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bTMagToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.kioskIIIIVToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.k100ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.l100ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.miniSmartIIToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.nEO2ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.secureMagToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.spectrumProToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.vendiToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.vendIIIToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.vP8800ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.vP3300ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.l80ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.iPToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.nEO2ToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.connectUsingTLS12ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.connectWithoutTLS12ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.disconnectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.useDefaultBaudRateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.baudRateToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.bDefault = new System.Windows.Forms.ToolStripMenuItem();
            this.b2400 = new System.Windows.Forms.ToolStripMenuItem();
            this.b4800 = new System.Windows.Forms.ToolStripMenuItem();
            this.b9600 = new System.Windows.Forms.ToolStripMenuItem();
            this.b19200 = new System.Windows.Forms.ToolStripMenuItem();
            this.b38400 = new System.Windows.Forms.ToolStripMenuItem();
            this.b57600 = new System.Windows.Forms.ToolStripMenuItem();
            this.b115200 = new System.Windows.Forms.ToolStripMenuItem();
            this.baudRateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.standbyModeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.wakeAllDevicesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.wakeDeviceByMACToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToMainMenuToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.panel3 = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.prog = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.Devices.SuspendLayout();
            this.Device1.SuspendLayout();
            this.panel7.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // Devices
            // 
            this.Devices.Controls.Add(this.Device1);
            this.Devices.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Devices.Location = new System.Drawing.Point(0, 0);
            this.Devices.Margin = new System.Windows.Forms.Padding(4);
            this.Devices.Name = "Devices";
            this.Devices.SelectedIndex = 0;
            this.Devices.Size = new System.Drawing.Size(784, 869);
            this.Devices.TabIndex = 81;
            this.Devices.Tag = "message";
            this.Devices.SelectedIndexChanged += new System.EventHandler(this.Devices_SelectedIndexChanged);
            // 
            // Device1
            // 
            this.Device1.BackColor = System.Drawing.Color.LightGray;
            this.Device1.Controls.Add(this.tbOutput);
            this.Device1.Controls.Add(this.fwBox);
            this.Device1.Controls.Add(this.messagebox);
            this.Device1.Controls.Add(this.ClearLogsButton);
            this.Device1.Location = new System.Drawing.Point(8, 39);
            this.Device1.Margin = new System.Windows.Forms.Padding(4);
            this.Device1.Name = "Device1";
            this.Device1.Padding = new System.Windows.Forms.Padding(4);
            this.Device1.Size = new System.Drawing.Size(768, 822);
            this.Device1.TabIndex = 0;
            this.Device1.Text = "No Device";
            // 
            // tbOutput
            // 
            this.tbOutput.BackColor = System.Drawing.SystemColors.HighlightText;
            this.tbOutput.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbOutput.Location = new System.Drawing.Point(4, 86);
            this.tbOutput.Margin = new System.Windows.Forms.Padding(4, 6, 4, 6);
            this.tbOutput.Multiline = true;
            this.tbOutput.Name = "tbOutput";
            this.tbOutput.ReadOnly = true;
            this.tbOutput.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.tbOutput.Size = new System.Drawing.Size(760, 672);
            this.tbOutput.TabIndex = 63;
            this.tbOutput.Tag = "result";
            // 
            // fwBox
            // 
            this.fwBox.BackColor = System.Drawing.SystemColors.Info;
            this.fwBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.fwBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.fwBox.FormattingEnabled = true;
            this.fwBox.Location = new System.Drawing.Point(4, 48);
            this.fwBox.Margin = new System.Windows.Forms.Padding(6);
            this.fwBox.Name = "fwBox";
            this.fwBox.Size = new System.Drawing.Size(760, 38);
            this.fwBox.TabIndex = 85;
            this.fwBox.Tag = "select";
            this.fwBox.SelectedIndexChanged += new System.EventHandler(this.fwBox_SelectedIndexChanged);
            // 
            // messagebox
            // 
            this.messagebox.BackColor = System.Drawing.Color.Black;
            this.messagebox.Dock = System.Windows.Forms.DockStyle.Top;
            this.messagebox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.messagebox.ForeColor = System.Drawing.Color.White;
            this.messagebox.Location = new System.Drawing.Point(4, 4);
            this.messagebox.Margin = new System.Windows.Forms.Padding(6);
            this.messagebox.Multiline = true;
            this.messagebox.Name = "messagebox";
            this.messagebox.ReadOnly = true;
            this.messagebox.Size = new System.Drawing.Size(760, 44);
            this.messagebox.TabIndex = 84;
            this.messagebox.Tag = "message";
            this.messagebox.Text = "Waiting For Device Connection";
            this.messagebox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.messagebox.TextChanged += new System.EventHandler(this.messagebox_TextChanged);
            // 
            // ClearLogsButton
            // 
            this.ClearLogsButton.BackColor = System.Drawing.Color.MintCream;
            this.ClearLogsButton.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ClearLogsButton.Enabled = false;
            this.ClearLogsButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ClearLogsButton.Location = new System.Drawing.Point(4, 758);
            this.ClearLogsButton.Margin = new System.Windows.Forms.Padding(4, 6, 4, 6);
            this.ClearLogsButton.Name = "ClearLogsButton";
            this.ClearLogsButton.Size = new System.Drawing.Size(760, 60);
            this.ClearLogsButton.TabIndex = 83;
            this.ClearLogsButton.Tag = "No Device";
            this.ClearLogsButton.Text = "Update Device";
            this.ClearLogsButton.UseVisualStyleBackColor = false;
            this.ClearLogsButton.Click += new System.EventHandler(this.btnClearLogs_Click_1);
            // 
            // panel7
            // 
            this.panel7.BackColor = System.Drawing.Color.SeaShell;
            this.panel7.Controls.Add(this.compat);
            this.panel7.Controls.Add(this.compatTB);
            this.panel7.Controls.Add(this.connectedDevicesList);
            this.panel7.Controls.Add(this.textBox1);
            this.panel7.Controls.Add(this.menuStrip1);
            this.panel7.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel7.Location = new System.Drawing.Point(0, 0);
            this.panel7.Margin = new System.Windows.Forms.Padding(4, 6, 4, 6);
            this.panel7.Name = "panel7";
            this.panel7.Size = new System.Drawing.Size(290, 1150);
            this.panel7.TabIndex = 108;
            // 
            // compat
            // 
            this.compat.Dock = System.Windows.Forms.DockStyle.Fill;
            this.compat.Location = new System.Drawing.Point(0, 607);
            this.compat.Margin = new System.Windows.Forms.Padding(6);
            this.compat.Multiline = true;
            this.compat.Name = "compat";
            this.compat.Size = new System.Drawing.Size(290, 543);
            this.compat.TabIndex = 117;
            // 
            // compatTB
            // 
            this.compatTB.BackColor = System.Drawing.Color.Black;
            this.compatTB.Dock = System.Windows.Forms.DockStyle.Top;
            this.compatTB.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.compatTB.ForeColor = System.Drawing.Color.White;
            this.compatTB.Location = new System.Drawing.Point(0, 563);
            this.compatTB.Margin = new System.Windows.Forms.Padding(6);
            this.compatTB.Multiline = true;
            this.compatTB.Name = "compatTB";
            this.compatTB.ReadOnly = true;
            this.compatTB.Size = new System.Drawing.Size(290, 44);
            this.compatTB.TabIndex = 116;
            this.compatTB.Tag = "message";
            this.compatTB.Text = "Compatibility";
            this.compatTB.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // connectedDevicesList
            // 
            this.connectedDevicesList.BackColor = System.Drawing.Color.Honeydew;
            this.connectedDevicesList.Dock = System.Windows.Forms.DockStyle.Top;
            this.connectedDevicesList.FormattingEnabled = true;
            this.connectedDevicesList.ItemHeight = 25;
            this.connectedDevicesList.Location = new System.Drawing.Point(0, 84);
            this.connectedDevicesList.Margin = new System.Windows.Forms.Padding(4, 6, 4, 6);
            this.connectedDevicesList.Name = "connectedDevicesList";
            this.connectedDevicesList.Size = new System.Drawing.Size(290, 479);
            this.connectedDevicesList.TabIndex = 110;
            this.connectedDevicesList.SelectedIndexChanged += new System.EventHandler(this.connectedDevicesList_SelectedIndexChanged);
            // 
            // textBox1
            // 
            this.textBox1.BackColor = System.Drawing.Color.Black;
            this.textBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.textBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBox1.ForeColor = System.Drawing.Color.White;
            this.textBox1.Location = new System.Drawing.Point(0, 40);
            this.textBox1.Margin = new System.Windows.Forms.Padding(6);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.Size = new System.Drawing.Size(290, 44);
            this.textBox1.TabIndex = 115;
            this.textBox1.Tag = "message";
            this.textBox1.Text = "Device List";
            this.textBox1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // menuStrip1
            // 
            this.menuStrip1.BackColor = System.Drawing.SystemColors.Control;
            this.menuStrip1.GripMargin = new System.Windows.Forms.Padding(2, 2, 0, 2);
            this.menuStrip1.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.connectionToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Padding = new System.Windows.Forms.Padding(8, 2, 0, 2);
            this.menuStrip1.Size = new System.Drawing.Size(290, 40);
            this.menuStrip1.TabIndex = 114;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // connectionToolStripMenuItem
            // 
            this.connectionToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.enableLog,
            this.bypassVersionChecking,
            this.autoLoadLine,
            this.connectToolStripMenuItem,
            this.disconnectToolStripMenuItem,
            this.toolStripMenuItem1,
            this.useDefaultBaudRateToolStripMenuItem,
            this.baudRateToolStripMenuItem,
            this.toolStripMenuItem2,
            this.exitToMainMenuToolStripMenuItem});
            this.connectionToolStripMenuItem.Name = "connectionToolStripMenuItem";
            this.connectionToolStripMenuItem.Size = new System.Drawing.Size(98, 36);
            this.connectionToolStripMenuItem.Text = "Menu";
            // 
            // enableLog
            // 
            this.enableLog.Name = "enableLog";
            this.enableLog.Size = new System.Drawing.Size(444, 44);
            this.enableLog.Text = "Enable Log";
            this.enableLog.Click += new System.EventHandler(this.enableLogToolStripMenuItem_Click);
            // 
            // bypassVersionChecking
            // 
            this.bypassVersionChecking.Name = "bypassVersionChecking";
            this.bypassVersionChecking.Size = new System.Drawing.Size(444, 44);
            this.bypassVersionChecking.Text = "Bypass Version Checking";
            this.bypassVersionChecking.Click += new System.EventHandler(this.bypassVersionChecking_Click);
            // 
            // autoLoadLine
            // 
            this.autoLoadLine.Name = "autoLoadLine";
            this.autoLoadLine.Size = new System.Drawing.Size(441, 6);
            this.autoLoadLine.Visible = false;
            // 
            // connectToolStripMenuItem
            // 
            this.connectToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.uSBToolStripMenuItem,
            this.serialToolStripMenuItem,
            this.iPToolStripMenuItem});
            this.connectToolStripMenuItem.Name = "connectToolStripMenuItem";
            this.connectToolStripMenuItem.Size = new System.Drawing.Size(444, 44);
            this.connectToolStripMenuItem.Text = "Connect To Device";
            // 
            // uSBToolStripMenuItem
            // 
            this.uSBToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.rescanForDevicesToolStripMenuItem});
            this.uSBToolStripMenuItem.Name = "uSBToolStripMenuItem";
            this.uSBToolStripMenuItem.Size = new System.Drawing.Size(256, 44);
            this.uSBToolStripMenuItem.Text = "USB";
            // 
            // rescanForDevicesToolStripMenuItem
            // 
            this.rescanForDevicesToolStripMenuItem.Name = "rescanForDevicesToolStripMenuItem";
            this.rescanForDevicesToolStripMenuItem.Size = new System.Drawing.Size(348, 44);
            this.rescanForDevicesToolStripMenuItem.Text = "Rescan for Devices";
            this.rescanForDevicesToolStripMenuItem.Click += new System.EventHandler(this.rescanForDevicesToolStripMenuItem_Click);
            // 
            // serialToolStripMenuItem
            // 
            this.serialToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.bTMagToolStripMenuItem,
            this.kioskIIIIVToolStripMenuItem,
            this.k100ToolStripMenuItem,
            this.l100ToolStripMenuItem,
            this.miniSmartIIToolStripMenuItem,
            this.nEO2ToolStripMenuItem,
            this.secureMagToolStripMenuItem,
            this.spectrumProToolStripMenuItem,
            this.vendiToolStripMenuItem,
            this.vendIIIToolStripMenuItem,
            this.vP8800ToolStripMenuItem,
            this.vP3300ToolStripMenuItem,
            this.l80ToolStripMenuItem});
            this.serialToolStripMenuItem.Name = "serialToolStripMenuItem";
            this.serialToolStripMenuItem.Size = new System.Drawing.Size(256, 44);
            this.serialToolStripMenuItem.Text = "Serial Port";
            // 
            // bTMagToolStripMenuItem
            // 
            this.bTMagToolStripMenuItem.Name = "bTMagToolStripMenuItem";
            this.bTMagToolStripMenuItem.Size = new System.Drawing.Size(286, 44);
            this.bTMagToolStripMenuItem.Text = "BTMag";
            this.bTMagToolStripMenuItem.Click += new System.EventHandler(this.bTMagToolStripMenuItem_Click);
            // 
            // kioskIIIIVToolStripMenuItem
            // 
            this.kioskIIIIVToolStripMenuItem.Name = "kioskIIIIVToolStripMenuItem";
            this.kioskIIIIVToolStripMenuItem.Size = new System.Drawing.Size(286, 44);
            this.kioskIIIIVToolStripMenuItem.Text = "KioskIII";
            this.kioskIIIIVToolStripMenuItem.Click += new System.EventHandler(this.bTMagToolStripMenuItem_Click);
            // 
            // k100ToolStripMenuItem
            // 
            this.k100ToolStripMenuItem.Name = "k100ToolStripMenuItem";
            this.k100ToolStripMenuItem.Size = new System.Drawing.Size(286, 44);
            this.k100ToolStripMenuItem.Text = "K100";
            this.k100ToolStripMenuItem.Click += new System.EventHandler(this.bTMagToolStripMenuItem_Click);
            // 
            // l100ToolStripMenuItem
            // 
            this.l100ToolStripMenuItem.Name = "l100ToolStripMenuItem";
            this.l100ToolStripMenuItem.Size = new System.Drawing.Size(286, 44);
            this.l100ToolStripMenuItem.Text = "L100";
            this.l100ToolStripMenuItem.Click += new System.EventHandler(this.bTMagToolStripMenuItem_Click);
            // 
            // miniSmartIIToolStripMenuItem
            // 
            this.miniSmartIIToolStripMenuItem.Name = "miniSmartIIToolStripMenuItem";
            this.miniSmartIIToolStripMenuItem.Size = new System.Drawing.Size(286, 44);
            this.miniSmartIIToolStripMenuItem.Text = "MiniSmartII";
            this.miniSmartIIToolStripMenuItem.Click += new System.EventHandler(this.bTMagToolStripMenuItem_Click);
            // 
            // nEO2ToolStripMenuItem
            // 
            this.nEO2ToolStripMenuItem.Name = "nEO2ToolStripMenuItem";
            this.nEO2ToolStripMenuItem.Size = new System.Drawing.Size(286, 44);
            this.nEO2ToolStripMenuItem.Text = "NEO2";
            this.nEO2ToolStripMenuItem.Click += new System.EventHandler(this.bTMagToolStripMenuItem_Click);
            // 
            // secureMagToolStripMenuItem
            // 
            this.secureMagToolStripMenuItem.Name = "secureMagToolStripMenuItem";
            this.secureMagToolStripMenuItem.Size = new System.Drawing.Size(286, 44);
            this.secureMagToolStripMenuItem.Text = "SecureMag";
            this.secureMagToolStripMenuItem.Click += new System.EventHandler(this.bTMagToolStripMenuItem_Click);
            // 
            // spectrumProToolStripMenuItem
            // 
            this.spectrumProToolStripMenuItem.Name = "spectrumProToolStripMenuItem";
            this.spectrumProToolStripMenuItem.Size = new System.Drawing.Size(286, 44);
            this.spectrumProToolStripMenuItem.Text = "SpectrumPro";
            this.spectrumProToolStripMenuItem.Click += new System.EventHandler(this.bTMagToolStripMenuItem_Click);
            // 
            // vendiToolStripMenuItem
            // 
            this.vendiToolStripMenuItem.Name = "vendiToolStripMenuItem";
            this.vendiToolStripMenuItem.Size = new System.Drawing.Size(286, 44);
            this.vendiToolStripMenuItem.Text = "Vendi";
            this.vendiToolStripMenuItem.Click += new System.EventHandler(this.bTMagToolStripMenuItem_Click);
            // 
            // vendIIIToolStripMenuItem
            // 
            this.vendIIIToolStripMenuItem.Name = "vendIIIToolStripMenuItem";
            this.vendIIIToolStripMenuItem.Size = new System.Drawing.Size(286, 44);
            this.vendIIIToolStripMenuItem.Text = "VendIII";
            this.vendIIIToolStripMenuItem.Click += new System.EventHandler(this.bTMagToolStripMenuItem_Click);
            // 
            // vP8800ToolStripMenuItem
            // 
            this.vP8800ToolStripMenuItem.Name = "vP8800ToolStripMenuItem";
            this.vP8800ToolStripMenuItem.Size = new System.Drawing.Size(286, 44);
            this.vP8800ToolStripMenuItem.Text = "VP8800";
            this.vP8800ToolStripMenuItem.Click += new System.EventHandler(this.bTMagToolStripMenuItem_Click);
            // 
            // vP3300ToolStripMenuItem
            // 
            this.vP3300ToolStripMenuItem.Name = "vP3300ToolStripMenuItem";
            this.vP3300ToolStripMenuItem.Size = new System.Drawing.Size(286, 44);
            this.vP3300ToolStripMenuItem.Text = "VP3300";
            this.vP3300ToolStripMenuItem.Click += new System.EventHandler(this.bTMagToolStripMenuItem_Click);
            // 
            // l80ToolStripMenuItem
            // 
            this.l80ToolStripMenuItem.Name = "l80ToolStripMenuItem";
            this.l80ToolStripMenuItem.Size = new System.Drawing.Size(286, 44);
            this.l80ToolStripMenuItem.Text = "L80";
            this.l80ToolStripMenuItem.Click += new System.EventHandler(this.bTMagToolStripMenuItem_Click);
            // 
            // iPToolStripMenuItem
            // 
            this.iPToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.nEO2ToolStripMenuItem1});
            this.iPToolStripMenuItem.Name = "iPToolStripMenuItem";
            this.iPToolStripMenuItem.Size = new System.Drawing.Size(256, 44);
            this.iPToolStripMenuItem.Text = "IP";
            // 
            // nEO2ToolStripMenuItem1
            // 
            this.nEO2ToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.connectUsingTLS12ToolStripMenuItem,
            this.connectWithoutTLS12ToolStripMenuItem});
            this.nEO2ToolStripMenuItem1.Name = "nEO2ToolStripMenuItem1";
            this.nEO2ToolStripMenuItem1.Size = new System.Drawing.Size(229, 44);
            this.nEO2ToolStripMenuItem1.Text = "VP6800";
            // 
            // connectUsingTLS12ToolStripMenuItem
            // 
            this.connectUsingTLS12ToolStripMenuItem.Name = "connectUsingTLS12ToolStripMenuItem";
            this.connectUsingTLS12ToolStripMenuItem.Size = new System.Drawing.Size(243, 44);
            this.connectUsingTLS12ToolStripMenuItem.Text = "TLS 1.2";
            this.connectUsingTLS12ToolStripMenuItem.Click += new System.EventHandler(this.connectUsingTLS12ToolStripMenuItem_Click);
            // 
            // connectWithoutTLS12ToolStripMenuItem
            // 
            this.connectWithoutTLS12ToolStripMenuItem.Name = "connectWithoutTLS12ToolStripMenuItem";
            this.connectWithoutTLS12ToolStripMenuItem.Size = new System.Drawing.Size(243, 44);
            this.connectWithoutTLS12ToolStripMenuItem.Text = "Standard";
            this.connectWithoutTLS12ToolStripMenuItem.Click += new System.EventHandler(this.connectWithoutTLS12ToolStripMenuItem_Click);
            // 
            // disconnectToolStripMenuItem
            // 
            this.disconnectToolStripMenuItem.Name = "disconnectToolStripMenuItem";
            this.disconnectToolStripMenuItem.Size = new System.Drawing.Size(444, 44);
            this.disconnectToolStripMenuItem.Text = "Disconnect Selected Device";
            this.disconnectToolStripMenuItem.Click += new System.EventHandler(this.disconnectToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(441, 6);
            // 
            // useDefaultBaudRateToolStripMenuItem
            // 
            this.useDefaultBaudRateToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.baudRateToolStripMenuItem1});
            this.useDefaultBaudRateToolStripMenuItem.Name = "useDefaultBaudRateToolStripMenuItem";
            this.useDefaultBaudRateToolStripMenuItem.Size = new System.Drawing.Size(444, 44);
            this.useDefaultBaudRateToolStripMenuItem.Text = "Serial Port Options";
            // 
            // baudRateToolStripMenuItem1
            // 
            this.baudRateToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.bDefault,
            this.b2400,
            this.b4800,
            this.b9600,
            this.b19200,
            this.b38400,
            this.b57600,
            this.b115200});
            this.baudRateToolStripMenuItem1.Name = "baudRateToolStripMenuItem1";
            this.baudRateToolStripMenuItem1.Size = new System.Drawing.Size(257, 44);
            this.baudRateToolStripMenuItem1.Text = "Baud Rate";
            // 
            // bDefault
            // 
            this.bDefault.Checked = true;
            this.bDefault.CheckState = System.Windows.Forms.CheckState.Checked;
            this.bDefault.Name = "bDefault";
            this.bDefault.Size = new System.Drawing.Size(417, 44);
            this.bDefault.Text = "Use Device Default Value";
            this.bDefault.Click += new System.EventHandler(this.bDefault_Click);
            // 
            // b2400
            // 
            this.b2400.Name = "b2400";
            this.b2400.Size = new System.Drawing.Size(417, 44);
            this.b2400.Text = "2400";
            this.b2400.Click += new System.EventHandler(this.bDefault_Click);
            // 
            // b4800
            // 
            this.b4800.Name = "b4800";
            this.b4800.Size = new System.Drawing.Size(417, 44);
            this.b4800.Text = "4800";
            this.b4800.Click += new System.EventHandler(this.bDefault_Click);
            // 
            // b9600
            // 
            this.b9600.Name = "b9600";
            this.b9600.Size = new System.Drawing.Size(417, 44);
            this.b9600.Text = "9600";
            this.b9600.Click += new System.EventHandler(this.bDefault_Click);
            // 
            // b19200
            // 
            this.b19200.Name = "b19200";
            this.b19200.Size = new System.Drawing.Size(417, 44);
            this.b19200.Text = "19200";
            this.b19200.Click += new System.EventHandler(this.bDefault_Click);
            // 
            // b38400
            // 
            this.b38400.Name = "b38400";
            this.b38400.Size = new System.Drawing.Size(417, 44);
            this.b38400.Text = "38400";
            this.b38400.Click += new System.EventHandler(this.bDefault_Click);
            // 
            // b57600
            // 
            this.b57600.Name = "b57600";
            this.b57600.Size = new System.Drawing.Size(417, 44);
            this.b57600.Text = "57600";
            this.b57600.Click += new System.EventHandler(this.bDefault_Click);
            // 
            // b115200
            // 
            this.b115200.Name = "b115200";
            this.b115200.Size = new System.Drawing.Size(417, 44);
            this.b115200.Text = "115200";
            this.b115200.Click += new System.EventHandler(this.bDefault_Click);
            // 
            // baudRateToolStripMenuItem
            // 
            this.baudRateToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.standbyModeToolStripMenuItem,
            this.wakeAllDevicesToolStripMenuItem,
            this.wakeDeviceByMACToolStripMenuItem});
            this.baudRateToolStripMenuItem.Name = "baudRateToolStripMenuItem";
            this.baudRateToolStripMenuItem.Size = new System.Drawing.Size(444, 44);
            this.baudRateToolStripMenuItem.Text = "IP Options";
            // 
            // standbyModeToolStripMenuItem
            // 
            this.standbyModeToolStripMenuItem.Name = "standbyModeToolStripMenuItem";
            this.standbyModeToolStripMenuItem.Size = new System.Drawing.Size(469, 44);
            this.standbyModeToolStripMenuItem.Text = "Put Device In Standby Mode";
            this.standbyModeToolStripMenuItem.Click += new System.EventHandler(this.standbyModeToolStripMenuItem_Click);
            // 
            // wakeAllDevicesToolStripMenuItem
            // 
            this.wakeAllDevicesToolStripMenuItem.Name = "wakeAllDevicesToolStripMenuItem";
            this.wakeAllDevicesToolStripMenuItem.Size = new System.Drawing.Size(469, 44);
            this.wakeAllDevicesToolStripMenuItem.Text = "Wake Device by IP Address";
            this.wakeAllDevicesToolStripMenuItem.Click += new System.EventHandler(this.wakeAllDevicesToolStripMenuItem_Click);
            // 
            // wakeDeviceByMACToolStripMenuItem
            // 
            this.wakeDeviceByMACToolStripMenuItem.Name = "wakeDeviceByMACToolStripMenuItem";
            this.wakeDeviceByMACToolStripMenuItem.Size = new System.Drawing.Size(469, 44);
            this.wakeDeviceByMACToolStripMenuItem.Text = "Wake Device by MAC Address";
            this.wakeDeviceByMACToolStripMenuItem.Click += new System.EventHandler(this.wakeDeviceByMACToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(441, 6);
            // 
            // exitToMainMenuToolStripMenuItem
            // 
            this.exitToMainMenuToolStripMenuItem.Name = "exitToMainMenuToolStripMenuItem";
            this.exitToMainMenuToolStripMenuItem.Size = new System.Drawing.Size(444, 44);
            this.exitToMainMenuToolStripMenuItem.Text = "Exit To Main Menu";
            this.exitToMainMenuToolStripMenuItem.Click += new System.EventHandler(this.exitToMainMenuToolStripMenuItem_Click);
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.panel7);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Margin = new System.Windows.Forms.Padding(4, 6, 4, 6);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(290, 1150);
            this.panel3.TabIndex = 70;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Controls.Add(this.prog);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(290, 0);
            this.panel1.Margin = new System.Windows.Forms.Padding(6);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(784, 1150);
            this.panel1.TabIndex = 82;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.Devices);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 281);
            this.panel2.Margin = new System.Windows.Forms.Padding(6);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(784, 869);
            this.panel2.TabIndex = 82;
            // 
            // prog
            // 
            this.prog.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.prog.BackColor = System.Drawing.Color.White;
            this.prog.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.prog.Location = new System.Drawing.Point(174, 217);
            this.prog.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.prog.Name = "prog";
            this.prog.Size = new System.Drawing.Size(448, 46);
            this.prog.TabIndex = 84;
            this.prog.Text = "Firmware Update Utility";
            this.prog.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.White;
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(4, 6, 4, 6);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(784, 281);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 83;
            this.pictureBox1.TabStop = false;
            // 
            // FW_Utility
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 25F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.InactiveCaption;
            this.ClientSize = new System.Drawing.Size(1074, 1150);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel3);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4, 6, 4, 6);
            this.Name = "FW_Utility";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "FW Utility";
            this.Activated += new System.EventHandler(this.FW_Utility_Activated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UniPayDemo_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.UniversalSDKDemo_FormClosed);
            this.Load += new System.EventHandler(this.FW_Utility_Load);
            this.VisibleChanged += new System.EventHandler(this.FW_Utility_VisibleChanged);
            this.Enter += new System.EventHandler(this.FW_Utility_Enter);
            this.Devices.ResumeLayout(false);
            this.Device1.ResumeLayout(false);
            this.Device1.PerformLayout();
            this.panel7.ResumeLayout(false);
            this.panel7.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.TabControl Devices;
        private System.Windows.Forms.TabPage Device1;
        private System.Windows.Forms.TextBox tbOutput;
        private System.Windows.Forms.Button ClearLogsButton;
        private System.Windows.Forms.Panel panel7;
        private System.Windows.Forms.ListBox connectedDevicesList;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem connectionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem connectToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem uSBToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem rescanForDevicesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem serialToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem bTMagToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem kioskIIIIVToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem k100ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem l100ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem miniSmartIIToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem nEO2ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem secureMagToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem spectrumProToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem vendiToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem vendIIIToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem vP8800ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem vP3300ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem l80ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem iPToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem nEO2ToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem connectUsingTLS12ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem connectWithoutTLS12ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem disconnectToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem useDefaultBaudRateToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem baudRateToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem bDefault;
        private System.Windows.Forms.ToolStripMenuItem b2400;
        private System.Windows.Forms.ToolStripMenuItem b4800;
        private System.Windows.Forms.ToolStripMenuItem b9600;
        private System.Windows.Forms.ToolStripMenuItem b19200;
        private System.Windows.Forms.ToolStripMenuItem b38400;
        private System.Windows.Forms.ToolStripMenuItem b57600;
        private System.Windows.Forms.ToolStripMenuItem b115200;
        private System.Windows.Forms.ToolStripMenuItem baudRateToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem standbyModeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem wakeAllDevicesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem wakeDeviceByMACToolStripMenuItem;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label prog;
        private System.Windows.Forms.TextBox messagebox;
        private System.Windows.Forms.ComboBox fwBox;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem exitToMainMenuToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator autoLoadLine;
        private System.Windows.Forms.ToolStripMenuItem enableLog;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.ToolStripMenuItem bypassVersionChecking;
        private System.Windows.Forms.TextBox compat;
        private System.Windows.Forms.TextBox compatTB;
    }
}
