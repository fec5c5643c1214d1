namespace DraviZa_for_Video
{
    partial class MainForm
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
            this.emailBox = new DraviZa_for_Video.PlaceHolderTextBox();
            this.passwordBox = new DraviZa_for_Video.PlaceHolderTextBox();
            this.loginButton = new System.Windows.Forms.Button();
            this.logoutButton = new System.Windows.Forms.Button();
            this.accountLabel = new System.Windows.Forms.Label();
            this.micComboBox = new System.Windows.Forms.ComboBox();
            this.outputComboBox = new System.Windows.Forms.ComboBox();
            this.micMeter = new System.Windows.Forms.ProgressBar();
            this.loopMeter = new System.Windows.Forms.ProgressBar();
            this.micGainBar = new System.Windows.Forms.TrackBar();
            this.loopGainBar = new System.Windows.Forms.TrackBar();
            this.recordButton = new System.Windows.Forms.Button();
            this.pauseButton = new System.Windows.Forms.Button();
            this.meterTimer = new System.Windows.Forms.Timer(this.components);
            this.chunkTimer = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.micGainBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.loopGainBar)).BeginInit();
            this.SuspendLayout();
            // 
            // emailBox
            // 
            this.emailBox.Location = new System.Drawing.Point(12, 12);
            this.emailBox.Name = "emailBox";
            this.emailBox.Placeholder = "Email";
            this.emailBox.Size = new System.Drawing.Size(200, 20);
            this.emailBox.TabIndex = 0;
            // 
            // passwordBox
            // 
            this.passwordBox.Location = new System.Drawing.Point(12, 38);
            this.passwordBox.Name = "passwordBox";
            this.passwordBox.Placeholder = "Password";
            this.passwordBox.Size = new System.Drawing.Size(200, 20);
            this.passwordBox.TabIndex = 1;
            this.passwordBox.UseSystemPasswordChar = true;
            // 
            // loginButton
            // 
            this.loginButton.Location = new System.Drawing.Point(218, 10);
            this.loginButton.Name = "loginButton";
            this.loginButton.Size = new System.Drawing.Size(75, 23);
            this.loginButton.TabIndex = 2;
            this.loginButton.Text = "Login";
            this.loginButton.UseVisualStyleBackColor = true;
            this.loginButton.Click += new System.EventHandler(this.loginButton_Click);
            // 
            // logoutButton
            // 
            this.logoutButton.Location = new System.Drawing.Point(299, 10);
            this.logoutButton.Name = "logoutButton";
            this.logoutButton.Size = new System.Drawing.Size(75, 23);
            this.logoutButton.TabIndex = 3;
            this.logoutButton.Text = "Logout";
            this.logoutButton.UseVisualStyleBackColor = true;
            this.logoutButton.Click += new System.EventHandler(this.logoutButton_Click);
            // 
            // accountLabel
            // 
            this.accountLabel.AutoSize = true;
            this.accountLabel.Location = new System.Drawing.Point(218, 41);
            this.accountLabel.Name = "accountLabel";
            this.accountLabel.Size = new System.Drawing.Size(0, 13);
            this.accountLabel.TabIndex = 4;
            // 
            // micComboBox
            // 
            this.micComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.micComboBox.Location = new System.Drawing.Point(12, 76);
            this.micComboBox.Name = "micComboBox";
            this.micComboBox.Size = new System.Drawing.Size(200, 21);
            this.micComboBox.TabIndex = 5;
            this.micComboBox.SelectionChangeCommitted += new System.EventHandler(this.micComboBox_SelectionChangeCommitted);
            // 
            // outputComboBox
            // 
            this.outputComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.outputComboBox.Location = new System.Drawing.Point(12, 127);
            this.outputComboBox.Name = "outputComboBox";
            this.outputComboBox.Size = new System.Drawing.Size(200, 21);
            this.outputComboBox.TabIndex = 8;
            this.outputComboBox.SelectionChangeCommitted += new System.EventHandler(this.outputComboBox_SelectionChangeCommitted);
            // 
            // micMeter
            // 
            this.micMeter.Location = new System.Drawing.Point(218, 76);
            this.micMeter.Name = "micMeter";
            this.micMeter.Size = new System.Drawing.Size(100, 21);
            this.micMeter.TabIndex = 6;
            // 
            // loopMeter
            // 
            this.loopMeter.Location = new System.Drawing.Point(218, 127);
            this.loopMeter.Name = "loopMeter";
            this.loopMeter.Size = new System.Drawing.Size(100, 21);
            this.loopMeter.TabIndex = 9;
            // 
            // micGainBar
            // 
            this.micGainBar.Location = new System.Drawing.Point(324, 70);
            this.micGainBar.Maximum = 200;
            this.micGainBar.Name = "micGainBar";
            this.micGainBar.Size = new System.Drawing.Size(104, 45);
            this.micGainBar.TabIndex = 7;
            this.micGainBar.TickFrequency = 25;
            this.micGainBar.Value = 100;
            this.micGainBar.ValueChanged += new System.EventHandler(this.micGainBar_ValueChanged);
            // 
            // loopGainBar
            // 
            this.loopGainBar.Location = new System.Drawing.Point(324, 121);
            this.loopGainBar.Maximum = 200;
            this.loopGainBar.Name = "loopGainBar";
            this.loopGainBar.Size = new System.Drawing.Size(104, 45);
            this.loopGainBar.TabIndex = 10;
            this.loopGainBar.TickFrequency = 25;
            this.loopGainBar.Value = 100;
            this.loopGainBar.ValueChanged += new System.EventHandler(this.loopGainBar_ValueChanged);
            // 
            // recordButton
            // 
            this.recordButton.Location = new System.Drawing.Point(12, 176);
            this.recordButton.Name = "recordButton";
            this.recordButton.Size = new System.Drawing.Size(75, 23);
            this.recordButton.TabIndex = 11;
            this.recordButton.Text = "Start";
            this.recordButton.UseVisualStyleBackColor = true;
            this.recordButton.Click += new System.EventHandler(this.recordButton_Click);
            // 
            // pauseButton
            // 
            this.pauseButton.Enabled = false;
            this.pauseButton.Location = new System.Drawing.Point(93, 176);
            this.pauseButton.Name = "pauseButton";
            this.pauseButton.Size = new System.Drawing.Size(75, 23);
            this.pauseButton.TabIndex = 12;
            this.pauseButton.Text = "Pause";
            this.pauseButton.UseVisualStyleBackColor = true;
            this.pauseButton.Click += new System.EventHandler(this.pauseButton_Click);
            // 
            // meterTimer
            // 
            this.meterTimer.Tick += new System.EventHandler(this.meterTimer_Tick);
            // 
            // chunkTimer
            // 
            this.chunkTimer.Tick += new System.EventHandler(this.chunkTimer_Tick);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(440, 211);
            this.Controls.Add(this.pauseButton);
            this.Controls.Add(this.recordButton);
            this.Controls.Add(this.loopGainBar);
            this.Controls.Add(this.micGainBar);
            this.Controls.Add(this.loopMeter);
            this.Controls.Add(this.micMeter);
            this.Controls.Add(this.outputComboBox);
            this.Controls.Add(this.micComboBox);
            this.Controls.Add(this.accountLabel);
            this.Controls.Add(this.logoutButton);
            this.Controls.Add(this.loginButton);
            this.Controls.Add(this.passwordBox);
            this.Controls.Add(this.emailBox);
            this.Name = "MainForm";
            this.Text = "DraviZa for Video";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.micGainBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.loopGainBar)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private PlaceHolderTextBox emailBox;
        private PlaceHolderTextBox passwordBox;
        private System.Windows.Forms.Button loginButton;
        private System.Windows.Forms.Button logoutButton;
        private System.Windows.Forms.Label accountLabel;
        private System.Windows.Forms.ComboBox micComboBox;
        private System.Windows.Forms.ComboBox outputComboBox;
        private System.Windows.Forms.ProgressBar micMeter;
        private System.Windows.Forms.ProgressBar loopMeter;
        private System.Windows.Forms.TrackBar micGainBar;
        private System.Windows.Forms.TrackBar loopGainBar;
        private System.Windows.Forms.Button recordButton;
        private System.Windows.Forms.Button pauseButton;
        private System.Windows.Forms.Timer meterTimer;
        private System.Windows.Forms.Timer chunkTimer;
    }
}
