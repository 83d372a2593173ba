/*
 * An activity for the platform that runs the database purge procedure and publishes each returned
 * row as a LogInfoAdapterPURGE count. Design copies the settings and registers that correlated
 * data type, and declares no inputs. Execute copies the settings again, calls
 * ExecuteSQL.PurgeLogSQLResults and publishes the parsed rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.SystemCenter.Orchestrator.Integration;

namespace eXtendedLogging
{
    [ActivityAttribute("Purge Log", Description = "Purge old log in database")]
    public class PurgeLog : IActivity
    {
        bool sqlTrustedConnection = true;
        string sqlServer = "";
        string sqlDB = "";
        string sqlUserID = "";
        string sqlPassword = "";

        private eXtendedLogging settings;

        [ActivityConfiguration]
        [ActivityOutput]
        public eXtendedLogging Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        /// <summary>
        /// Dereferences settings directly, so Settings must be set before Design or Execute runs;
        /// the values are read again on each call.
        /// </summary>
        public void SetSettings()
        {
            sqlServer = settings.SQLServerName;
            sqlDB = settings.SQLServerDatabase;
            sqlTrustedConnection = settings.SQLTrustedConnection;
            sqlUserID = settings.SQLUserID;
            sqlPassword = settings.SQLPassword;
        }

        public void Design(IActivityDesigner designer)
        {
            try
            {
                // Set Settings
                SetSettings();

                // Purge results are published as correlated data
                designer.AddCorellatedData(typeof(LogInfoAdapterPURGE));
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public void Execute(IActivityRequest request, IActivityResponse response)
        {
            try
            {
                // Set Settings
                SetSettings();

                // Publish data dictionary results
                Dictionary<string, object> dictOutput = new Dictionary<string, object>();

                // Call Purge Routine
                var sqlService = new ExecuteSQL();
                // An empty result publishes no rows.
                List<string> results = sqlService.PurgeLogSQLResults(sqlServer, sqlDB, sqlTrustedConnection, sqlUserID, sqlPassword);

                // Publish results as correlated data
                IEnumerable data = GetLogData(results);
                // The rows are parsed only when PublishRange enumerates them, so a non-numeric row
                // throws from here and reaches the catch below. Unlike in Get Log Data, the
                // returned count is not published.
                response.WithFiltering().PublishRange(data);

                // Write results to the response dictionary
                response.Publish(dictOutput);

            }
            catch (Exception ex)
            {
                throw;
            }

        }

        /// <summary>
        /// Iterator that turns each purge row string into one LogInfoAdapterPURGE, lazily, as the
        /// sequence is enumerated.
        /// </summary>
        private IEnumerable<LogInfoAdapterPURGE> GetLogData(List<string> logData)
        {
            foreach (string logDataItem in logData)
                yield return new LogInfoAdapterPURGE(logDataItem);

        }
    }
}
