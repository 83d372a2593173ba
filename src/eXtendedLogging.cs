/*
 * Holds the SQL connection settings shared by the logging activities. Each property is an input,
 * and all but the password are also published as outputs. The activities copy these values through
 * their own SetSettings methods.
 */
using Microsoft.SystemCenter.Orchestrator.Integration;   // Integration Interfaces

namespace eXtendedLogging
{
    [ActivityData("eXtended Logging Settings")]
    public class eXtendedLogging
    {
        bool sqlTrustedConnection = true;
        string sqlServerName = "";
        string sqlServerDatabase = "";
        string sqlUserID = "";
        string sqlPassword = "";

        /// <summary>
        /// A trusted connection is assumed unless it is turned off. The user ID and password only
        /// come into play when it is false.
        /// </summary>
        [ActivityInput("SQL Trusted Connection", Default = true)]
        [ActivityOutput("SQL Trusted Connection", Description = "True/False if Trusted Connection was used to Authenticate")]
        public bool SQLTrustedConnection { get { return sqlTrustedConnection; } set { sqlTrustedConnection = value; } }

        [ActivityInput("SQL Server Name")]
        [ActivityOutput("SQL Server Name", Description = "Name SQL Server Connected to")]
        public string SQLServerName { get { return sqlServerName; } set { sqlServerName = value; } }

        [ActivityInput("SQL Server Database")]
        [ActivityOutput("SQL Server Database", Description = "Name SQL Database Connected to")]
        public string SQLServerDatabase { get { return sqlServerDatabase; } set { sqlServerDatabase = value; } }

        [ActivityInput("SQL User ID")]
        [ActivityOutput("SQL User ID", Description = "SQL Server User ID if Trusted Connection was not used")]
        public string SQLUserID { get { return sqlUserID; } set { sqlUserID = value; } }

        /// <summary>
        /// PasswordProtected masks the value on entry. This property has no ActivityOutput
        /// attribute, so the password is never published as an output.
        /// </summary>
        [ActivityInput("SQL Password", PasswordProtected = true)]
        public string SQLPassword { get { return sqlPassword; } set { sqlPassword = value; } }
    }
}
