/*
 * Checks the configured server and database by calling ExecuteSQL.TestConnection with the shared
 * connection values. The string it returns is published as the single output "Connection Test
 * Results". Unlike the other activities, it declares no inputs and does not read the settings at
 * design time.
 */
using Microsoft.SystemCenter.Orchestrator.Integration;   // Integration Interfaces

using System;
using System.Collections.Generic;   // IDictionary

namespace eXtendedLogging
{
    [Activity("Test MSSQL Connection", ShowFilters = false,
        Description = "Test the Configured Connection to the target MSSQL Server and Database.")]
    public class TestMSSQLConnection : IActivity
    {
        eXtendedLogging settings;

        [ActivityConfiguration]
        [ActivityOutput]
        public eXtendedLogging Settings
        {
            get
            {
                return settings;
            }
            set
            {
                settings = value;
            }
        }

        string sqlServer = "";
        string sqlDB = "";
        /// <summary>
        /// This default is overwritten by SetSettings before the test runs.
        /// </summary>
        bool sqlTrustedConnection = false;
        string sqlUserID = "";
        string sqlPassword = "";
        /// <summary>
        /// The field keeps the last test result until the next Execute call replaces it.
        /// </summary>
        string connectionTest = "";

       public void SetSettings ()
        {
            sqlServer = settings.SQLServerName;
            sqlDB = settings.SQLServerDatabase;
            sqlTrustedConnection = settings.SQLTrustedConnection;
            sqlUserID = settings.SQLUserID;
            sqlPassword = settings.SQLPassword;
        }

        /// <summary>
        /// Design never calls SetSettings, so the activity can be designed without any settings
        /// object present.
        /// </summary>
        public void Design(IActivityDesigner designer)
        {
            // Publication
            designer.AddOutput("Connection Test Results").WithDescription("Results of the Connection Test");
        }

        /// <summary>
        /// There is no catch block here, so an exception from SetSettings or TestConnection
        /// propagates to Orchestrator as it is.
        /// </summary>
        public void Execute(IActivityRequest request, IActivityResponse response)
        {
            // This is required to run from within ActivityRequest Scope
            SetSettings();

            // Create Dictionary
            Dictionary<string, object> outputs = new Dictionary<string, object>();

            // Create Execute SQL Object
            ExecuteSQL sql = new ExecuteSQL();

            // SQL Test Connection
            connectionTest = sql.TestConnection(sqlServer, sqlDB, sqlTrustedConnection, sqlUserID, sqlPassword);

            // Update Dictionary
            outputs.Add("Connection Test Results", connectionTest);

            // Create Publication
            response.Publish(outputs);
        }
    }
}
