/*
 * Lists the GeoFence alerts of the local database (name, enabled, notified) and lets the user
 * create, edit and delete them through one FormGFEdit dialog, listing them again after each change.
 * The parent creates a new instance each time, calls ShowList and shows it modeless; "Done"
 * closes it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TrackMe
{
	public class FormGFList : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem menuItemNew;
		private System.Windows.Forms.MenuItem menuItemEdit;
		private System.Windows.Forms.MenuItem menuItemDelete;
		private System.Windows.Forms.MenuItem menuItemDone;
		/// <summary>
		/// Each item's Tag holds the alert ID as a boxed int, which GetSelectedID casts back;
		/// storing any other type there would make that cast throw.
		/// </summary>
		private System.Windows.Forms.ListView listViewAlerts;
		private System.Windows.Forms.ColumnHeader columnHeaderName;
		private System.Windows.Forms.ColumnHeader columnHeaderEnabled;
		private System.Windows.Forms.ColumnHeader columnHeaderNotified;
		/// <summary>
		/// Parent form that owns the database connection.
		/// </summary>
		private FormMain m_FormParent;
		/// <summary>
		/// Edit dialog, created once and reused for New and Edit.
		/// </summary>
		private FormGFEdit m_Edit;

		public FormGFList(FormMain FormParent)
		{
			InitializeComponent();
			m_FormParent = FormParent;
			// The dialog is created once here and disposed in Dispose, not per click, so each New
			// or Edit must first reset or load its fields.
			m_Edit = new FormGFEdit(m_FormParent);

			SetColors(m_FormParent.Config.BGColor, m_FormParent.Config.FGColor);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
				// m_Edit is a separate form that is neither in components nor in Controls, so it
				// has to be disposed here explicitly.
				m_Edit.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.menuItemNew = new System.Windows.Forms.MenuItem();
			this.menuItemEdit = new System.Windows.Forms.MenuItem();
			this.menuItemDelete = new System.Windows.Forms.MenuItem();
			this.menuItemDone = new System.Windows.Forms.MenuItem();
			this.listViewAlerts = new System.Windows.Forms.ListView();
			this.columnHeaderName = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderEnabled = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderNotified = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.Add(this.menuItemNew);
			this.mainMenu.MenuItems.Add(this.menuItemEdit);
			this.mainMenu.MenuItems.Add(this.menuItemDelete);
			this.mainMenu.MenuItems.Add(this.menuItemDone);
			this.menuItemNew.Text = "New";
			this.menuItemNew.Click += new System.EventHandler(this.menuItemNew_Click);
			this.menuItemEdit.Text = "Edit";
			this.menuItemEdit.Click += new System.EventHandler(this.menuItemEdit_Click);
			this.menuItemDelete.Text = "Delete";
			this.menuItemDelete.Click += new System.EventHandler(this.menuItemDelete_Click);
			this.menuItemDone.Text = "Done";
			this.menuItemDone.Click += new System.EventHandler(this.menuItemDone_Click);
			// 
			// listViewAlerts
			// 
			this.listViewAlerts.Columns.Add(this.columnHeaderName);
			this.listViewAlerts.Columns.Add(this.columnHeaderEnabled);
			this.listViewAlerts.Columns.Add(this.columnHeaderNotified);
			this.listViewAlerts.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listViewAlerts.FullRowSelect = true;
			this.listViewAlerts.HideSelection = false;
			this.listViewAlerts.MultiSelect = false;
			this.listViewAlerts.View = System.Windows.Forms.View.Details;
			this.columnHeaderName.Text = "Name";
			this.columnHeaderName.Width = 120;
			this.columnHeaderEnabled.Text = "Enabled";
			this.columnHeaderEnabled.Width = 55;
			this.columnHeaderNotified.Text = "Notified";
			this.columnHeaderNotified.Width = 55;
			// 
			// FormGFList
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.listViewAlerts);
			this.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.Menu = this.mainMenu;
			this.Name = "FormGFList";
			this.Text = "GeoFence alerts";
			this.ResumeLayout(false);
		}

		public void SetColors(Color colorBG, Color colorFG)
		{
			Utils.Generic.ChangeControlsBGColor(Controls, colorBG);
			Utils.Generic.ChangeControlsFGColor(Controls, colorFG);

			BackColor = colorBG;
		}

		/// <summary>
		/// Fills the list from the GeoFence table, one item per alert with its ID in Tag.
		/// </summary>
		public void ShowList()
		{
			Utils.DB oDB = m_FormParent.m_DB;
			System.Data.SqlServerCe.SqlCeDataReader oReader = null;

			// The list is emptied first so that refreshing after a change does not show alerts
			// twice.
			listViewAlerts.Items.Clear();

			// Queued parameters outlive each query in Utils.DB, so earlier ones are dropped first.
			oDB.ClearParameters();
			// GetResultset returns true on failure; the method then returns before the try, so the
			// finally that closes oReader is not reached and the list stays empty.
			if (oDB.GetResultset("Select ID, Name, Enabled, Notified FROM GeoFence order by Name", ref oReader))
			{
				Utils.Generic.ShowErrorMessage("Error: " + oDB.LastError);
				return;
			}

			try
			{
				// A read error stops the loop partway: rows already added stay in the list, and
				// finally still closes the reader.
				while (oReader.Read())
				{
					ListViewItem oItem = new ListViewItem(oReader.GetString(oReader.GetOrdinal("Name")));
					oItem.SubItems.Add(YesNo(oReader, "Enabled"));
					oItem.SubItems.Add(YesNo(oReader, "Notified"));
					oItem.Tag = oReader.GetInt32(oReader.GetOrdinal("ID"));
					listViewAlerts.Items.Add(oItem);
				}
			}
			catch (Exception ex)
			{
				Utils.Generic.ShowErrorMessage("Error: " + ex.Message);
			}
			finally
			{
				oReader.Close();
			}
		}

		private static string YesNo(System.Data.SqlServerCe.SqlCeDataReader oReader, string cColumn)
		{
			int nOrdinal = oReader.GetOrdinal(cColumn);

			// A NULL column counts as "No", so for example Enabled NULL shows "No" and Enabled
			// true shows "Yes".
			if (oReader.IsDBNull(nOrdinal) || !oReader.GetBoolean(nOrdinal))
			{
				return "No";
			}
			return "Yes";
		}

		/// <summary>
		/// Puts the ID of the selected alert in nID; returns true, after telling the user, when
		/// no alert is selected.
		/// </summary>
		private bool GetSelectedID(ref int nID)
		{
			// MultiSelect is false, so at most one index is selected and SelectedIndices[0] is
			// that item.
			if (listViewAlerts.SelectedIndices.Count == 0)
			{
				Utils.Generic.ShowErrorMessage("Please select an alert first.");
				// True means nothing is selected, and both callers return on true.
				return true;
			}
			nID = (int)listViewAlerts.Items[listViewAlerts.SelectedIndices[0]].Tag;
			return false;
		}

		private void menuItemNew_Click(object sender, System.EventArgs e)
		{
			// The reused dialog would otherwise still show the alert edited last.
			m_Edit.ClearFields();
			if (m_Edit.ShowDialog() == DialogResult.OK)
			{
				// SaveRecord runs only on OK; Cancel leaves the database untouched and the list is
				// not reloaded.
				m_Edit.SaveRecord();
				ShowList();
			}
		}

		private void menuItemEdit_Click(object sender, System.EventArgs e)
		{
			int nID = 0;

			if (GetSelectedID(ref nID))
			{
				return;
			}

			// Loads the chosen alert into the shared dialog before it is shown.
			m_Edit.ShowRecord(nID);
			if (m_Edit.ShowDialog() == DialogResult.OK)
			{
				m_Edit.SaveRecord();
				ShowList();
			}
		}

		private void menuItemDelete_Click(object sender, System.EventArgs e)
		{
			int nID = 0;

			if (GetSelectedID(ref nID))
			{
				return;
			}

			// Yes is the default button; only an explicit No cancels the deletion.
			if (MessageBox.Show("Are you sure that you want to delete the selected alert?", "GeoFence", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.No)
			{
				return;
			}

			// The deletion goes through the edit dialog's DeleteRecord, and the list is reloaded
			// afterwards so the row disappears.
			m_Edit.DeleteRecord(nID);
			ShowList();
		}

		private void menuItemDone_Click(object sender, System.EventArgs e)
		{
			// When the form is shown modeless, Close also disposes it, which reaches Dispose and
			// frees m_Edit.
			Close();
		}
	}
}
