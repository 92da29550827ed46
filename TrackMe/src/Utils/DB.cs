/*
 * Wraps one SQL Server Compact connection and a list of named parameters for running queries
 * against a local database file. Callers open it with Connect, queue values with AddParameter,
 * then run GetScalar, GetResultset or RunQuery, each of which copies every queued parameter into a
 * new command. Parameters stay queued across calls until ClearParameters or Disconnect, so a later
 * query still receives earlier values. Every bool method returns false on success and true on
 * failure, and LastError keeps the failure's message until the next failure replaces it.
 */
using System;
using System.IO;
using System.Data;
using System.Collections.Generic;
using System.Data.SqlServerCe;

namespace Utils
{
    public class DB
    {
        private struct StructParameter
        {
            public string Name;
            public SqlDbType Type;
            public object value;
        }

        public string LastError { get { return m_cLastError; } }

        private SqlCeConnection m_cConn;
        private string m_cLastError;
        /// <summary>
        /// Pending parameters, kept unique by name through AddParameter and applied to every
        /// command in list order.
        /// </summary>
        private List<StructParameter> m_Parameters;

        public DB()
        {
            m_cConn = new SqlCeConnection();
            m_Parameters = new List<StructParameter>();
            m_cLastError = "";
        }

        ~DB()
        {
            ClearParameters();
        }

        public void ClearParameters()
        {
            m_Parameters.Clear();
        }

        public bool Connect(string cDBName)
        {
            try
            {
                // A missing file is reported like any other failure, with the message "Database
                // file not found" in LastError.
                if (!System.IO.File.Exists(cDBName))
                {
                    throw new Exception("Database file not found");
                }

                // An open connection is closed first because its connection string cannot be
                // changed while it is open.
                if (m_cConn.State == ConnectionState.Open)
                {
                    m_cConn.Close();
                }

                m_cConn.ConnectionString = @"Data Source = " + cDBName;

                m_cConn.Open();

                return false;
            }
            catch (Exception oErr)
            {
                m_cLastError = oErr.Message;
                return true;
            }

        }

        public bool IsConnected()
        {
     
            return (m_cConn.State == ConnectionState.Open);

        }

        public bool Disconnect()
        {
            try
            {
	            // Queued parameters are dropped even when the connection was already closed.
	            ClearParameters();
                if (m_cConn.State == ConnectionState.Open)
                {
                    m_cConn.Close();
                }

                return false;
            }
            catch (Exception oErr)
            {
                m_cLastError = oErr.Message;
                return true;
            }

        }

        public void AddParameter(string Name, SqlDbType Type, object Value)
        {
            StructParameter oParam;

            // Only the first entry with the same name is removed, then the new value is appended,
            // so replacing moves it to the end: with @a and @b queued, adding @a again gives @b
            // then @a.
            for (int i = 0; i < m_Parameters.Count; i++)
            {
                oParam = m_Parameters[i];

                if (oParam.Name == Name)
                {
                    m_Parameters.Remove(m_Parameters[i]);
                    break;
                }
            }
   
            oParam.Name = Name;
            oParam.Type = Type;
            oParam.value = Value;

            m_Parameters.Add(oParam);
        }

        public bool GetScalar(string cSQL, ref object nOut)
        {
            bool lError = false;
            SqlCeCommand odbCmd = null;

            try
            {
                if (m_cConn.State != ConnectionState.Open)
                {
                    throw new Exception("Database not open");
                }

                odbCmd = m_cConn.CreateCommand();

                odbCmd.CommandText = cSQL;

                foreach (StructParameter oParam in m_Parameters)
                {
                    odbCmd.Parameters.Add(new SqlCeParameter(oParam.Name, oParam.Type)).Value = oParam.value;
                }

                // ExecuteScalar yields the first column of the first row, or null when no row
                // comes back, and on an exception nOut keeps its earlier value.
                nOut = odbCmd.ExecuteScalar();
            }
            catch (Exception oErr)
            {
                lError = true;
                m_cLastError = oErr.Message;
            }
            finally
            {
                if (odbCmd != null)
                    odbCmd.Dispose();
            }

            return lError;

        }

        public bool GetResultset(string szSQL, ref SqlCeDataReader oOut)
        {
            SqlCeDataReader odbDr = null;
            bool lError = false;

            try
            {
                // No open-state check is made here, so a closed connection surfaces as an
                // exception that is caught and stored in LastError.
                SqlCeCommand odbCmd = m_cConn.CreateCommand();

                odbCmd.CommandText = szSQL;

                foreach (StructParameter oParam in m_Parameters)
                {
                    odbCmd.Parameters.Add(new SqlCeParameter(oParam.Name, oParam.Type)).Value = oParam.value;
                }

                odbDr = odbCmd.ExecuteReader();

                // The open reader goes to the caller, who must close it, and the command is not
                // disposed here.
                oOut = odbDr;
            }
            catch (Exception oErr)
            {
                lError = true;
                m_cLastError = oErr.Message;
            }

            return lError;

        }

        public bool RunQuery(string cSQL)
        {
            SqlCeCommand odbCmd = null;
            try
            {
                if (m_cConn.State != ConnectionState.Open)
                {
                    throw new Exception("Database not open");
                }

                odbCmd = m_cConn.CreateCommand();

                odbCmd.CommandText = cSQL;

                foreach (StructParameter oParam in m_Parameters)
                {
                    odbCmd.Parameters.Add(new SqlCeParameter(oParam.Name, oParam.Type)).Value = oParam.value;
                }

                // The affected-row count is discarded, so an update that matches no rows still
                // returns false.
                odbCmd.ExecuteNonQuery();

                return false;
            }
            catch (Exception oErr)
            {
                m_cLastError = oErr.Message;
                return true;
            }
            finally
            {
                if (odbCmd != null)
                    odbCmd.Dispose();
            }
        }
    }
}
