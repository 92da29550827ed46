/*
 * Edits one row of the GeoFence table. ClearFields or ShowRecord first fills the controls and sets
 * m_nID, then SaveRecord turns the controls into named parameters on the parent's shared database
 * object and runs an insert when m_nID is null, or an update of that ID otherwise. DeleteRecord
 * removes a row by ID without using the controls. The OK and Cancel menu items only set
 * DialogResult, so saving is left to whoever shows the form. RunQuery and GetCurrentPosition
 * report failure by returning true, while GetResultset reports success by returning false.
 */
using System;
using System.Data;
using System.Text;
using System.Windows.Forms;

namespace TrackMe {
    public partial class FormGFEdit : Form {

        /// <summary>
        /// Null means a new record; ShowRecord stores the loaded row's int ID here, and SaveRecord
        /// casts it back to int for the WHERE clause.
        /// </summary>
        object m_nID;
        FormMain m_FormParent;
        /// <summary>
        /// Borrowed from the parent, so its parameter list is shared; each query method clears it
        /// first so parameters left by an earlier call don't leak into this one.
        /// </summary>
        Utils.DB m_DB;

        public FormGFEdit(FormMain FormParent) {
            InitializeComponent();
            
            m_FormParent = FormParent;

            m_DB = m_FormParent.m_DB;

            // Clear ID
            m_nID = null;

            // Runs after InitializeComponent because it recolours the controls that call creates,
            // using the parent's configured colours.
            Utils.Generic.ChangeControlsBGColor(Controls, FormParent.Config.BGColor);
            Utils.Generic.ChangeControlsFGColor(Controls, FormParent.Config.FGColor);
        }

        /// <summary>
        /// A parse failure throws before the query runs, so nothing is written and the exception's
        /// message is shown instead; a failed query shows LastError.
        /// </summary>
        public void SaveRecord() {
            try {
                m_DB.ClearParameters();
                // An empty name is replaced by a fixed default rather than stored empty.
                if (textBoxName.Text != "") {
                    m_DB.AddParameter("Name", SqlDbType.NVarChar, textBoxName.Text);
                } else {
                    m_DB.AddParameter("Name", SqlDbType.NVarChar, "my alert");
                }
                m_DB.AddParameter("Enabled", SqlDbType.Bit, checkBoxEnabled.Checked);
                if (textBoxLat.Text != "") {
                    // double.Parse uses the current culture and throws on text such as "abc",
                    // jumping to the catch below; an empty box stores NULL instead.
                    m_DB.AddParameter("Latitude", SqlDbType.Float, double.Parse(textBoxLat.Text));
                } else {
                    m_DB.AddParameter("Latitude", SqlDbType.Float, DBNull.Value);
                }
                if (textBoxLong.Text != "") {
                    m_DB.AddParameter("Longitude", SqlDbType.Float, double.Parse(textBoxLong.Text));
                } else {
                    m_DB.AddParameter("Longitude", SqlDbType.Float, DBNull.Value);
                }
                // Only the Outside button is read, so Inside checked (the ClearFields default)
                // stores false.
                m_DB.AddParameter("FireOutside", SqlDbType.Bit, radioButtonOutside.Checked);
                m_DB.AddParameter("SendEmail", SqlDbType.Bit, checkBoxSendEmail.Checked);
                if (textBoxEmail.Text != "") {
                    m_DB.AddParameter("Email", SqlDbType.NVarChar, textBoxEmail.Text);
                } else {
                    m_DB.AddParameter("Email", SqlDbType.NVarChar, DBNull.Value);
                }
            
                // A blank box falls back to 10, so saving it stores 10 and a later ShowRecord
                // shows "10" in the box.
                if (textBoxDistance.Text != "") {
                    m_DB.AddParameter("Distance", SqlDbType.Float, float.Parse(textBoxDistance.Text));
                } else {
                    m_DB.AddParameter("Distance", SqlDbType.Float, 10);
                }
                if (textBoxComments.Text != "") {
                    m_DB.AddParameter("Comments", SqlDbType.NVarChar, textBoxComments.Text);
                } else {
                    m_DB.AddParameter("Comments", SqlDbType.NVarChar, DBNull.Value);
                }
                m_DB.AddParameter("Notified", SqlDbType.Bit, checkBoxNotified.Checked);
                m_DB.AddParameter("SendSMS", SqlDbType.Bit, checkBoxSendSMS.Checked);
                if (textBoxSMS.Text != "") {
                    m_DB.AddParameter("SMS", SqlDbType.NVarChar, textBoxSMS.Text);
                } else {
                    m_DB.AddParameter("SMS", SqlDbType.NVarChar, DBNull.Value);
                }


                string szSQL = "";
                // The same twelve parameters serve both statements; only the update adds @ID.
                if (m_nID == null) {
                    szSQL = "Insert into GeoFence (Name,Enabled,Latitude,Longitude,FireOutside,SendEmail,Email,Distance,Comments,Notified,SendSMS,SMS) ";
                    szSQL += "VALUES (@Name,@Enabled,@Latitude,@Longitude,@FireOutside,@SendEmail,@Email,@Distance,@Comments,@Notified,@SendSMS,@SMS)";
                } else {
                    m_DB.AddParameter("ID", SqlDbType.Int, (int)m_nID);
                    szSQL = "Update GeoFence Set Name=@Name,Enabled=@Enabled,Latitude=@Latitude,Longitude=@Longitude,FireOutside=@FireOutside,SendEmail=@SendEmail,Email=@Email,Distance=@Distance,Comments=@Comments,Notified=@Notified,SendSMS=@SendSMS,SMS=@SMS ";
                    szSQL += "WHERE ID=@ID";
                }
                bool bRes = m_DB.RunQuery(szSQL);
                if (bRes == true) {
                    Utils.Generic.ShowErrorMessage("Error: " + m_DB.LastError);
                }
            } catch (Exception xc) {
                Utils.Generic.ShowErrorMessage(xc.Message);
            }
        }

