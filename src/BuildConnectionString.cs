/*
 * Turns server, database and credential settings into a SQL Server connection string through
 * SqlConnectionStringBuilder; ExecuteSQL calls it before every connection it opens.
 */
using System;
using System.Data.SqlClient;

namespace eXtendedLogging
{
    public class BuildConnectionString
    {
        public string buildConnection(string sqlServer, string sqlDB, bool sqlTrustedConnection, string sqlUserID, string sqlPassword)
        {
            try
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
                // Null arguments become empty strings, and with a trusted connection the user ID
                // and password are never set, so they stay out of the result.
                builder.DataSource = sqlServer ?? "";
                builder.InitialCatalog = sqlDB ?? "";
                if (sqlTrustedConnection == true)
                    builder.IntegratedSecurity = true;
                else
                {
                    builder.IntegratedSecurity = false;
                    builder.UserID = sqlUserID ?? "";
                    builder.Password = sqlPassword ?? "";
                }

                return builder.ConnectionString;
            }
            catch (Exception ex)
            {
                throw;
            }
        }
    }
}
