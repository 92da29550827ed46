namespace TrackMe {
    partial class FormGFEdit {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItemOK = new System.Windows.Forms.MenuItem();
            this.menuItemCancel = new System.Windows.Forms.MenuItem();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPageGeneral = new System.Windows.Forms.TabPage();
            this.checkBoxNotified = new System.Windows.Forms.CheckBox();
            this.textBoxName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panel7 = new System.Windows.Forms.Panel();
            this.buttonAssignCurrentPosition = new System.Windows.Forms.Button();
            this.textBoxDistance = new System.Windows.Forms.TextBox();
            this.labelDistanceArea = new System.Windows.Forms.Label();
            this.label25 = new System.Windows.Forms.Label();
            this.textBoxLong = new System.Windows.Forms.TextBox();
            this.label24 = new System.Windows.Forms.Label();
            this.textBoxLat = new System.Windows.Forms.TextBox();
            this.label23 = new System.Windows.Forms.Label();
            this.checkBoxEnabled = new System.Windows.Forms.CheckBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.radioButtonInside = new System.Windows.Forms.RadioButton();
            this.radioButtonOutside = new System.Windows.Forms.RadioButton();
            this.label10 = new System.Windows.Forms.Label();
            this.tabPageNotification = new System.Windows.Forms.TabPage();
            this.panel3 = new System.Windows.Forms.Panel();
            this.textBoxSMS = new System.Windows.Forms.TextBox();
            this.checkBoxSendSMS = new System.Windows.Forms.CheckBox();
            this.textBoxEmail = new System.Windows.Forms.TextBox();
            this.checkBoxSendEmail = new System.Windows.Forms.CheckBox();
            this.label19 = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.textBoxComments = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tabControl.SuspendLayout();
            this.tabPageGeneral.SuspendLayout();
            this.panel7.SuspendLayout();
            this.panel1.SuspendLayout();
            this.tabPageNotification.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItemOK);
            this.mainMenu1.MenuItems.Add(this.menuItemCancel);
            // 
            // menuItemOK
            // 
            this.menuItemOK.Text = "OK";
            this.menuItemOK.Click += new System.EventHandler(this.menuItemOK_Click);
            // 
            // menuItemCancel
            // 
            this.menuItemCancel.Text = "Cancel";
            this.menuItemCancel.Click += new System.EventHandler(this.menuItemCancel_Click);
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabPageGeneral);
            this.tabControl.Controls.Add(this.tabPageNotification);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(240, 268);
            this.tabControl.TabIndex = 0;
            // 
            // tabPageGeneral
            // 
            this.tabPageGeneral.AutoScroll = true;
            this.tabPageGeneral.Controls.Add(this.checkBoxNotified);
            this.tabPageGeneral.Controls.Add(this.textBoxName);
            this.tabPageGeneral.Controls.Add(this.label1);
            this.tabPageGeneral.Controls.Add(this.panel7);
            this.tabPageGeneral.Controls.Add(this.checkBoxEnabled);
            this.tabPageGeneral.Controls.Add(this.panel1);
            this.tabPageGeneral.Location = new System.Drawing.Point(0, 0);
            this.tabPageGeneral.Name = "tabPageGeneral";
            this.tabPageGeneral.Size = new System.Drawing.Size(240, 245);
            this.tabPageGeneral.Text = "General";
            // 
            // checkBoxNotified
            // 
            this.checkBoxNotified.ForeColor = System.Drawing.Color.Black;
            this.checkBoxNotified.Location = new System.Drawing.Point(84, 30);
            this.checkBoxNotified.Name = "checkBoxNotified";
            this.checkBoxNotified.Size = new System.Drawing.Size(71, 21);
            this.checkBoxNotified.TabIndex = 39;
            this.checkBoxNotified.Text = "Notified";
            // 
            // textBoxName
            // 
            this.textBoxName.Location = new System.Drawing.Point(52, 3);
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new System.Drawing.Size(181, 21);
            this.textBoxName.TabIndex = 34;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.label1.Location = new System.Drawing.Point(10, 4);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(50, 20);
            this.label1.Text = "Name:";
            // 
            // panel7
            // 
            this.panel7.BackColor = System.Drawing.Color.Silver;
            this.panel7.Controls.Add(this.buttonAssignCurrentPosition);
            this.panel7.Controls.Add(this.textBoxDistance);
            this.panel7.Controls.Add(this.labelDistanceArea);
            this.panel7.Controls.Add(this.label25);
            this.panel7.Controls.Add(this.textBoxLong);
            this.panel7.Controls.Add(this.label24);
            this.panel7.Controls.Add(this.textBoxLat);
            this.panel7.Controls.Add(this.label23);
            this.panel7.Location = new System.Drawing.Point(7, 57);
            this.panel7.Name = "panel7";
            this.panel7.Size = new System.Drawing.Size(226, 92);
            // 
            // buttonAssignCurrentPosition
            // 
            this.buttonAssignCurrentPosition.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.buttonAssignCurrentPosition.Location = new System.Drawing.Point(32, 45);
            this.buttonAssignCurrentPosition.Name = "buttonAssignCurrentPosition";
            this.buttonAssignCurrentPosition.Size = new System.Drawing.Size(170, 20);
            this.buttonAssignCurrentPosition.TabIndex = 93;
            this.buttonAssignCurrentPosition.Text = "Assign Current Position";
            this.buttonAssignCurrentPosition.Click += new System.EventHandler(this.buttonAssignCurrentPosition_Click);
            // 
            // textBoxDistance
            // 
            this.textBoxDistance.Location = new System.Drawing.Point(141, 66);
            this.textBoxDistance.Name = "textBoxDistance";
            this.textBoxDistance.Size = new System.Drawing.Size(40, 21);
            this.textBoxDistance.TabIndex = 88;
            // 
            // labelDistanceArea
            // 
            this.labelDistanceArea.ForeColor = System.Drawing.Color.Black;
            this.labelDistanceArea.Location = new System.Drawing.Point(3, 68);
            this.labelDistanceArea.Name = "labelDistanceArea";
            this.labelDistanceArea.Size = new System.Drawing.Size(145, 16);
            this.labelDistanceArea.Text = "Distance Area (meters) :";
            // 
            // label25
            // 
            this.label25.ForeColor = System.Drawing.Color.Black;
            this.label25.Location = new System.Drawing.Point(107, 26);
            this.label25.Name = "label25";
            this.label25.Size = new System.Drawing.Size(38, 16);
            this.label25.Text = "Long:";
            // 
            // textBoxLong
            // 
            this.textBoxLong.Location = new System.Drawing.Point(151, 21);
            this.textBoxLong.MaxLength = 9;
            this.textBoxLong.Name = "textBoxLong";
            this.textBoxLong.Size = new System.Drawing.Size(72, 21);
            this.textBoxLong.TabIndex = 84;
            // 
            // label24
            // 
            this.label24.ForeColor = System.Drawing.Color.Black;
            this.label24.Location = new System.Drawing.Point(3, 26);
            this.label24.Name = "label24";
            this.label24.Size = new System.Drawing.Size(26, 16);
            this.label24.Text = "Lat:";
            // 
            // textBoxLat
            // 
            this.textBoxLat.Location = new System.Drawing.Point(35, 21);
            this.textBoxLat.MaxLength = 9;
            this.textBoxLat.Name = "textBoxLat";
            this.textBoxLat.Size = new System.Drawing.Size(66, 21);
            this.textBoxLat.TabIndex = 79;
            // 
            // label23
            // 
            this.label23.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.label23.Location = new System.Drawing.Point(9, 2);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(106, 20);
            this.label23.Text = "Target position";
            // 
            // checkBoxEnabled
            // 
            this.checkBoxEnabled.ForeColor = System.Drawing.Color.Black;
            this.checkBoxEnabled.Location = new System.Drawing.Point(7, 30);
            this.checkBoxEnabled.Name = "checkBoxEnabled";
            this.checkBoxEnabled.Size = new System.Drawing.Size(71, 21);
            this.checkBoxEnabled.TabIndex = 33;
            this.checkBoxEnabled.Text = "Enabled";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Silver;
            this.panel1.Controls.Add(this.radioButtonInside);
            this.panel1.Controls.Add(this.radioButtonOutside);
            this.panel1.Controls.Add(this.label10);
            this.panel1.Location = new System.Drawing.Point(7, 165);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(226, 55);
            // 
            // radioButtonInside
            // 
            this.radioButtonInside.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.radioButtonInside.Location = new System.Drawing.Point(3, 34);
            this.radioButtonInside.Name = "radioButtonInside";
            this.radioButtonInside.Size = new System.Drawing.Size(199, 20);
            this.radioButtonInside.TabIndex = 25;
            this.radioButtonInside.Text = "Current position is INSIDE target area";
            // 
            // radioButtonOutside
            // 
            this.radioButtonOutside.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.radioButtonOutside.Location = new System.Drawing.Point(3, 17);
            this.radioButtonOutside.Name = "radioButtonOutside";
            this.radioButtonOutside.Size = new System.Drawing.Size(204, 20);
            this.radioButtonOutside.TabIndex = 24;
            this.radioButtonOutside.Text = "Current position is OUTSIDE target area";
            // 
            // label10
            // 
            this.label10.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.label10.Location = new System.Drawing.Point(9, 2);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(150, 20);
            this.label10.Text = "Fire event if...";
            // 
            // tabPageNotification
            // 
            this.tabPageNotification.AutoScroll = true;
            this.tabPageNotification.Controls.Add(this.panel3);
            this.tabPageNotification.Controls.Add(this.panel2);
            this.tabPageNotification.Location = new System.Drawing.Point(0, 0);
            this.tabPageNotification.Name = "tabPageNotification";
            this.tabPageNotification.Size = new System.Drawing.Size(240, 245);
            this.tabPageNotification.Text = "Notification";
            // 
            // panel3
            // 
            this.panel3.BackColor = System.Drawing.Color.Silver;
            this.panel3.Controls.Add(this.textBoxSMS);
            this.panel3.Controls.Add(this.checkBoxSendSMS);
            this.panel3.Controls.Add(this.textBoxEmail);
            this.panel3.Controls.Add(this.checkBoxSendEmail);
            this.panel3.Controls.Add(this.label19);
            this.panel3.Location = new System.Drawing.Point(7, 7);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(226, 68);
            // 
            // textBoxSMS
            // 
            this.textBoxSMS.Location = new System.Drawing.Point(93, 44);
            this.textBoxSMS.Name = "textBoxSMS";
            this.textBoxSMS.Size = new System.Drawing.Size(130, 21);
            this.textBoxSMS.TabIndex = 82;
            // 
            // checkBoxSendSMS
            // 
            this.checkBoxSendSMS.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.checkBoxSendSMS.ForeColor = System.Drawing.Color.Black;
            this.checkBoxSendSMS.Location = new System.Drawing.Point(3, 44);
            this.checkBoxSendSMS.Name = "checkBoxSendSMS";
            this.checkBoxSendSMS.Size = new System.Drawing.Size(88, 21);
            this.checkBoxSendSMS.TabIndex = 81;
            this.checkBoxSendSMS.Text = "Send SMS to";
            // 
            // textBoxEmail
            // 
            this.textBoxEmail.Location = new System.Drawing.Point(93, 19);
            this.textBoxEmail.Name = "textBoxEmail";
            this.textBoxEmail.Size = new System.Drawing.Size(130, 21);
            this.textBoxEmail.TabIndex = 79;
            // 
            // checkBoxSendEmail
            // 
            this.checkBoxSendEmail.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.checkBoxSendEmail.ForeColor = System.Drawing.Color.Black;
            this.checkBoxSendEmail.Location = new System.Drawing.Point(3, 19);
            this.checkBoxSendEmail.Name = "checkBoxSendEmail";
            this.checkBoxSendEmail.Size = new System.Drawing.Size(88, 21);
            this.checkBoxSendEmail.TabIndex = 21;
            this.checkBoxSendEmail.Text = "Send email to";
            // 
            // label19
            // 
            this.label19.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.label19.Location = new System.Drawing.Point(9, 2);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(115, 20);
            this.label19.Text = "Notification type";
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.Silver;
            this.panel2.Controls.Add(this.textBoxComments);
            this.panel2.Controls.Add(this.label2);
            this.panel2.Location = new System.Drawing.Point(7, 81);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(226, 161);
            // 
            // textBoxComments
            // 
            this.textBoxComments.Location = new System.Drawing.Point(3, 47);
            this.textBoxComments.MaxLength = 1024;
            this.textBoxComments.Multiline = true;
            this.textBoxComments.Name = "textBoxComments";
            this.textBoxComments.Size = new System.Drawing.Size(220, 106);
            this.textBoxComments.TabIndex = 79;
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.label2.Location = new System.Drawing.Point(3, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(214, 35);
            this.label2.Text = "Include the following text in the notification message";
            // 
            // FormGFEdit
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.tabControl);
            this.Menu = this.mainMenu1;
            this.Name = "FormGFEdit";
            this.Text = "Edit Alert";
            this.tabControl.ResumeLayout(false);
            this.tabPageGeneral.ResumeLayout(false);
            this.panel7.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.tabPageNotification.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menuItemOK;
        private System.Windows.Forms.MenuItem menuItemCancel;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tabPageGeneral;
        public System.Windows.Forms.TextBox textBoxName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel7;
        private System.Windows.Forms.Button buttonAssignCurrentPosition;
        public System.Windows.Forms.TextBox textBoxDistance;
        public System.Windows.Forms.Label labelDistanceArea;
        public System.Windows.Forms.Label label25;
        public System.Windows.Forms.TextBox textBoxLong;
        public System.Windows.Forms.Label label24;
        public System.Windows.Forms.TextBox textBoxLat;
        private System.Windows.Forms.Label label23;
        public System.Windows.Forms.CheckBox checkBoxEnabled;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.RadioButton radioButtonInside;
        private System.Windows.Forms.RadioButton radioButtonOutside;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TabPage tabPageNotification;
        private System.Windows.Forms.Panel panel2;
        public System.Windows.Forms.TextBox textBoxComments;
        private System.Windows.Forms.Label label2;
        public System.Windows.Forms.CheckBox checkBoxNotified;
        private System.Windows.Forms.Panel panel3;
        public System.Windows.Forms.TextBox textBoxEmail;
        public System.Windows.Forms.CheckBox checkBoxSendEmail;
        private System.Windows.Forms.Label label19;
        public System.Windows.Forms.TextBox textBoxSMS;
        public System.Windows.Forms.CheckBox checkBoxSendSMS;
    }
}