        /// <summary>
        /// Uses only the ID argument and leaves m_nID and the controls alone; unlike SaveRecord it
        /// has no try/catch, so an exception from the database object reaches the caller.
        /// </summary>
        public void DeleteRecord(int nID) {
            m_DB.ClearParameters();
            m_DB.AddParameter("ID", SqlDbType.Int, nID);

            string szSQL = "Delete from  GeoFence WHERE ID=@ID";
            bool bRes = m_DB.RunQuery(szSQL);
            if (bRes == true) {
                Utils.Generic.ShowErrorMessage("Error: " + m_DB.LastError);
            } 
        }

        /// <summary>
        /// Resets m_nID to null so the next SaveRecord inserts a new row, and checks Inside so
        /// FireOutside defaults to false.
        /// </summary>
        public void ClearFields() {
            m_nID = null;
            textBoxName.Text = "";
            checkBoxEnabled.Checked = false;
            textBoxLat.Text = "";
            textBoxLong.Text = "";
            radioButtonInside.Checked = true;
            checkBoxSendEmail.Checked = false;
            textBoxEmail .Text = "";
            checkBoxSendSMS.Checked = false;
            textBoxSMS.Text = "";
            textBoxComments.Text = "";
            checkBoxNotified.Checked = false;
            textBoxDistance.Text = "";
            // The label follows the parent's unit setting; the Distance number itself is not
            // converted here or when saving.
            if (m_FormParent.Config.Unit == (int)Utils.Generic.MeasurementUnit.Miles) {
                labelDistanceArea.Text = "Distance area (miles):";
            } else {
                labelDistanceArea.Text = "Distance area (Km):";
            }
        }

