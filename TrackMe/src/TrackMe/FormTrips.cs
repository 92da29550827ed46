/*
 * Lists the trips (remote or local, as configured) and lets the user add, rename and delete them
 * through the parent form, refreshing the list after each call that succeeds. The parent keeps
 * one instance and shows it modeless, so "Done" and closing the window only hide it.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace TrackMe
{
	public class FormTrips : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem menuItemDone;
		private System.Windows.Forms.Label labelTrips;
		private System.Windows.Forms.ListBox listBoxTrips;
		private System.Windows.Forms.Button buttonRefresh;
		private System.Windows.Forms.Label labelTripName;
		private System.Windows.Forms.TextBox textBoxTripName;
		private System.Windows.Forms.Button buttonAdd;
		private System.Windows.Forms.Button buttonRename;
		private System.Windows.Forms.Button buttonDelete;
		/// <summary>
		/// Parent form that supplies the configuration and does the trip calls.
		/// </summary>
		private FormMain m_FormParent;

		public FormTrips(FormMain FormParent)
		{
			InitializeComponent();
			m_FormParent = FormParent;

			SetColors(m_FormParent.Config.BGColor, m_FormParent.Config.FGColor);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.menuItemDone = new System.Windows.Forms.MenuItem();
			this.labelTrips = new System.Windows.Forms.Label();
			this.listBoxTrips = new System.Windows.Forms.ListBox();
			this.buttonRefresh = new System.Windows.Forms.Button();
			this.labelTripName = new System.Windows.Forms.Label();
			this.textBoxTripName = new System.Windows.Forms.TextBox();
			this.buttonAdd = new System.Windows.Forms.Button();
			this.buttonRename = new System.Windows.Forms.Button();
			this.buttonDelete = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.Add(this.menuItemDone);
			this.menuItemDone.Text = "Done";
			this.menuItemDone.Click += new System.EventHandler(this.menuItemDone_Click);
			// 
			// list
			// 
			this.labelTrips.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.labelTrips.Location = new System.Drawing.Point(6, 4);
			this.labelTrips.Size = new System.Drawing.Size(150, 16);
			this.labelTrips.Text = "Trips:";
			this.listBoxTrips.Location = new System.Drawing.Point(6, 20);
			this.listBoxTrips.Size = new System.Drawing.Size(226, 134);
			this.listBoxTrips.SelectedIndexChanged += new System.EventHandler(this.listBoxTrips_SelectedIndexChanged);
			this.buttonRefresh.Location = new System.Drawing.Point(6, 158);
			this.buttonRefresh.Size = new System.Drawing.Size(70, 22);
			this.buttonRefresh.Text = "Refresh";
			this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
			// 
			// name and actions
			// 
			this.labelTripName.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.labelTripName.Location = new System.Drawing.Point(6, 188);
			this.labelTripName.Size = new System.Drawing.Size(226, 16);
			this.labelTripName.Text = "Name (new or renamed trip):";
			this.textBoxTripName.Location = new System.Drawing.Point(6, 204);
			this.textBoxTripName.Size = new System.Drawing.Size(226, 20);
			this.buttonAdd.Location = new System.Drawing.Point(6, 232);
			this.buttonAdd.Size = new System.Drawing.Size(70, 22);
			this.buttonAdd.Text = "Add";
			this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
			this.buttonRename.Location = new System.Drawing.Point(84, 232);
			this.buttonRename.Size = new System.Drawing.Size(70, 22);
			this.buttonRename.Text = "Rename";
			this.buttonRename.Click += new System.EventHandler(this.buttonRename_Click);
			this.buttonDelete.Location = new System.Drawing.Point(162, 232);
			this.buttonDelete.Size = new System.Drawing.Size(70, 22);
			this.buttonDelete.Text = "Delete";
			this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
			// 
			// FormTrips
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.labelTrips);
			this.Controls.Add(this.listBoxTrips);
			this.Controls.Add(this.buttonRefresh);
			this.Controls.Add(this.labelTripName);
			this.Controls.Add(this.textBoxTripName);
			this.Controls.Add(this.buttonAdd);
			this.Controls.Add(this.buttonRename);
			this.Controls.Add(this.buttonDelete);
			this.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.Menu = this.mainMenu;
			this.Name = "FormTrips";
			this.Text = "Trips";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormTrips_Closing);
			this.ResumeLayout(false);
		}

		public void SetColors(Color colorBG, Color colorFG)
		{
			Utils.Generic.ChangeControlsBGColor(Controls, colorBG);
			Utils.Generic.ChangeControlsFGColor(Controls, colorFG);

			BackColor = colorBG;
		}

		private void RefreshList()
		{
			FillTripList(listBoxTrips.Items, m_FormParent.GetTripList(m_FormParent.Config.Remote));
		}

		/// <summary>
		/// Fills a list with its first items and the trips of a GetTripList answer: "Result:a|b" when
		/// remote, "a|b" when local; an empty answer means no trips or an error the parent already reported.
		/// </summary>
		internal static void FillTripList(IList items, string cTrips, params string[] aFirst)
		{
			items.Clear();
			foreach (string cItem in aFirst)
			{
				items.Add(cItem);
			}
			foreach (string cTrip in cTrips.Replace("Result:", "").Split('|'))
			{
				if (cTrip != "")
				{
					items.Add(cTrip);
				}
			}
		}

		/// <summary>
		/// Name of the selected trip, or "" when none is selected (the parent then reports the
		/// missing name).
		/// </summary>
		private string SelectedTrip()
		{
			if (listBoxTrips.SelectedIndex < 0)
			{
				return "";
			}
			return listBoxTrips.SelectedItem.ToString();
		}

		private void listBoxTrips_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (listBoxTrips.SelectedIndex >= 0)
			{
				textBoxTripName.Text = SelectedTrip();
			}
		}

		private void buttonRefresh_Click(object sender, System.EventArgs e)
		{
			RefreshList();
		}

		private void buttonAdd_Click(object sender, System.EventArgs e)
		{
			if (!m_FormParent.AddTrip(m_FormParent.Config.Remote, textBoxTripName.Text.Trim()))
			{
				RefreshList();
			}
		}

		private void buttonRename_Click(object sender, System.EventArgs e)
		{
			if (!m_FormParent.RenameTrip(m_FormParent.Config.Remote, SelectedTrip(), textBoxTripName.Text.Trim()))
			{
				RefreshList();
			}
		}

		private void buttonDelete_Click(object sender, System.EventArgs e)
		{
			string cName = SelectedTrip();

			// Deleting a trip also deletes its positions, so the user confirms first.
			if (cName != "" && MessageBox.Show("Are you sure that you want to delete the trip " + cName + " and its GPS positions?", "Trips", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.No)
			{
				return;
			}

			if (!m_FormParent.DeleteTrip(m_FormParent.Config.Remote, cName))
			{
				textBoxTripName.Text = "";
				RefreshList();
			}
		}

		private void menuItemDone_Click(object sender, System.EventArgs e)
		{
			Hide();
		}

		private void FormTrips_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The parent reuses this instance and disposes it itself, so closing only hides it.
			e.Cancel = true;
			Hide();
		}
	}
}
