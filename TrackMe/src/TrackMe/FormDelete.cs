/*
 * Shows a modal dialog in which the user picks which GPS positions to delete: a trip ("<Any>",
 * "<None>" or a trip fetched on request) and an optional date range. The parent reads the public
 * controls after OK, asks for confirmation and does the deletion.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TrackMe
{
	public class FormDelete : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem menuItemOK;
		private System.Windows.Forms.MenuItem menuItemCancel;
		private System.Windows.Forms.Label labelTripName;
		private System.Windows.Forms.Button buttonGetTrips;
		private System.Windows.Forms.Label labelFrom;
		private System.Windows.Forms.Label labelTo;
		/// <summary>
		/// The parent reads this after OK; the constructor fills it with "&lt;Any&gt;" then
		/// "&lt;None&gt;" and selects the first one.
		/// </summary>
		public System.Windows.Forms.ComboBox comboBoxTripName;
		/// <summary>
		/// While this is unchecked, both pickers stay disabled: the designer starts them disabled
		/// and checkBoxRange_CheckedChanged keeps them in step.
		/// </summary>
		public System.Windows.Forms.CheckBox checkBoxRange;
		public System.Windows.Forms.DateTimePicker dateTimePickerFrom;
		public System.Windows.Forms.DateTimePicker dateTimePickerTo;
		/// <summary>
		/// Parent form that supplies the configuration and the trip list.
		/// </summary>
		private FormMain m_FormParent;

		public FormDelete(FormMain FormParent)
		{
			InitializeComponent();
			m_FormParent = FormParent;

			comboBoxTripName.Items.Add("<Any>");
			comboBoxTripName.Items.Add("<None>");
			// SelectedIndex is set only after the two Adds, because index 0 does not exist in an
			// empty list.
			comboBoxTripName.SelectedIndex = 0;
			// From starts at midnight today and To at the current time, so a range ticked at 14:30
			// covers 00:00 to 14:30 of today.
			dateTimePickerFrom.Value = DateTime.Today;
			dateTimePickerTo.Value = DateTime.Now;

			// Runs after InitializeComponent so every control exists to be recolored; FormParent
			// must be non-null because its Config supplies both colors.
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
			this.menuItemOK = new System.Windows.Forms.MenuItem();
			this.menuItemCancel = new System.Windows.Forms.MenuItem();
			this.labelTripName = new System.Windows.Forms.Label();
			this.comboBoxTripName = new System.Windows.Forms.ComboBox();
			this.buttonGetTrips = new System.Windows.Forms.Button();
			this.checkBoxRange = new System.Windows.Forms.CheckBox();
			this.labelFrom = new System.Windows.Forms.Label();
			this.dateTimePickerFrom = new System.Windows.Forms.DateTimePicker();
			this.labelTo = new System.Windows.Forms.Label();
			this.dateTimePickerTo = new System.Windows.Forms.DateTimePicker();
			this.SuspendLayout();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.Add(this.menuItemOK);
			this.mainMenu.MenuItems.Add(this.menuItemCancel);
			this.menuItemOK.Text = "OK";
			this.menuItemOK.Click += new System.EventHandler(this.menuItemOK_Click);
			this.menuItemCancel.Text = "Cancel";
			this.menuItemCancel.Click += new System.EventHandler(this.menuItemCancel_Click);
			// 
			// trip
			// 
			this.labelTripName.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.labelTripName.Location = new System.Drawing.Point(6, 8);
			this.labelTripName.Size = new System.Drawing.Size(150, 16);
			this.labelTripName.Text = "Trip name:";
			this.comboBoxTripName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxTripName.Location = new System.Drawing.Point(6, 24);
			this.comboBoxTripName.Size = new System.Drawing.Size(150, 21);
			this.buttonGetTrips.Location = new System.Drawing.Point(160, 24);
			this.buttonGetTrips.Size = new System.Drawing.Size(72, 21);
			this.buttonGetTrips.Text = "Get trips";
			this.buttonGetTrips.Click += new System.EventHandler(this.buttonGetTrips_Click);
			// 
			// range
			// 
			this.checkBoxRange.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.checkBoxRange.Location = new System.Drawing.Point(6, 56);
			this.checkBoxRange.Size = new System.Drawing.Size(226, 18);
			this.checkBoxRange.Text = "Only between dates:";
			this.checkBoxRange.CheckedChanged += new System.EventHandler(this.checkBoxRange_CheckedChanged);
			this.labelFrom.Location = new System.Drawing.Point(6, 80);
			this.labelFrom.Size = new System.Drawing.Size(40, 16);
			this.labelFrom.Text = "From:";
			this.dateTimePickerFrom.CustomFormat = "yyyy-MM-dd HH:mm";
			this.dateTimePickerFrom.Enabled = false;
			this.dateTimePickerFrom.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dateTimePickerFrom.Location = new System.Drawing.Point(48, 78);
			this.dateTimePickerFrom.Size = new System.Drawing.Size(184, 20);
			this.labelTo.Location = new System.Drawing.Point(6, 106);
			this.labelTo.Size = new System.Drawing.Size(40, 16);
			this.labelTo.Text = "To:";
			this.dateTimePickerTo.CustomFormat = "yyyy-MM-dd HH:mm";
			this.dateTimePickerTo.Enabled = false;
			this.dateTimePickerTo.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dateTimePickerTo.Location = new System.Drawing.Point(48, 104);
			this.dateTimePickerTo.Size = new System.Drawing.Size(184, 20);
			// 
			// FormDelete
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.labelTripName);
			this.Controls.Add(this.comboBoxTripName);
			this.Controls.Add(this.buttonGetTrips);
			this.Controls.Add(this.checkBoxRange);
			this.Controls.Add(this.labelFrom);
			this.Controls.Add(this.dateTimePickerFrom);
			this.Controls.Add(this.labelTo);
			this.Controls.Add(this.dateTimePickerTo);
			this.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.Menu = this.mainMenu;
			this.Name = "FormDelete";
			this.Text = "Delete positions";
			this.ResumeLayout(false);
		}

		public void SetColors(Color colorBG, Color colorFG)
		{
			Utils.Generic.ChangeControlsBGColor(Controls, colorBG);
			Utils.Generic.ChangeControlsFGColor(Controls, colorFG);

			// Set after the helpers recolor the controls, replacing the designer's white
			// background with the configured color.
			BackColor = colorBG;
		}

		private void menuItemOK_Click(object sender, System.EventArgs e)
		{
			// Setting DialogResult ends ShowDialog with this value.
			DialogResult = DialogResult.OK;
		}

		private void menuItemCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

		private void checkBoxRange_CheckedChanged(object sender, System.EventArgs e)
		{
			dateTimePickerFrom.Enabled = checkBoxRange.Checked;
			// The pickers keep their values while disabled, so the parent reads the range only if
			// checkBoxRange is checked.
			dateTimePickerTo.Enabled = checkBoxRange.Checked;
		}

		private void buttonGetTrips_Click(object sender, System.EventArgs e)
		{
			// The current text is kept so the same trip can be selected again after FillTripList
			// rewrites Items.
			string cPrevious = comboBoxTripName.Text;
			FormTrips.FillTripList(comboBoxTripName.Items, m_FormParent.GetTripList(m_FormParent.Config.Remote), "<Any>", "<None>");

			int nIndex = comboBoxTripName.Items.IndexOf(cPrevious);
			// If the old name is gone, IndexOf gives -1 and the first entry is selected.
			comboBoxTripName.SelectedIndex = (nIndex >= 0) ? nIndex : 0;
		}
	}
}
