namespace ASCOM.VELBELOR
{
    partial class SetupDialogForm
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
            this.labelGain = new System.Windows.Forms.Label();
            this.trackBarGain = new System.Windows.Forms.TrackBar();
            this.labelGainNum = new System.Windows.Forms.Label();
            this.labelOffset = new System.Windows.Forms.Label();
            this.trackBarOffset = new System.Windows.Forms.TrackBar();
            this.labelOffsetNum = new System.Windows.Forms.Label();
            this.checkBoxTEC = new System.Windows.Forms.CheckBox();
            this.checkBoxClamp = new System.Windows.Forms.CheckBox();
            this.checkLimitBIN = new System.Windows.Forms.CheckBox();
            this.checkBoxOnly = new System.Windows.Forms.CheckBox();
            this.checkShowBar = new System.Windows.Forms.CheckBox();
            this.groupBoxSpeed = new System.Windows.Forms.GroupBox();
            this.radioButtonHighSpeed = new System.Windows.Forms.RadioButton();
            this.radioButtonNormalSpeed = new System.Windows.Forms.RadioButton();
            this.radioButtonSlowSpeed = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarGain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarOffset)).BeginInit();
            this.groupBoxSpeed.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelGain
            // 
            this.labelGain.AutoSize = true;
            this.labelGain.Location = new System.Drawing.Point(12, 18);
            this.labelGain.Name = "labelGain";
            this.labelGain.Size = new System.Drawing.Size(29, 12);
            this.labelGain.TabIndex = 0;
            this.labelGain.Text = "Gain";
            // 
            // trackBarGain
            // 
            this.trackBarGain.Location = new System.Drawing.Point(60, 12);
            this.trackBarGain.Maximum = 255;
            this.trackBarGain.Name = "trackBarGain";
            this.trackBarGain.Size = new System.Drawing.Size(220, 45);
            this.trackBarGain.TabIndex = 1;
            this.trackBarGain.TickFrequency = 16;
            this.trackBarGain.Scroll += new System.EventHandler(this.trackBarGain_Scroll);
            // 
            // labelGainNum
            // 
            this.labelGainNum.AutoSize = true;
            this.labelGainNum.Location = new System.Drawing.Point(290, 18);
            this.labelGainNum.Name = "labelGainNum";
            this.labelGainNum.Size = new System.Drawing.Size(11, 12);
            this.labelGainNum.TabIndex = 2;
            this.labelGainNum.Text = "0";
            // 
            // labelOffset
            // 
            this.labelOffset.AutoSize = true;
            this.labelOffset.Location = new System.Drawing.Point(12, 66);
            this.labelOffset.Name = "labelOffset";
            this.labelOffset.Size = new System.Drawing.Size(41, 12);
            this.labelOffset.TabIndex = 3;
            this.labelOffset.Text = "Offset";
            // 
            // trackBarOffset
            // 
            this.trackBarOffset.Location = new System.Drawing.Point(60, 60);
            this.trackBarOffset.Maximum = 255;
            this.trackBarOffset.Name = "trackBarOffset";
            this.trackBarOffset.Size = new System.Drawing.Size(220, 45);
            this.trackBarOffset.TabIndex = 4;
            this.trackBarOffset.TickFrequency = 16;
            this.trackBarOffset.Scroll += new System.EventHandler(this.trackBarOffset_Scroll);
            // 
            // labelOffsetNum
            // 
            this.labelOffsetNum.AutoSize = true;
            this.labelOffsetNum.Location = new System.Drawing.Point(290, 66);
            this.labelOffsetNum.Name = "labelOffsetNum";
            this.labelOffsetNum.Size = new System.Drawing.Size(11, 12);
            this.labelOffsetNum.TabIndex = 5;
            this.labelOffsetNum.Text = "0";
            // 
            // checkBoxTEC
            // 
            this.checkBoxTEC.AutoSize = true;
            this.checkBoxTEC.Location = new System.Drawing.Point(14, 112);
            this.checkBoxTEC.Name = "checkBoxTEC";
            this.checkBoxTEC.Size = new System.Drawing.Size(102, 16);
            this.checkBoxTEC.TabIndex = 6;
            this.checkBoxTEC.Text = "TEC protection";
            // 
            // checkBoxClamp
            // 
            this.checkBoxClamp.AutoSize = true;
            this.checkBoxClamp.Location = new System.Drawing.Point(14, 136);
            this.checkBoxClamp.Name = "checkBoxClamp";
            this.checkBoxClamp.Size = new System.Drawing.Size(54, 16);
            this.checkBoxClamp.TabIndex = 7;
            this.checkBoxClamp.Text = "Clamp";
            // 
            // checkLimitBIN
            // 
            this.checkLimitBIN.AutoSize = true;
            this.checkLimitBIN.Location = new System.Drawing.Point(14, 160);
            this.checkLimitBIN.Name = "checkLimitBIN";
            this.checkLimitBIN.Size = new System.Drawing.Size(138, 16);
            this.checkLimitBIN.TabIndex = 8;
            this.checkLimitBIN.Text = "Limit binning to 2x2";
            // 
            // checkBoxOnly
            // 
            this.checkBoxOnly.AutoSize = true;
            this.checkBoxOnly.Location = new System.Drawing.Point(14, 184);
            this.checkBoxOnly.Name = "checkBoxOnly";
            this.checkBoxOnly.Size = new System.Drawing.Size(132, 16);
            this.checkBoxOnly.TabIndex = 9;
            this.checkBoxOnly.Text = "Effective area only";
            // 
            // checkShowBar
            // 
            this.checkShowBar.AutoSize = true;
            this.checkShowBar.Location = new System.Drawing.Point(14, 208);
            this.checkShowBar.Name = "checkShowBar";
            this.checkShowBar.Size = new System.Drawing.Size(126, 16);
            this.checkShowBar.TabIndex = 10;
            this.checkShowBar.Text = "Show progress bars";
            // 
            // groupBoxSpeed
            // 
            this.groupBoxSpeed.Controls.Add(this.radioButtonHighSpeed);
            this.groupBoxSpeed.Controls.Add(this.radioButtonNormalSpeed);
            this.groupBoxSpeed.Controls.Add(this.radioButtonSlowSpeed);
            this.groupBoxSpeed.Location = new System.Drawing.Point(180, 108);
            this.groupBoxSpeed.Name = "groupBoxSpeed";
            this.groupBoxSpeed.Size = new System.Drawing.Size(130, 92);
            this.groupBoxSpeed.TabIndex = 11;
            this.groupBoxSpeed.TabStop = false;
            this.groupBoxSpeed.Text = "Readout speed";
            // 
            // radioButtonHighSpeed
            // 
            this.radioButtonHighSpeed.AutoSize = true;
            this.radioButtonHighSpeed.Location = new System.Drawing.Point(10, 20);
            this.radioButtonHighSpeed.Name = "radioButtonHighSpeed";
            this.radioButtonHighSpeed.Size = new System.Drawing.Size(84, 16);
            this.radioButtonHighSpeed.TabIndex = 0;
            this.radioButtonHighSpeed.Text = "High speed";
            // 
            // radioButtonNormalSpeed
            // 
            this.radioButtonNormalSpeed.AutoSize = true;
            this.radioButtonNormalSpeed.Location = new System.Drawing.Point(10, 44);
            this.radioButtonNormalSpeed.Name = "radioButtonNormalSpeed";
            this.radioButtonNormalSpeed.Size = new System.Drawing.Size(96, 16);
            this.radioButtonNormalSpeed.TabIndex = 1;
            this.radioButtonNormalSpeed.Text = "Normal speed";
            // 
            // radioButtonSlowSpeed
            // 
            this.radioButtonSlowSpeed.AutoSize = true;
            this.radioButtonSlowSpeed.Location = new System.Drawing.Point(10, 68);
            this.radioButtonSlowSpeed.Name = "radioButtonSlowSpeed";
            this.radioButtonSlowSpeed.Size = new System.Drawing.Size(84, 16);
            this.radioButtonSlowSpeed.TabIndex = 2;
            this.radioButtonSlowSpeed.Text = "Slow speed";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 244);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(0, 12);
            this.label1.TabIndex = 12;
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(235, 236);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 25);
            this.buttonOK.TabIndex = 13;
            this.buttonOK.Text = "OK";
            // 
            // SetupDialogForm
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(324, 272);
            this.Controls.Add(this.labelGain);
            this.Controls.Add(this.trackBarGain);
            this.Controls.Add(this.labelGainNum);
            this.Controls.Add(this.labelOffset);
            this.Controls.Add(this.trackBarOffset);
            this.Controls.Add(this.labelOffsetNum);
            this.Controls.Add(this.checkBoxTEC);
            this.Controls.Add(this.checkBoxClamp);
            this.Controls.Add(this.checkLimitBIN);
            this.Controls.Add(this.checkBoxOnly);
            this.Controls.Add(this.checkShowBar);
            this.Controls.Add(this.groupBoxSpeed);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SetupDialogForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "VELBELOR Setup";
            ((System.ComponentModel.ISupportInitialize)(this.trackBarGain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarOffset)).EndInit();
            this.groupBoxSpeed.ResumeLayout(false);
            this.groupBoxSpeed.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelGain;
        public System.Windows.Forms.TrackBar trackBarGain;
        public System.Windows.Forms.Label labelGainNum;
        private System.Windows.Forms.Label labelOffset;
        public System.Windows.Forms.TrackBar trackBarOffset;
        public System.Windows.Forms.Label labelOffsetNum;
        public System.Windows.Forms.CheckBox checkBoxTEC;
        public System.Windows.Forms.CheckBox checkBoxClamp;
        public System.Windows.Forms.CheckBox checkLimitBIN;
        public System.Windows.Forms.CheckBox checkBoxOnly;
        public System.Windows.Forms.CheckBox checkShowBar;
        private System.Windows.Forms.GroupBox groupBoxSpeed;
        public System.Windows.Forms.RadioButton radioButtonHighSpeed;
        public System.Windows.Forms.RadioButton radioButtonNormalSpeed;
        public System.Windows.Forms.RadioButton radioButtonSlowSpeed;
        public System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonOK;
    }
}
