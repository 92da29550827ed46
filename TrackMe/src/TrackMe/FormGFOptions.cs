/*
 * Presents four GeoFence option buttons and forwards each choice to the main form. The constructor
 * builds the designer layout, loads button icons from the icons folder beside the application,
 * keeps the parent reference and applies the parent's configured background and foreground colors.
 * Each click handler closes this form and then calls the matching handler on the parent with the
 * same sender and event arguments, so the parent does the actual work.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using OpenNETCF.Windows.Forms;

using Utils;

namespace TrackMe
{
	public class FormGFOptions : System.Windows.Forms.Form
	{
		#region Private fields
		/// <summary>
		/// Set once by the constructor and used by every click handler; it is never reassigned.
		/// </summary>
		private FormMain m_Parent;
		#endregion

		#region Windows Designer

		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Label label4;
		private OpenNETCF.Windows.Forms.Button2 buttonShowAlerts;
		private OpenNETCF.Windows.Forms.Button2 buttonEnableAllAlerts;
		private OpenNETCF.Windows.Forms.Button2 buttonDisableAllAlerts;
		private OpenNETCF.Windows.Forms.Button2 buttonResetNotifications;

		#endregion

		#region Constructor
		public FormGFOptions(FormMain FormParent)
		{
			InitializeComponent();

			LoadIcons();

			m_Parent = FormParent;
			// Needs a non-null parent, because its Config supplies both colors.
			SetColors(FormParent.Config.BGColor, FormParent.Config.FGColor);
		}
		#endregion

		public void SetColors(Color colorBG, Color colorFG)
		{
			Generic.ChangeControlsBGColor(Controls, colorBG);
			Generic.ChangeControlsFGColor(Controls, colorFG);

			BackColor = colorBG;
		}

		#region icons
		public void LoadIcons()
		{
			string strAppPath = Generic.GetAppPath() + "/icons/";
			
			// All four images share one try block, so the first missing or unreadable file stops
			// the remaining buttons from getting icons; the error is reported and the form still
			// opens.
			try {
				//icons for the buttons
				buttonDisableAllAlerts.Image = new Bitmap(strAppPath + @"geofence_disable_alerts.png");
				// Image on the left and text on the right, the same layout repeated for all four
				// buttons.
				buttonDisableAllAlerts.ImageAlign = OpenNETCF.Drawing.ContentAlignment2.MiddleLeft;
				buttonDisableAllAlerts.TextAlign = OpenNETCF.Drawing.ContentAlignment2.MiddleRight;

				buttonEnableAllAlerts.Image = new Bitmap(strAppPath + @"geofence_enable_alerts.png");
				buttonEnableAllAlerts.ImageAlign = OpenNETCF.Drawing.ContentAlignment2.MiddleLeft;
				buttonEnableAllAlerts.TextAlign = OpenNETCF.Drawing.ContentAlignment2.MiddleRight;

				buttonResetNotifications.Image = new Bitmap(strAppPath + @"geofence_reset.png");
				buttonResetNotifications.ImageAlign = OpenNETCF.Drawing.ContentAlignment2.MiddleLeft;
				buttonResetNotifications.TextAlign = OpenNETCF.Drawing.ContentAlignment2.MiddleRight;

				buttonShowAlerts.Image = new Bitmap(strAppPath + @"geofence_show_alerts.png");
				buttonShowAlerts.ImageAlign = OpenNETCF.Drawing.ContentAlignment2.MiddleLeft;
				buttonShowAlerts.TextAlign = OpenNETCF.Drawing.ContentAlignment2.MiddleRight;
			} catch (Exception ex) {
				Generic.ShowErrorMessage("Error loading icons (" + ex.Message + ")");
			} // try - catch
		}
		#endregion

		#region Events
		private void buttonShowAlerts_Click(object sender, System.EventArgs e)
		{
			// Closing first means the parent's handler runs after this options form has been
			// closed, with the original button passed on as sender.
			Close();
			m_Parent.menuItemGFShowAlerts_Click(sender, e);
		}

		private void buttonEnableAllAlerts_Click(object sender, System.EventArgs e)
		{
			Close();
			m_Parent.menuItemEnableAllAlerts_Click(sender, e);
		}

		private void buttonDisableAllAlerts_Click(object sender, System.EventArgs e)
		{
			Close();
			m_Parent.menuItemDisableAllAlerts_Click(sender, e);
		}

		private void buttonResetNotifications_Click(object sender, System.EventArgs e)
		{
			Close();
			m_Parent.menuItemGFResetNotifications_Click(sender, e);	
		}
		#endregion

		#region Windows generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.label4 = new System.Windows.Forms.Label();
			this.buttonShowAlerts = new OpenNETCF.Windows.Forms.Button2();
			this.buttonEnableAllAlerts = new OpenNETCF.Windows.Forms.Button2();
			this.buttonDisableAllAlerts = new OpenNETCF.Windows.Forms.Button2();
			this.buttonResetNotifications = new OpenNETCF.Windows.Forms.Button2();
			this.SuspendLayout();
			// 
			// label4
			// 
			this.label4.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.label4.Location = new System.Drawing.Point(15, 9);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(148, 20);
			this.label4.Text = "GeoFence options";
			// 
			// buttonShowAlerts
			// 
			this.buttonShowAlerts.ActiveBackColor = System.Drawing.Color.LightGray;
			this.buttonShowAlerts.BackColor = System.Drawing.Color.Gainsboro;
			this.buttonShowAlerts.BackgroundImage = null;
			this.buttonShowAlerts.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.buttonShowAlerts.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
			this.buttonShowAlerts.ForeColor = System.Drawing.Color.Black;
			this.buttonShowAlerts.Location = new System.Drawing.Point(62, 32);
			this.buttonShowAlerts.Name = "buttonShowAlerts";
			this.buttonShowAlerts.Size = new System.Drawing.Size(120, 38);
			this.buttonShowAlerts.TabIndex = 47;
			this.buttonShowAlerts.TabStop = false;
			this.buttonShowAlerts.Text = "Show Alerts";
			this.buttonShowAlerts.Click += new System.EventHandler(this.buttonShowAlerts_Click);
			// 
			// buttonEnableAllAlerts
			// 
			this.buttonEnableAllAlerts.ActiveBackColor = System.Drawing.Color.LightGray;
			this.buttonEnableAllAlerts.BackColor = System.Drawing.Color.Gainsboro;
			this.buttonEnableAllAlerts.BackgroundImage = null;
			this.buttonEnableAllAlerts.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.buttonEnableAllAlerts.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
			this.buttonEnableAllAlerts.ForeColor = System.Drawing.Color.Black;
			this.buttonEnableAllAlerts.Location = new System.Drawing.Point(62, 76);
			this.buttonEnableAllAlerts.Name = "buttonEnableAllAlerts";
			this.buttonEnableAllAlerts.Size = new System.Drawing.Size(120, 38);
			this.buttonEnableAllAlerts.TabIndex = 48;
			this.buttonEnableAllAlerts.TabStop = false;
			this.buttonEnableAllAlerts.Text = "Enable all Alerts";
			this.buttonEnableAllAlerts.Click += new System.EventHandler(this.buttonEnableAllAlerts_Click);
			// 
			// buttonDisableAllAlerts
			// 
			this.buttonDisableAllAlerts.ActiveBackColor = System.Drawing.Color.LightGray;
			this.buttonDisableAllAlerts.BackColor = System.Drawing.Color.Gainsboro;
			this.buttonDisableAllAlerts.BackgroundImage = null;
			this.buttonDisableAllAlerts.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.buttonDisableAllAlerts.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
			this.buttonDisableAllAlerts.ForeColor = System.Drawing.Color.Black;
			this.buttonDisableAllAlerts.Location = new System.Drawing.Point(62, 120);
			this.buttonDisableAllAlerts.Name = "buttonDisableAllAlerts";
			this.buttonDisableAllAlerts.Size = new System.Drawing.Size(120, 38);
			this.buttonDisableAllAlerts.TabIndex = 49;
			this.buttonDisableAllAlerts.TabStop = false;
			this.buttonDisableAllAlerts.Text = "Disable all Alerts";
			this.buttonDisableAllAlerts.Click += new System.EventHandler(this.buttonDisableAllAlerts_Click);
			// 
			// buttonResetNotifications
			// 
			this.buttonResetNotifications.ActiveBackColor = System.Drawing.Color.LightGray;
			this.buttonResetNotifications.BackColor = System.Drawing.Color.Gainsboro;
			this.buttonResetNotifications.BackgroundImage = null;
			this.buttonResetNotifications.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.buttonResetNotifications.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
			this.buttonResetNotifications.ForeColor = System.Drawing.Color.Black;
			this.buttonResetNotifications.Location = new System.Drawing.Point(62, 164);
			this.buttonResetNotifications.Name = "buttonResetNotifications";
			this.buttonResetNotifications.Size = new System.Drawing.Size(120, 38);
			this.buttonResetNotifications.TabIndex = 50;
			this.buttonResetNotifications.TabStop = false;
			this.buttonResetNotifications.Text = "Reset Notifications";
			this.buttonResetNotifications.Click += new System.EventHandler(this.buttonResetNotifications_Click);
			// 
			// FormGFOptions
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.buttonResetNotifications);
			this.Controls.Add(this.buttonDisableAllAlerts);
			this.Controls.Add(this.buttonEnableAllAlerts);
			this.Controls.Add(this.buttonShowAlerts);
			this.Controls.Add(this.label4);
			this.Menu = this.mainMenu1;
			this.Name = "FormGFOptions";
			this.Text = "Options";
			this.ResumeLayout(false);

		}
		#endregion

		#endregion
	}
}
