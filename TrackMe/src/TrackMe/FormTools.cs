/*
 * Shows a Tools screen of eight icon buttons, each of which hides this form and passes its click
 * on to a matching menu handler of the owning FormMain, where the actual work happens. The
 * constructor first builds the controls, then loads the button icons from the application's icons
 * folder, stores the parent, and finally applies the parent's configured background and foreground
 * colors. Because the handlers pass through the original sender and event arguments, FormMain
 * receives them unchanged. The form is hidden rather than closed, so the object stays alive after
 * a button is used.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TrackMe
{
	/// <summary>
	/// Summary description for FormTools.
	/// </summary>
	public class FormTools : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private OpenNETCF.Windows.Forms.Button2 buttonForceUpdate;
		private OpenNETCF.Windows.Forms.Button2 buttonUploadOfflinePositions;
		private OpenNETCF.Windows.Forms.Button2 buttonExportData;
		private OpenNETCF.Windows.Forms.Button2 buttonManageTrips;
		private OpenNETCF.Windows.Forms.Button2 buttonDeletePositions;
		private OpenNETCF.Windows.Forms.Button2 buttonSendPositionByEmail;
		private OpenNETCF.Windows.Forms.Button2 buttonSendPositionBySMS;
		private System.Windows.Forms.MainMenu mainMenu1;
		private OpenNETCF.Windows.Forms.Button2 buttonFindBuddy;

		/// <summary>
		/// This is the owner whose menu handlers carry out every button action here; the
		/// constructor reads FormParent.Config, so a null parent throws before this form is usable.
		/// </summary>
		private FormMain m_Parent;

		public FormTools(FormMain FormParent)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// LoadIcons writes to the button fields, so it has to run after InitializeComponent
			// has created them, or it would hit null references.
			LoadIcons();

			// Remember parent
			m_Parent = FormParent;
			// SetColors runs after InitializeComponent, so the configured colors replace the
			// designer's fixed Gainsboro, Black and White instead of being overwritten by them.
			SetColors(FormParent.Config.BGColor, FormParent.Config.FGColor);			
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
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
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.buttonForceUpdate = new OpenNETCF.Windows.Forms.Button2();
			this.buttonUploadOfflinePositions = new OpenNETCF.Windows.Forms.Button2();
			this.buttonExportData = new OpenNETCF.Windows.Forms.Button2();
			this.buttonManageTrips = new OpenNETCF.Windows.Forms.Button2();
			this.buttonDeletePositions = new OpenNETCF.Windows.Forms.Button2();
			this.buttonSendPositionByEmail = new OpenNETCF.Windows.Forms.Button2();
			this.buttonSendPositionBySMS = new OpenNETCF.Windows.Forms.Button2();
			this.buttonFindBuddy = new OpenNETCF.Windows.Forms.Button2();
			this.SuspendLayout();
			// 
			// buttonForceUpdate
			// 
			this.buttonForceUpdate.ActiveBackColor = System.Drawing.Color.LightGray;
			this.buttonForceUpdate.BackColor = System.Drawing.Color.Gainsboro;
			this.buttonForceUpdate.BackgroundImage = null;
			this.buttonForceUpdate.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.buttonForceUpdate.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
			this.buttonForceUpdate.ForeColor = System.Drawing.Color.Black;
			this.buttonForceUpdate.Location = new System.Drawing.Point(3, 3);
			this.buttonForceUpdate.Name = "buttonForceUpdate";
			this.buttonForceUpdate.Size = new System.Drawing.Size(120, 38);
			this.buttonForceUpdate.TabIndex = 46;
			this.buttonForceUpdate.TabStop = false;
			this.buttonForceUpdate.Text = "Force Update Now";
			this.buttonForceUpdate.Click += new System.EventHandler(this.buttonForceUpdate_Click);
			// 
			// buttonUploadOfflinePositions
			// 
			this.buttonUploadOfflinePositions.ActiveBackColor = System.Drawing.Color.LightGray;
			this.buttonUploadOfflinePositions.BackColor = System.Drawing.Color.Gainsboro;
			this.buttonUploadOfflinePositions.BackgroundImage = null;
			this.buttonUploadOfflinePositions.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.buttonUploadOfflinePositions.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
			this.buttonUploadOfflinePositions.ForeColor = System.Drawing.Color.Black;
			this.buttonUploadOfflinePositions.Location = new System.Drawing.Point(3, 47);
			this.buttonUploadOfflinePositions.Name = "buttonUploadOfflinePositions";
			this.buttonUploadOfflinePositions.Size = new System.Drawing.Size(120, 38);
			this.buttonUploadOfflinePositions.TabIndex = 54;
			this.buttonUploadOfflinePositions.TabStop = false;
			this.buttonUploadOfflinePositions.Text = "Upload Offline Data";
			this.buttonUploadOfflinePositions.Click += new System.EventHandler(this.buttonUploadOfflinePositions_Click);
			// 
			// buttonExportData
			// 
			this.buttonExportData.ActiveBackColor = System.Drawing.Color.LightGray;
			this.buttonExportData.BackColor = System.Drawing.Color.Gainsboro;
			this.buttonExportData.BackgroundImage = null;
			this.buttonExportData.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.buttonExportData.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
			this.buttonExportData.ForeColor = System.Drawing.Color.Black;
			this.buttonExportData.Location = new System.Drawing.Point(129, 3);
			this.buttonExportData.Name = "buttonExportData";
			this.buttonExportData.Size = new System.Drawing.Size(109, 38);
			this.buttonExportData.TabIndex = 55;
			this.buttonExportData.TabStop = false;
			this.buttonExportData.Text = "Export Data";
			this.buttonExportData.Click += new System.EventHandler(this.buttonExportData_Click);
			// 
			// buttonManageTrips
			// 
			this.buttonManageTrips.ActiveBackColor = System.Drawing.Color.LightGray;
			this.buttonManageTrips.BackColor = System.Drawing.Color.Gainsboro;
			this.buttonManageTrips.BackgroundImage = null;
			this.buttonManageTrips.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.buttonManageTrips.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
			this.buttonManageTrips.ForeColor = System.Drawing.Color.Black;
			this.buttonManageTrips.Location = new System.Drawing.Point(129, 47);
			this.buttonManageTrips.Name = "buttonManageTrips";
			this.buttonManageTrips.Size = new System.Drawing.Size(109, 38);
			this.buttonManageTrips.TabIndex = 61;
			this.buttonManageTrips.TabStop = false;
			this.buttonManageTrips.Text = "Manage Trips";
			this.buttonManageTrips.Click += new System.EventHandler(this.buttonManageTrips_Click);
			// 
			// buttonDeletePositions
			// 
			this.buttonDeletePositions.ActiveBackColor = System.Drawing.Color.LightGray;
			this.buttonDeletePositions.BackColor = System.Drawing.Color.Gainsboro;
			this.buttonDeletePositions.BackgroundImage = null;
			this.buttonDeletePositions.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.buttonDeletePositions.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
			this.buttonDeletePositions.ForeColor = System.Drawing.Color.Black;
			this.buttonDeletePositions.Location = new System.Drawing.Point(129, 91);
			this.buttonDeletePositions.Name = "buttonDeletePositions";
			this.buttonDeletePositions.Size = new System.Drawing.Size(108, 38);
			this.buttonDeletePositions.TabIndex = 62;
			this.buttonDeletePositions.TabStop = false;
			this.buttonDeletePositions.Text = "Delete Positions";
			this.buttonDeletePositions.Click += new System.EventHandler(this.buttonDeletePositions_Click);
			// 
			// buttonSendPositionByEmail
			// 
			this.buttonSendPositionByEmail.ActiveBackColor = System.Drawing.Color.LightGray;
			this.buttonSendPositionByEmail.BackColor = System.Drawing.Color.Gainsboro;
			this.buttonSendPositionByEmail.BackgroundImage = null;
			this.buttonSendPositionByEmail.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.buttonSendPositionByEmail.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
			this.buttonSendPositionByEmail.ForeColor = System.Drawing.Color.Black;
			this.buttonSendPositionByEmail.Location = new System.Drawing.Point(3, 135);
			this.buttonSendPositionByEmail.Name = "buttonSendPositionByEmail";
			this.buttonSendPositionByEmail.Size = new System.Drawing.Size(120, 38);
			this.buttonSendPositionByEmail.TabIndex = 63;
			this.buttonSendPositionByEmail.TabStop = false;
			this.buttonSendPositionByEmail.Text = "Send position email";
			this.buttonSendPositionByEmail.Click += new System.EventHandler(this.buttonSendPositionByEmail_Click);
			// 
			// buttonSendPositionBySMS
			// 
			this.buttonSendPositionBySMS.ActiveBackColor = System.Drawing.Color.LightGray;
			this.buttonSendPositionBySMS.BackColor = System.Drawing.Color.Gainsboro;
			this.buttonSendPositionBySMS.BackgroundImage = null;
			this.buttonSendPositionBySMS.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.buttonSendPositionBySMS.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
			this.buttonSendPositionBySMS.ForeColor = System.Drawing.Color.Black;
			this.buttonSendPositionBySMS.Location = new System.Drawing.Point(129, 135);
			this.buttonSendPositionBySMS.Name = "buttonSendPositionBySMS";
			this.buttonSendPositionBySMS.Size = new System.Drawing.Size(109, 38);
			this.buttonSendPositionBySMS.TabIndex = 64;
			this.buttonSendPositionBySMS.TabStop = false;
			this.buttonSendPositionBySMS.Text = "Send position sms";
			this.buttonSendPositionBySMS.Click += new System.EventHandler(this.buttonSendPositionBySMS_Click);
			// 
			// buttonFindBuddy
			// 
			this.buttonFindBuddy.ActiveBackColor = System.Drawing.Color.LightGray;
			this.buttonFindBuddy.BackColor = System.Drawing.Color.Gainsboro;
			this.buttonFindBuddy.BackgroundImage = null;
			this.buttonFindBuddy.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.buttonFindBuddy.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
			this.buttonFindBuddy.ForeColor = System.Drawing.Color.Black;
			this.buttonFindBuddy.Location = new System.Drawing.Point(3, 91);
			this.buttonFindBuddy.Name = "buttonFindBuddy";
			this.buttonFindBuddy.Size = new System.Drawing.Size(120, 38);
			this.buttonFindBuddy.TabIndex = 65;
			this.buttonFindBuddy.TabStop = false;
			this.buttonFindBuddy.Text = "Find closest buddy";
			this.buttonFindBuddy.Click += new System.EventHandler(this.buttonFindBuddy_Click);
			// 
			// FormTools
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.buttonFindBuddy);
			this.Controls.Add(this.buttonSendPositionBySMS);
			this.Controls.Add(this.buttonSendPositionByEmail);
			this.Controls.Add(this.buttonDeletePositions);
			this.Controls.Add(this.buttonManageTrips);
			this.Controls.Add(this.buttonExportData);
			this.Controls.Add(this.buttonUploadOfflinePositions);
			this.Controls.Add(this.buttonForceUpdate);
			this.KeyPreview = true;
			this.Menu = this.mainMenu1;
			this.Name = "FormTools";
			this.Text = "Tools";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Each icon path is the application folder plus "/icons/" plus a fixed file name, for
		/// example &lt;app&gt;/icons/find_buddy.png; every button gets its image on the left and
		/// its text on the right.
		/// </summary>
		public void LoadIcons()
		{
			// Button Icon
			String basePath = Utils.Generic.GetAppPath() + "/icons/";

			// A single try covers all eight bitmaps, so the first missing or unreadable file stops
			// the remaining assignments: buttons set earlier keep their icons, later ones get
			// none, and one error message reports the exception text.
			try
			{
				// Manage trips
				buttonManageTrips.Image = new Bitmap(basePath + "manage_trips.png");
				buttonManageTrips.ImageAlign = OpenNETCF.Drawing.ContentAlignment2.MiddleLeft;
				buttonManageTrips.TextAlign = OpenNETCF.Drawing.ContentAlignment2.MiddleRight;

				// Force update
				buttonForceUpdate.Image = new Bitmap(basePath + "force_update.png");
				buttonForceUpdate.ImageAlign = OpenNETCF.Drawing.ContentAlignment2.MiddleLeft;
				buttonForceUpdate.TextAlign = OpenNETCF.Drawing.ContentAlignment2.MiddleRight;

				// Upload offline positions
				buttonUploadOfflinePositions.Image = new Bitmap(basePath + "upload_offline_positions.png");
				buttonUploadOfflinePositions.ImageAlign = OpenNETCF.Drawing.ContentAlignment2.MiddleLeft;
				buttonUploadOfflinePositions.TextAlign = OpenNETCF.Drawing.ContentAlignment2.MiddleRight;

				// Export data
				buttonExportData.Image = new Bitmap(basePath + "export_data.png");
				buttonExportData.ImageAlign = OpenNETCF.Drawing.ContentAlignment2.MiddleLeft;
				buttonExportData.TextAlign = OpenNETCF.Drawing.ContentAlignment2.MiddleRight;

				// Delete positions
				buttonDeletePositions.Image = new Bitmap(basePath + "delete_gps_positions.png");
				buttonDeletePositions.ImageAlign = OpenNETCF.Drawing.ContentAlignment2.MiddleLeft;
				buttonDeletePositions.TextAlign = OpenNETCF.Drawing.ContentAlignment2.MiddleRight;

				// Send position to email
				buttonSendPositionByEmail.Image = new Bitmap(basePath + "position_to_email.png");
				buttonSendPositionByEmail.ImageAlign = OpenNETCF.Drawing.ContentAlignment2.MiddleLeft;
				buttonSendPositionByEmail.TextAlign = OpenNETCF.Drawing.ContentAlignment2.MiddleRight;

				// Send position to SMS
				buttonSendPositionBySMS.Image = new Bitmap(basePath + "position_to_sms.png");
				buttonSendPositionBySMS.ImageAlign = OpenNETCF.Drawing.ContentAlignment2.MiddleLeft;
				buttonSendPositionBySMS.TextAlign = OpenNETCF.Drawing.ContentAlignment2.MiddleRight;				

				// Find buddy
				buttonFindBuddy.Image = new Bitmap(basePath + "find_buddy.png");
				buttonFindBuddy.ImageAlign = OpenNETCF.Drawing.ContentAlignment2.MiddleLeft;
				buttonFindBuddy.TextAlign = OpenNETCF.Drawing.ContentAlignment2.MiddleRight;
			}
			catch (Exception ex)
			{
				Utils.Generic.ShowErrorMessage("Error loading icons (" + ex.Message + ")");
			}
		}

		public void SetColors(Color colorBG, Color colorFG)
		{
			// The shared helpers recolor the controls in this form's Controls collection; the
			// form's own BackColor is set separately, since the helpers receive only that
			// collection.
			Utils.Generic.ChangeControlsBGColor(this.Controls, colorBG);
			Utils.Generic.ChangeControlsFGColor(this.Controls, colorFG);
			this.BackColor = colorBG;							
		}

		private void buttonUploadOfflinePositions_Click(object sender, System.EventArgs e)
		{
			// Every button handler hides this form first and then calls the FormMain handler with
			// the same sender and event arguments, so FormMain runs with the Tools screen out of
			// sight.
			this.Hide();
			m_Parent.menuItemUploadOfflinePositions_Click(sender, e);
		}

		private void buttonForceUpdate_Click(object sender, EventArgs e)
		{
			this.Hide();
			m_Parent.menuItemForceUpdateNow_Click(sender, e);
		}

		private void buttonExportData_Click(object sender, EventArgs e)
		{
			this.Hide();
			m_Parent.menuItemExportData_Click(sender, e);
		}

		private void buttonManageTrips_Click(object sender, EventArgs e)
		{
			this.Hide();
			m_Parent.menuItemManageTrips_Click(sender, e);
		}

		private void buttonDeletePositions_Click(object sender, EventArgs e)
		{
			this.Hide();
			// The Delete Positions button forwards to FormMain's menuItemDelete_Click, whose name
			// differs from the button's name.
			m_Parent.menuItemDelete_Click(sender, e);
		}

		private void buttonSendPositionByEmail_Click(object sender, EventArgs e)
		{
			this.Hide();
			m_Parent.menuItemSendPositionByEmail_Click(sender, e);
		}

		private void buttonSendPositionBySMS_Click(object sender, EventArgs e)
		{
			this.Hide();
			m_Parent.menuItemSendPositionBySMS_Click(sender, e);
		}

		private void buttonFindBuddy_Click(object sender, EventArgs e)
		{
			this.Hide();
			// The Find closest buddy button forwards to FormMain's menuItemFindClosestBuddy_Click.
			m_Parent.menuItemFindClosestBuddy_Click(sender, e);
		}
	}
}
