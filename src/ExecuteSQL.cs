/*
 * Runs the logging stored procedures on SQL Server and returns the first column of each result row
 * as a string. Each public method first calls EstablishConnection, which builds a connection
 * string and opens a new connection kept in the sqlConn field. It then builds a stored-procedure
 * command, reads every row through the sqlReader field, and closes both before returning or
 * rethrowing. The two fields are shared by all methods of one instance and are overwritten by each
 * call. TestConnection only opens the connection and checks it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace eXtendedLogging
{
    class ExecuteSQL
    {
        String sqlConnectionString = "";
        /// <summary>
        /// Connection opened by the latest EstablishConnection call; the query methods close it at
        /// their end, and the next call replaces it with a new one.
        /// </summary>
        SqlConnection sqlConn = null;
        /// <summary>
        /// Reader from the latest query; it stays assigned after being closed, and the close steps
        /// of later calls on the same instance act on it while it is not null.
        /// </summary>
        SqlDataReader sqlReader = null;

        /// <summary>
        /// Opens a fresh connection for the given settings and stores it in sqlConn. Any failure
        /// from building the string or from Open reaches the caller unchanged. sqlConn is assigned
        /// before Open, so if Open is the step that fails it holds the unopened connection.
        /// </summary>
        public void EstablishConnection(string sqlServer, string sqlDB, bool sqlTrustedConnection, string sqlUserID, string sqlPassword)
        {
            try
            {
                // Build string Connection
                BuildConnectionString buildString = new BuildConnectionString();
                sqlConnectionString = buildString.buildConnection(sqlServer, sqlDB, sqlTrustedConnection, sqlUserID, sqlPassword);

                // Open SQL Connection
                sqlConn = new SqlConnection(sqlConnectionString);
                sqlConn.Open();
            }
            catch (Exception ex)
            {
                // A bare throw rethrows the same exception with its original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Inserts a log header through sp_eXtended_Logging_Insert_LOG and returns one string per
        /// returned row. parameters must hold at least five entries in this order: log name,
        /// retention duration in months, description, custom field 1, custom field 2. With fewer,
        /// the list indexer throws ArgumentOutOfRangeException before any connection is opened.
        /// </summary>
        public List<String> BeginLogSQLResults(List<String> parameters, string sqlServer, string sqlDB, bool sqlTrustedConnection, string sqlUserID, string sqlPassword)
        {
            try
            {
                // Parameters
                String _logName = parameters[0];
                // Retention stays a string here and is sent as NVarChar(200); no numeric check
                // happens on this side.
                String _retentionDurationInMonth = parameters[1];
                String _description = parameters[2];
                String _customField01 = parameters[3];
                String _customField02 = parameters[4];

                List<String> Results = new List<String>();

                // Check SQL Connection
                EstablishConnection(sqlServer, sqlDB, sqlTrustedConnection, sqlUserID, sqlPassword);

                // Create SQL Command
                SqlCommand sqlComm = new SqlCommand("sp_eXtended_Logging_Insert_LOG", sqlConn);
                // With CommandType.StoredProcedure the command text is a procedure name, and each
                // parameter below is bound by its @ name, so the names must match the procedure's
                // declared parameters.
                sqlComm.CommandType = CommandType.StoredProcedure;

                // Add Log Name Parameter
                SqlParameter pLogName = sqlComm.Parameters.Add("@LogName", SqlDbType.NVarChar, 200);
                pLogName.Direction = ParameterDirection.Input;
                pLogName.Value = _logName;

                // Add RetentionDurationInMonth Parameter
                SqlParameter pRetentionDurationInMonth = sqlComm.Parameters.Add("@RetentionDurationInMonth", SqlDbType.NVarChar, 200);
                pRetentionDurationInMonth.Direction = ParameterDirection.Input;
                pRetentionDurationInMonth.Value = _retentionDurationInMonth;

                // Add Log Description Parameter
                SqlParameter pLogDescription = sqlComm.Parameters.Add("@LogDescription", SqlDbType.NVarChar);
                // Description and custom fields are added without a size, so SqlClient takes the
                // length from each value, unlike the 200-character size declared for name and
                // retention.
                pLogDescription.Direction = ParameterDirection.Input;
                pLogDescription.Value = _description;

                // Add CustomField01 Parameter
                SqlParameter pCustomField01 = sqlComm.Parameters.Add("@CustomField01", SqlDbType.NVarChar);
                pCustomField01.Direction = ParameterDirection.Input;
                pCustomField01.Value = _customField01;

                // Add CustomField02 Parameter
                SqlParameter pCustomField02 = sqlComm.Parameters.Add("@CustomField02", SqlDbType.NVarChar);
                pCustomField02.Direction = ParameterDirection.Input;
                pCustomField02.Value = _customField02;

                // Read Results
                sqlReader = sqlComm.ExecuteReader();

                // Only column 0 of each row is read; GetString throws if that column is NULL or
                // not a character type, and the catch then closes the connection and reader and
                // rethrows.
                while (sqlReader.Read())
                {
                    Results.Add(sqlReader.GetString(0));
                }

                // Close the connection and reader; the catch below closes them when an exception
                // is thrown.
                if (sqlConn != null)
                    sqlConn.Close();

                if (sqlReader != null)
                    sqlReader.Close();

                // An empty list means the procedure produced no rows.
                return Results;
            }
            catch (Exception ex)
            {
                // Close the connection and reader before the error goes on
                if (sqlConn != null)
                    sqlConn.Close();

                if (sqlReader != null)
                    sqlReader.Close();

                // Rethrowing after cleanup keeps the original exception, so the calling activity
                // sees the SQL or cast error itself.
                throw;
            }
        }

        /// <summary>
        /// Inserts one step row through sp_eXtended_Logging_Insert_STEP. parameters must hold at
        /// least thirteen entries in this order: log ID, runbook name, runbook server name,
        /// activity name, activity start time, activity end time, status, end status code, end
        /// status description, and custom fields 1 to 4. Extra entries are ignored.
        /// </summary>
        public List<String> LogStepSQLResults(List<String> parameters, string sqlServer, string sqlDB, bool sqlTrustedConnection, string sqlUserID, string sqlPassword)
        {
            try
            {
                // Parameters

                String _LogID = parameters[0];
                String _Runbook_Name = parameters[1];
                String _Runbook_Server_Name = parameters[2];
                String _ActivityName = parameters[3];
                // Start and end times travel as text in NVarChar(200) parameters; nothing on this
                // side parses them, so whatever format the caller passes reaches the procedure
                // unchanged.
                String _ActivityStartDateTime = parameters[4];
                String _ActivityEndDateTime = parameters[5];
                String _Status = parameters[6];
                String _EndStatusCode = parameters[7];
                String _EndStatusDescription = parameters[8];
                String _CustomField01 = parameters[9];
                String _CustomField02 = parameters[10];
                String _CustomField03 = parameters[11];
                String _CustomField04 = parameters[12];

                List<String> Results = new List<String>();

                // Check SQL Connection
                EstablishConnection(sqlServer, sqlDB, sqlTrustedConnection, sqlUserID, sqlPassword);

                // Create SQL Command
                SqlCommand sqlComm = new SqlCommand("sp_eXtended_Logging_Insert_STEP", sqlConn);
                sqlComm.CommandType = CommandType.StoredProcedure;

                // Add LogID Parameter
                SqlParameter pLogID = sqlComm.Parameters.Add("@LogID", SqlDbType.NVarChar, 200);
                pLogID.Direction = ParameterDirection.Input;
                pLogID.Value = _LogID;

                // Add RunbookName Parameter
                SqlParameter pRunbookName = sqlComm.Parameters.Add("@RunbookName", SqlDbType.NVarChar, 200);
                pRunbookName.Direction = ParameterDirection.Input;
                pRunbookName.Value = _Runbook_Name;

                // Add RunbookServerName Parameter
                SqlParameter pRunbookServerName = sqlComm.Parameters.Add("@RunbookServerName", SqlDbType.NVarChar, 200);
                pRunbookServerName.Direction = ParameterDirection.Input;
                pRunbookServerName.Value = _Runbook_Server_Name;

                // Add ActivityName Parameter
                SqlParameter pActivityName = sqlComm.Parameters.Add("@ActivityName", SqlDbType.NVarChar, 200);
                pActivityName.Direction = ParameterDirection.Input;
                pActivityName.Value = _ActivityName;

                // Add Log ActivityStartDateTime Parameter
                SqlParameter pActivityStartDateTime = sqlComm.Parameters.Add("@ActivityStartDateTime", SqlDbType.NVarChar, 200);
                pActivityStartDateTime.Direction = ParameterDirection.Input;
                pActivityStartDateTime.Value = _ActivityStartDateTime;

                // Add ActivityEndDateTime Parameter
                SqlParameter pActivityEndDateTime = sqlComm.Parameters.Add("@ActivityEndDateTime", SqlDbType.NVarChar, 200);
                pActivityEndDateTime.Direction = ParameterDirection.Input;
                pActivityEndDateTime.Value = _ActivityEndDateTime;

                // Add Status Parameter
                SqlParameter pStatus = sqlComm.Parameters.Add("@Status", SqlDbType.NVarChar, 50);
                pStatus.Direction = ParameterDirection.Input;
                pStatus.Value = _Status;

                // Add EndStatusCode Parameter
                SqlParameter pEndStatusCode = sqlComm.Parameters.Add("@EndStatusCode", SqlDbType.NVarChar, 50);
                pEndStatusCode.Direction = ParameterDirection.Input;
                pEndStatusCode.Value = _EndStatusCode;

                // Add EndStatusDescription Parameter
                SqlParameter pEndStatusDescription = sqlComm.Parameters.Add("@EndStatusDescription", SqlDbType.NVarChar);
                pEndStatusDescription.Direction = ParameterDirection.Input;
                pEndStatusDescription.Value = _EndStatusDescription;

                // Add CustomField01 Parameter
                SqlParameter pCustomField01 = sqlComm.Parameters.Add("@CustomField01", SqlDbType.NVarChar);
                pCustomField01.Direction = ParameterDirection.Input;
                pCustomField01.Value = _CustomField01;

                // Add pCustomField02 Parameter
                SqlParameter pCustomField02 = sqlComm.Parameters.Add("@CustomField02", SqlDbType.NVarChar);
                pCustomField02.Direction = ParameterDirection.Input;
                pCustomField02.Value = _CustomField02;

                // Add CustomField03 Parameter
                SqlParameter pCustomField03 = sqlComm.Parameters.Add("@CustomField03", SqlDbType.NVarChar);
                pCustomField03.Direction = ParameterDirection.Input;
                pCustomField03.Value = _CustomField03;

                // Add CustomField04 Parameter
                SqlParameter pCustomField04 = sqlComm.Parameters.Add("@CustomField04", SqlDbType.NVarChar);
                pCustomField04.Direction = ParameterDirection.Input;
                pCustomField04.Value = _CustomField04;

                // Read Results
                sqlReader = sqlComm.ExecuteReader();

                // Same single-column read as in BeginLogSQLResults; column 0 of each row becomes
                // one list entry.
                while (sqlReader.Read())
                {
                    Results.Add(sqlReader.GetString(0));
                }

                if (sqlConn != null)
                    sqlConn.Close();

                if (sqlReader != null)
                    sqlReader.Close();

                return Results;
            }
            catch (Exception ex)
            {
                // Close the connection and reader before the error goes on
                if (sqlConn != null)
                    sqlConn.Close();

                if (sqlReader != null)
                    sqlReader.Close();

                throw;
            }
        }

        /// <summary>
        /// Reads a whole log through sp_eXtended_Logging_Select_GETLOG. Only parameters[0], the log
        /// ID, is used. Each returned row must be one semicolon-separated string, because
        /// GetLogData turns each one into a LogInfoAdapterGETLOG.
        /// </summary>
        public List<String> GetLogSQLResults(List<String> parameters, string sqlServer, string sqlDB, bool sqlTrustedConnection, string sqlUserID, string sqlPassword)
        {
            try
            {
                // Parameters

                String _LogID = parameters[0];

                List<String> Results = new List<String>();

                // Check SQL Connection
                EstablishConnection(sqlServer, sqlDB, sqlTrustedConnection, sqlUserID, sqlPassword);

                // Create SQL Command
                SqlCommand sqlComm = new SqlCommand("sp_eXtended_Logging_Select_GETLOG", sqlConn);
                sqlComm.CommandType = CommandType.StoredProcedure;

                // Add LogID Parameter
                SqlParameter pLogID = sqlComm.Parameters.Add("@LogID", SqlDbType.NVarChar, 200);
                pLogID.Direction = ParameterDirection.Input;
                pLogID.Value = _LogID;

                // Read Results
                sqlReader = sqlComm.ExecuteReader();

                while (sqlReader.Read())
                {
                    Results.Add(sqlReader.GetString(0));
                }

                if (sqlConn != null)
                    sqlConn.Close();

                if (sqlReader != null)
                    sqlReader.Close();

                return Results;
            }
            catch (Exception ex)
            {
                // Close the connection and reader before the error goes on
                if (sqlConn != null)
                    sqlConn.Close();

                if (sqlReader != null)
                    sqlReader.Close();

                throw;
            }
        }

        /// <summary>
        /// Runs sp_eXtended_Logging_Purge with no parameters. PurgeLog parses each returned string
        /// with int.Parse, so for that caller every row must hold a whole number.
        /// </summary>
        public List<String> PurgeLogSQLResults(string sqlServer, string sqlDB, bool sqlTrustedConnection, string sqlUserID, string sqlPassword)
        {
            try
            {
                List<String> Results = new List<String>();

                // Check SQL Connection
                EstablishConnection(sqlServer, sqlDB, sqlTrustedConnection, sqlUserID, sqlPassword);

                // Create SQL Command
                SqlCommand sqlComm = new SqlCommand("sp_eXtended_Logging_Purge", sqlConn);
                sqlComm.CommandType = CommandType.StoredProcedure;

                // Read Results
                sqlReader = sqlComm.ExecuteReader();

                while (sqlReader.Read())
                {
                    Results.Add(sqlReader.GetString(0));
                }

                if (sqlConn != null)
                    sqlConn.Close();

                if (sqlReader != null)
                    sqlReader.Close();

                return Results;
            }
            catch (Exception ex)
            {
                // Close the connection and reader before the error goes on
                if (sqlConn != null)
                    sqlConn.Close();

                if (sqlReader != null)
                    sqlReader.Close();

                throw;
            }
        }

        /// <summary>
        /// Opens a connection with the given settings and reports its state as one of two fixed
        /// messages. A connection that cannot be opened throws from Open, and the catch rethrows
        /// that exception. The Failed text is returned only if Open returns while the state is not
        /// Open.
        /// </summary>
        public string TestConnection(string sqlServer, string sqlDB, bool sqlTrustedConnection, string sqlUserID, string sqlPassword)
        {
            try
            {
                String Results = "";

                // Check SQL Connection
                EstablishConnection(sqlServer, sqlDB, sqlTrustedConnection, sqlUserID, sqlPassword);

                if (sqlConn.State == ConnectionState.Open)
                    Results = "SQL Connection Successful";
                else
                    Results = "SQL Connection Failed";

                if (sqlConn != null)
                    sqlConn.Close();

                // sqlReader is set only by the query methods, so here it can only be a reader left
                // from an earlier query on the same instance.
                if (sqlReader != null)
                    sqlReader.Close();

                return Results;
            }

            catch (Exception ex)
            {
                throw;
            }
        }
    }
}
