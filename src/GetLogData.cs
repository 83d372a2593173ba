/*
 * An activity for the platform that fetches every stored entry of one log by its ID and publishes
 * each entry as a filterable LogInfoAdapterGETLOG, together with a count. Design declares the "Log
 * ID" input, the numeric "Log Count" output and the correlated data type. Execute copies the SQL
 * settings from the Settings object and passes the ID to ExecuteSQL.GetLogSQLResults. It then
 * wraps the returned strings lazily and publishes them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.SystemCenter.Orchestrator.Integration;

namespace eXtendedLogging
{
    [ActivityAttribute("Get Log Data", Description = "Get log information from database")]
    public class GetLogData : IActivity
    {
        /// <summary>
        /// Connection settings; SetSettings copies them from Settings at the start of Design and of
        /// Execute, replacing these initial values each time.
        /// </summary>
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
        /// Reads from settings without a null check, so Settings must be assigned before Design or
        /// Execute runs.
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

                // Input
                designer.AddInput("Log ID");

                // Output
                designer.AddOutput("Log Count").AsNumber().WithDescription("Count of Logs Returned");

                // Log entries are published as correlated data
                designer.AddCorellatedData(typeof(LogInfoAdapterGETLOG));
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

                // Call Log Routine
                var sqlService = new ExecuteSQL();

                // Get Messages from Database
                List<String> results = new List<String>();

                List<String> parameters = new List<String>();

                string _logID = request.Inputs["Log ID"].AsString();
                parameters.Add(_logID);
                results = sqlService.GetLogSQLResults(parameters, sqlServer, sqlDB, sqlTrustedConnection, sqlUserID, sqlPassword);

                // Publish results as correlated data
                IEnumerable data = RetrieveLogData(results);
                // PublishRange enumerates the lazy sequence, so any parsing error in
                // LogInfoAdapterGETLOG surfaces here; its return value is published as Log Count.
                int countOfLogs = response.WithFiltering().PublishRange(data);

                // Write results to the response dictionary
                response.Publish("Log Count", countOfLogs);
                // Nothing ever adds to dictOutput, so this publishes an empty dictionary.
                response.Publish(dictOutput);

            }
            catch (Exception ex)
            {
                throw;
            }

        }

        /// <summary>
        /// yield return defers construction until enumeration and creates one adapter for each
        /// returned row string.
        /// </summary>
        private IEnumerable<LogInfoAdapterGETLOG> RetrieveLogData(List<string> logData)
        {
            foreach (string logDataItem in logData)
                yield return new LogInfoAdapterGETLOG(logDataItem);

        }
    }

}
