/*
 * Shows the program's About screen, with the running assembly's version and a fixed credits text
 * in one label, plus link labels that open web pages. The label text is built in the constructor
 * after InitializeComponent has created the controls. Each link click starts the IExplore process
 * with a fixed URL, and the single Done menu item closes the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics;

namespace TrackMe
{
	/// <summary>
	/// Summary description for FormAbout.
	/// </summary>
	public class FormAbout : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.LinkLabel linkLabelDonate;
		private System.Windows.Forms.LinkLabel linkLabel1;
		private System.Windows.Forms.MenuItem menuItemDone;
		private System.Windows.Forms.Label labelText;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.LinkLabel linkLabel2;

		public FormAbout()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			Version Version =Assembly.GetExecutingAssembly().GetName().Version;			
			labelText.Text = "TrackMe (V" + Version.Major + "." + Version.Minor + "." + Version.Build + "." + Version.Revision + ")\r\n\r\n";
			// Each later line is appended with +=, so the order of these statements is the order
			// of lines in the label; the first assignment must stay a plain = so that it replaces
			// the designer's placeholder "Text".
			labelText.Text += "Copyright (C) 2008 Sample Author\r\n";
			labelText.Text += "Programmed by Sample Author\r\n";
			labelText.Text += "Icons by iconartist\r\n";
			labelText.Text += "If you have questions or comments\r\n";
			labelText.Text += "you can visit my forum.\r\n\r\n";
			labelText.Text += "Thanks to helperone, helpertwo and helperthree\r\n";
			labelText.Text += "for their contribution to the program\r\n";
			labelText.Text += "and thanks to all that people who\r\n";
			labelText.Text += "donated and supported TrackMe!\r\n";
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The designer components are released only on explicit disposal; when called from a
			// finalizer, only the base cleanup runs.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormAbout));
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.menuItemDone = new System.Windows.Forms.MenuItem();
			this.linkLabelDonate = new System.Windows.Forms.LinkLabel();
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this.labelText = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.linkLabel2 = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.Add(this.menuItemDone);
			// 
			// menuItemDone
			// 
			this.menuItemDone.Text = "Done";
			this.menuItemDone.Click += new System.EventHandler(this.menuItemDone_Click);
			// 
			// linkLabelDonate
			// 
			this.linkLabelDonate.Location = new System.Drawing.Point(89, 216);
			this.linkLabelDonate.Name = "linkLabelDonate";
			this.linkLabelDonate.Size = new System.Drawing.Size(50, 20);
			this.linkLabelDonate.TabIndex = 0;
			this.linkLabelDonate.Text = "Donate";
			this.linkLabelDonate.Click += new System.EventHandler(this.linkLabelDonate_Click);
			// 
			// linkLabel1
			// 
			this.linkLabel1.Location = new System.Drawing.Point(50, 232);
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.Size = new System.Drawing.Size(145, 18);
			this.linkLabel1.TabIndex = 2;
			this.linkLabel1.Text = "Please visit my website!";
			this.linkLabel1.Click += new System.EventHandler(this.linkLabel1_Click);
			// 
			// labelText
			// 
			this.labelText.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
			this.labelText.Location = new System.Drawing.Point(13, 43);
			this.labelText.Name = "labelText";
			this.labelText.Size = new System.Drawing.Size(215, 173);
			this.labelText.Text = "Text";
			this.labelText.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Top;
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(0, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(240, 37);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			// 
			// linkLabel2
			// 
			this.linkLabel2.Location = new System.Drawing.Point(50, 250);
			this.linkLabel2.Name = "linkLabel2";
			this.linkLabel2.Size = new System.Drawing.Size(145, 18);
			this.linkLabel2.TabIndex = 3;
			this.linkLabel2.Text = "Download latest version";
			this.linkLabel2.Click += new System.EventHandler(this.linkLabel2_Click);
			// 
			// FormAbout
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.linkLabel2);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.labelText);
			this.Controls.Add(this.linkLabel1);
			this.Controls.Add(this.linkLabelDonate);
			this.ForeColor = System.Drawing.Color.Black;
			this.Menu = this.mainMenu;
			this.Name = "FormAbout";
			this.Text = "About";
			this.ResumeLayout(false);

		}
		#endregion

		private void linkLabelDonate_Click(object sender, System.EventArgs e)
		{
			String url = "https://www.paypal.com/cgi-bin/webscr?cmd=_xclick&business=donations%40author%2eexample&item_name=Donation%20to%20SampleSoft&no_shipping=1&no_note=1&tax=0&currency_code=USD&lc=US&bn=PP%2dDonationsBF&charset=UTF%2d8";
			// The browser is started by the executable name IExplore with the URL as its only
			// argument; the other two link handlers below work the same way with their own URLs.
			System.Diagnostics.Process.Start("IExplore", url);  
		}

		private void linkLabel1_Click(object sender, System.EventArgs e)
		{
			String url = "http://www.author.example";
			System.Diagnostics.Process.Start("IExplore", url);
		}
	
		private void menuItemDone_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void linkLabel2_Click(object sender, EventArgs e)
		{
			String url = "http://author.example/bin/trackme/TrackMe.CAB";
			System.Diagnostics.Process.Start("IExplore", url);
		}
	}
}