        public void ShowRecord(int nID) {
            
            bool bRes = false;
            System.Data.SqlServerCe.SqlCeDataReader sqlreader = null;
            try {
                // nID is an int, so the concatenated text can only be digits; false from
                // GetResultset is the success path.
                bRes = m_DB.GetResultset("Select * FROM GeoFence WHERE ID=" + nID.ToString(), ref sqlreader);
                if (bRes == false ) {
                    // Only the first row is read; if none matches, the controls and m_nID keep
                    // their previous values.
                    if (sqlreader.Read()) {
                        m_nID = sqlreader.GetInt32(sqlreader.GetOrdinal("ID"));
                        // Name, Enabled, Notified, Distance, FireOutside, SendEmail and SendSMS
                        // are read without an IsDBNull check, so the row must hold values for
                        // them; the other columns map NULL to an empty box.
                        textBoxName.Text = sqlreader.GetString(sqlreader.GetOrdinal("Name"));
                        checkBoxEnabled.Checked = sqlreader.GetBoolean(sqlreader.GetOrdinal("Enabled"));

                        checkBoxNotified.Checked = sqlreader.GetBoolean(sqlreader.GetOrdinal("Notified"));
                        textBoxDistance.Text = sqlreader.GetDouble(sqlreader.GetOrdinal("Distance")).ToString();
                        if (sqlreader.IsDBNull(sqlreader.GetOrdinal("Latitude")) == false) {
                            textBoxLat.Text = sqlreader.GetDouble(sqlreader.GetOrdinal("Latitude")).ToString();
                        } else {
                            textBoxLat.Text = "";
                        }
                        if (sqlreader.IsDBNull(sqlreader.GetOrdinal("Longitude")) == false) {
                            textBoxLong.Text = sqlreader.GetDouble(sqlreader.GetOrdinal("Longitude")).ToString();
                        } else {
                            textBoxLong.Text = "";
                        }

                        if (sqlreader.GetBoolean(sqlreader.GetOrdinal("FireOutside")) == true) {
                            radioButtonOutside.Checked = true;
                        } else {
                            radioButtonInside.Checked = true;
                        }
                        checkBoxSendEmail.Checked = sqlreader.GetBoolean(sqlreader.GetOrdinal("SendEmail"));
                        checkBoxSendSMS.Checked = sqlreader.GetBoolean(sqlreader.GetOrdinal("SendSMS"));
                        
                        if (sqlreader.IsDBNull(sqlreader.GetOrdinal("Email")) == false) {
                            textBoxEmail.Text = sqlreader.GetString(sqlreader.GetOrdinal("Email"));
                        } else {
                            textBoxEmail.Text = "";
                        }
                        if (sqlreader.IsDBNull(sqlreader.GetOrdinal("SMS")) == false) {
                            textBoxSMS.Text = sqlreader.GetString(sqlreader.GetOrdinal("SMS"));
                        } else {
                            textBoxSMS.Text = "";
                        }
                        if (sqlreader.IsDBNull(sqlreader.GetOrdinal("Comments")) == false) {
                            textBoxComments.Text = sqlreader.GetString(sqlreader.GetOrdinal("Comments"));
                        } else {
                            textBoxComments.Text = "";
                        }
                        if (m_FormParent.Config.Unit == (int)Utils.Generic.MeasurementUnit.Miles) {
                            labelDistanceArea.Text = "Distance area (miles):";
                        } else {
                            labelDistanceArea.Text = "Distance area (Km):";
                        }
                    }
                    sqlreader.Close();
                } else {
                    // Sends a failed query to the catch, where the reader is closed if it was set
                    // and a message is shown.
                    throw new Exception();
                }
            } catch (Exception xc) {
                if (sqlreader != null)
                    sqlreader.Close();
                Utils.Generic.ShowErrorMessage(xc.Message);
            }
        }

        /// <summary>
        /// Only closes a modal dialog with this result; nothing is saved here.
        /// </summary>
        private void menuItemOK_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.OK;
        }

        private void menuItemCancel_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.Cancel;
        }

        private void buttonAssignCurrentPosition_Click(object sender, EventArgs e) {
            double dLatitude,dLongitude;
            dLatitude = dLongitude = 0;

            // True means no position is available, so the boxes change only on false; the text
            // written there is parsed again by SaveRecord.
            if (m_FormParent.GetCurrentPosition(ref dLatitude, ref dLongitude) == true) {
                Utils.Generic.ShowErrorMessage("No valid positions available from GPS");
            } else {
                textBoxLat.Text = dLatitude.ToString();
                textBoxLong.Text = dLongitude.ToString();
            }
        }

    }
}
