/*
 * Shows a modal dialog in which the user picks a marker icon, enters comments and optionally
 * attaches a picture, all read back through the public controls once OK or Cancel sets
 * DialogResult. The parent form supplies the configuration, the icon list and the picture upload,
 * so this dialog only validates input, calls the parent and fills its controls from the text those
 * calls return.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TrackMe
{
	public class FormForceUpdate : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Button buttonGetExisting;
		public System.Windows.Forms.ComboBox comboBoxIcons;
		private System.Windows.Forms.Label label18;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem menuItemOK;
		private System.Windows.Forms.MenuItem menuItemCancel;
		public System.Windows.Forms.TextBox textBoxComments;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		public System.Windows.Forms.TextBox textBoxImage;
		public System.Windows.Forms.Button buttonImport;
		/// <summary>
		/// Parent form that supplies configuration, icon lists and uploads, set once in the
		/// constructor and used by every handler.
		/// </summary>
		private FormMain m_FormParent;

		protected override void Dispose( bool disposing )
		{
			if (disposing )
			{
				if (components != null) 
				{
                    components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
            this.panel2 = new System.Windows.Forms.Panel();
            this.buttonImport = new System.Windows.Forms.Button();
            this.textBoxImage = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxComments = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonGetExisting = new System.Windows.Forms.Button();
            this.comboBoxIcons = new System.Windows.Forms.ComboBox();
            this.label18 = new System.Windows.Forms.Label();
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.menuItemOK = new System.Windows.Forms.MenuItem();
            this.menuItemCancel = new System.Windows.Forms.MenuItem();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.Silver;
            this.panel2.Controls.Add(this.buttonImport);
            this.panel2.Controls.Add(this.textBoxImage);
            this.panel2.Controls.Add(this.label2);
            this.panel2.Controls.Add(this.textBoxComments);
            this.panel2.Controls.Add(this.label1);
            this.panel2.Controls.Add(this.buttonGetExisting);
            this.panel2.Controls.Add(this.comboBoxIcons);
            this.panel2.Controls.Add(this.label18);
            this.panel2.Location = new System.Drawing.Point(6, 3);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(226, 249);
            // 
            // buttonImport
            // 
            this.buttonImport.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.buttonImport.Location = new System.Drawing.Point(161, 58);
            this.buttonImport.Name = "buttonImport";
            this.buttonImport.Size = new System.Drawing.Size(62, 15);
            this.buttonImport.TabIndex = 70;
            this.buttonImport.Text = "Import";
            this.buttonImport.Click += new System.EventHandler(this.buttonImage_Click);
            // 
            // textBoxImage
            // 
            this.textBoxImage.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.textBoxImage.Location = new System.Drawing.Point(5, 73);
            this.textBoxImage.Name = "textBoxImage";
            this.textBoxImage.Size = new System.Drawing.Size(218, 19);
            this.textBoxImage.TabIndex = 69;
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            this.label2.ForeColor = System.Drawing.Color.Black;
            this.label2.Location = new System.Drawing.Point(5, 58);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(72, 21);
            this.label2.Text = "Image URL:";
            // 
            // textBoxComments
            // 
            this.textBoxComments.Location = new System.Drawing.Point(5, 131);
            this.textBoxComments.MaxLength = 255;
            this.textBoxComments.Multiline = true;
            this.textBoxComments.Name = "textBoxComments";
            this.textBoxComments.Size = new System.Drawing.Size(218, 103);
            this.textBoxComments.TabIndex = 64;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            this.label1.ForeColor = System.Drawing.Color.Black;
            this.label1.Location = new System.Drawing.Point(3, 117);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(74, 21);
            this.label1.Text = "Comments:";
            // 
            // buttonGetExisting
            // 
            this.buttonGetExisting.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.buttonGetExisting.Location = new System.Drawing.Point(158, 24);
            this.buttonGetExisting.Name = "buttonGetExisting";
            this.buttonGetExisting.Size = new System.Drawing.Size(65, 22);
            this.buttonGetExisting.TabIndex = 41;
            this.buttonGetExisting.Text = "Get existing";
            this.buttonGetExisting.Click += new System.EventHandler(this.buttonGetExisting_Click);
            // 
            // comboBoxIcons
            // 
            this.comboBoxIcons.Location = new System.Drawing.Point(5, 24);
            this.comboBoxIcons.Name = "comboBoxIcons";
            this.comboBoxIcons.Size = new System.Drawing.Size(147, 22);
            this.comboBoxIcons.TabIndex = 40;
            // 
            // label18
            // 
            this.label18.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            this.label18.ForeColor = System.Drawing.Color.Black;
            this.label18.Location = new System.Drawing.Point(5, 10);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(30, 21);
            this.label18.Text = "Icon:";
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add(this.menuItemOK);
            this.mainMenu.MenuItems.Add(this.menuItemCancel);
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
            // openFileDialog
            // 
            this.openFileDialog.FileName = "openFileDialog1";
            // 
            // FormForceUpdate
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.panel2);
            this.Menu = this.mainMenu;
            this.Name = "FormForceUpdate";
            this.Text = "Force Update";
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        public FormForceUpdate(FormMain FormParent)
        {
			InitializeComponent();
			m_FormParent=FormParent;

			// Seeds the list with "<Default>" at index 0 so the combo always has a selection, even
			// if the icon list is never fetched.
			comboBoxIcons.Items.Clear();
			comboBoxIcons.Items.Add("<Default>");
			comboBoxIcons.SelectedIndex=0;	

			SetColors(m_FormParent.Config.BGColor,m_FormParent.Config.FGColor);
		}

        public void SetColors(System.Drawing.Color colorBG, System.Drawing.Color colorFG)
        {
			this.BackColor=colorBG;
		}
		private void menuItemOK_Click(object sender, System.EventArgs e)
		{
			// Setting DialogResult closes the modal form and hands the result to the caller of
			// ShowDialog.
			DialogResult=DialogResult.OK;
		}

		private void menuItemCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult=DialogResult.Cancel;
		}

		private void buttonGetExisting_Click(object sender, System.EventArgs e)
		{
			string szOutput="";

			// The data source is cleared first because Items cannot be changed while a combo box
			// is data-bound.
			comboBoxIcons.DataSource=null;

			comboBoxIcons.Items.Clear();
			comboBoxIcons.Items.Add("<Default>");
			comboBoxIcons.SelectedIndex=0;	

			bool bRet = m_FormParent.GetIconList(m_FormParent.Config.Remote,ref szOutput);
			// When the call made with the configured remote flag returns true and remote mode is
			// on, the user may retry with the local list; answering No keeps only "<Default>".
			if(bRet==true && m_FormParent.Config.Remote==true)
			{
				if(MessageBox.Show("Do you want to try to use the icons stored locally?","Config",MessageBoxButtons.YesNo,MessageBoxIcon.Exclamation,MessageBoxDefaultButton.Button1)==System.Windows.Forms.DialogResult.No)
				{
					return;
				}
				bRet = m_FormParent.GetIconList(false,ref szOutput);
			}

			// A false return with text counts as success, for example "Result:a|b" becomes the
			// items "<Default>", "a" and "b", with "<Default>" selected again.
			if(bRet==false && szOutput!="")
			{
				szOutput=szOutput.Replace("Result:","");

				if(szOutput=="")
				{
					return;
				}

				string[] icons = szOutput.Split('|');
	
				for(int i=0;i<icons.Length;i++)
				{
					comboBoxIcons.Items.Add(icons[i]);
				}

				comboBoxIcons.SelectedIndex=0;
			}
		}

		private void buttonImage_Click(object sender, System.EventArgs e)
		{
            // Uploading needs server credentials, so the picture picker never opens while either
            // value is empty.
            if (m_FormParent.Config.Username == "" || m_FormParent.Config.Password == "")
            {
                MessageBox.Show("This operation requires to use the remote server. In order to connect you need to specify a username and password. If you don't have one, go to Configuration->Remote and enter any username and password. TrackMe will try to create it automatically. If the user already exists, you will be also be notified.", "Config", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return;
            }
	        
	        Microsoft.WindowsMobile.Forms.SelectPictureDialog dlg = new Microsoft.WindowsMobile.Forms.SelectPictureDialog();
			

			if (dlg.ShowDialog() == DialogResult.OK)
			{
				// Repaints the form after the picture picker closes and before the next message
				// box appears.
				this.Refresh();
				if(MessageBox.Show("Do you want to upload the picture " + dlg.FileName +" now?", "Config", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1)
					== System.Windows.Forms.DialogResult.No)
				{
					// Declining the upload keeps the local file path in the field instead of a
					// server result.
					textBoxImage.Text=dlg.FileName;
					dlg.Dispose();

					return;
				}

				string szOutput="";

				// Only a false return writes the output text into the field, and a true return
				// leaves the previous contents in place.
				if(m_FormParent.UploadPicture(dlg.FileName,ref szOutput,true)==false)
				{
					textBoxImage.Text=szOutput;
				}
		
			}
			dlg.Dispose();


		}
	}


}
