/*
 * Stand-in for System.Data.SqlServerCe (SQL Server Compact Edition), over SQLite through Mono.Data.Sqlite.
 * It keeps what the program relies on from SQL Server CE: parameters named without "@" bind to @Name,
 * parameters that the SQL does not use are ignored, integer values come back as Int32, bit columns read
 * with GetBoolean, date strings written into the SQL text compare as dates with stored DateTime values,
 * and a "Data Source" path with backslashes opens the same file.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnection
    {
        private SqliteConnection m_oConn;
        private string m_cConnectionString = "";

        public string ConnectionString
        {
            get { return m_cConnectionString; }
            set { m_cConnectionString = value; }
        }

        public ConnectionState State
        {
            get { return m_oConn == null ? ConnectionState.Closed : m_oConn.State; }
        }

        public void Open()
        {
            // Only a connection string made of Data Source alone works in this stub: any other
            // key, such as a password, would be taken into the file name, whereas SQL Server CE
            // reads those keys.
            string cFile = Regex.Replace(m_cConnectionString, @"^\s*Data Source\s*=\s*", "", RegexOptions.IgnoreCase).Trim();
            m_oConn = new SqliteConnection("Data Source=" + cFile.Replace('\\', '/'));
            m_oConn.Open();
        }

        public void Close()
        {
            if (m_oConn != null)
                m_oConn.Close();
        }

        public SqlCeCommand CreateCommand()
        {
            // This stub throws until Open has run once, whereas SQL Server CE creates a command on
            // a closed connection and fails only when the command is executed.
            if (m_oConn == null)
                throw new InvalidOperationException("The connection is not open");
            return new SqlCeCommand(m_oConn.CreateCommand());
        }
    }

    public class SqlCeParameter
    {
        public string ParameterName;
        public SqlDbType SqlDbType;
        public object Value;

        public SqlCeParameter(string cName, SqlDbType Type)
        {
            ParameterName = cName;
            SqlDbType = Type;
        }
    }

    public class SqlCeParameterCollection : System.Collections.Generic.List<SqlCeParameter>
    {
        public new SqlCeParameter Add(SqlCeParameter oParam)
        {
            base.Add(oParam);
            return oParam;
        }
    }

    public class SqlCeCommand : IDisposable
    {
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss";
        private SqliteCommand m_oCmd;
        private SqlCeParameterCollection m_Parameters = new SqlCeParameterCollection();

        internal SqlCeCommand(SqliteCommand oCmd)
        {
            m_oCmd = oCmd;
        }

        public string CommandText { get; set; }

        public SqlCeParameterCollection Parameters
        {
            get { return m_Parameters; }
        }

        // Date literals such as '2026-12-5 9:3:0' are written in the stored form.
        private static string NormalizeDates(string cSQL)
        {
            return Regex.Replace(cSQL, @"'(\d{1,4}[-/.]\d{1,2}[-/.]\d{1,4}[^']*)'", delegate(Match m)
            {
                DateTime dt;
                string cText = m.Groups[1].Value;
                if (DateTime.TryParseExact(cText, "yyyy-M-d H:m:s", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                    return "'" + dt.ToString(DateFormat, CultureInfo.InvariantCulture) + "'";
                return m.Value;
            });
        }

        private void Prepare()
        {
            string cSQL = NormalizeDates(CommandText);
            m_oCmd.CommandText = cSQL;
            m_oCmd.Parameters.Clear();
            foreach (SqlCeParameter oParam in m_Parameters)
            {
                string cName = oParam.ParameterName.StartsWith("@") ? oParam.ParameterName : "@" + oParam.ParameterName;
                if (!Regex.IsMatch(cSQL, Regex.Escape(cName) + @"\b", RegexOptions.IgnoreCase))
                    continue;
                object oValue = oParam.Value;
                if (oValue is DateTime)
                    oValue = ((DateTime)oValue).ToString(DateFormat, CultureInfo.InvariantCulture);
                else if (oValue is bool)
                    oValue = (bool)oValue ? 1 : 0;
                m_oCmd.Parameters.Add(new SqliteParameter(cName, oValue == null ? DBNull.Value : oValue));
            }
        }

        public object ExecuteScalar()
        {
            Prepare();
            object oValue = m_oCmd.ExecuteScalar();
            if (oValue is long)
                return (int)(long)oValue;
            return oValue;
        }

        public int ExecuteNonQuery()
        {
            Prepare();
            return m_oCmd.ExecuteNonQuery();
        }

        public SqlCeDataReader ExecuteReader()
        {
            Prepare();
            return new SqlCeDataReader(m_oCmd.ExecuteReader());
        }

        public void Dispose()
        {
            m_oCmd.Dispose();
        }
    }

    public class SqlCeDataReader
    {
        private SqliteDataReader m_oReader;

        internal SqlCeDataReader(SqliteDataReader oReader)
        {
            m_oReader = oReader;
        }

        public bool Read() { return m_oReader.Read(); }
        public void Close() { m_oReader.Close(); }
        public int GetOrdinal(string cName) { return m_oReader.GetOrdinal(cName); }
        public bool IsDBNull(int i) { return m_oReader.IsDBNull(i); }
        public object GetValue(int i) { return m_oReader.GetValue(i); }
        /// <summary>
        /// These getters convert whatever SQLite returns, whereas SQL Server CE's typed getters
        /// throw InvalidCastException for a column of another type.
        /// </summary>
        public string GetString(int i) { return Convert.ToString(GetValue(i), CultureInfo.InvariantCulture); }
        public int GetInt32(int i) { return Convert.ToInt32(GetValue(i)); }
        public double GetDouble(int i) { return Convert.ToDouble(GetValue(i), CultureInfo.InvariantCulture); }
        public bool GetBoolean(int i) { return Convert.ToBoolean(GetValue(i), CultureInfo.InvariantCulture); }

        public DateTime GetDateTime(int i)
        {
            object oValue = GetValue(i);
            if (oValue is DateTime)
                return (DateTime)oValue;
            return DateTime.Parse(Convert.ToString(oValue, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }
    }
}
