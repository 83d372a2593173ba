/*
 * Starts a new log through an Orchestrator activity. At design time it declares the log name,
 * retention, description and two custom-field inputs, and ties the published data to
 * LogInfoAdapterLOG. At run time it copies the connection values from the shared settings object
 * and sends the five inputs, in a fixed order, to ExecuteSQL.BeginLogSQLResults. Each returned row
 * string then becomes one published LogInfoAdapterLOG record. SetSettings must run before the SQL
 * call, because the connection fields start empty.
 */
using Microsoft.SystemCenter.Orchestrator.Integration;   // Integration Interfaces
using System;
using System.Collections.Generic;   //IEnumerable; IDictionary

namespace eXtendedLogging
{
    [Activity("Create Log", Description = "Start a new log in database")]
    public class CreateLog : IActivity
    {
        /// <summary>
        /// The settings object reaches this field through Settings. SetSettings dereferences it, so
        /// a null value makes that call throw NullReferenceException.
        /// </summary>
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

        /// <summary>
        /// These are working copies of the connection values. Design and Execute each call
        /// SetSettings first, so these defaults are overwritten before any use.
        /// </summary>
        bool sqlTrustedConnection = true;
        string sqlServer = "";
        string sqlDB = "";
        string sqlUserID = "";
        string sqlPassword = "";

        /// <summary>
        /// Copies the five connection values one by one. Because each Design and Execute call runs
        /// this first, a changed configuration is picked up on the next call.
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
                // Design Values
                SetSettings();

                // Activity inputs
                designer.AddInput("Log Name");
                // The list browser offers the month counts 1, 2, 3, 6, 9 and 12. The chosen value
                // travels on as text and is not converted here.
                designer.AddInput("Retention duration in month").WithListBrowser("1", "2", "3", "6", "9", "12");
                // A NotRequired input can be absent from the request, which is why Execute checks
                // Contains before reading each of these.
                designer.AddInput("Log Description").NotRequired();
                designer.AddInput("Custom Field 01").NotRequired();
                designer.AddInput("Custom Field 02").NotRequired();

                // Publication
                // LogInfoAdapter has Log object correlation
                designer.AddCorellatedData(typeof(LogInfoAdapterLOG));
            }
            catch (Exception)
            {
                // This will cause the Design to fail (generally where SQL Server not available)
                // And exception is thrown back to console
                throw;
            }
        }

        public void Execute(IActivityRequest request, IActivityResponse response)
        {
            try
            {
                // This is required to run from within ActivityRequest Scope
                SetSettings();

                // Create Dictionary
                Dictionary<string, object> outputs = new Dictionary<string, object>();

                // Create Execute SQL Object
                ExecuteSQL sql = new ExecuteSQL();

                // Create list to return from sql execute
                List<string> allResults = new List<string>();

                // Create list to send to sql execute
                List<string> logInfo = new List<string>();

                // Set Orchestration Inputs
                string logName = request.Inputs["Log Name"].AsString();
                string retentionDurationInMonth = request.Inputs["Retention duration in month"].AsString();
                // A missing optional input becomes an empty string, so logInfo always holds
                // exactly five entries.
                string logDescription = request.Inputs.Contains("Log Description") ? request.Inputs["Log Description"].AsString() : "";
                string customField01 = request.Inputs.Contains("Custom Field 01") ? request.Inputs["Custom Field 01"].AsString() : "";
                string customField02 = request.Inputs.Contains("Custom Field 02") ? request.Inputs["Custom Field 02"].AsString() : "";
                // The list carries no names, so its order (name, retention, description, field 01,
                // field 02) is the only thing that tells the values apart.
                logInfo.Add(logName);
                logInfo.Add(retentionDurationInMonth);
                logInfo.Add(logDescription);
                logInfo.Add(customField01);
                logInfo.Add(customField02);

                // BeginLog SQL Execute
                allResults = sql.BeginLogSQLResults(logInfo, sqlServer, sqlDB, sqlTrustedConnection, sqlUserID, sqlPassword);

                // Process Return Values into LogInfoAdapterLOG Object
                var allLogs = this.GetLogData(allResults);

                // Create Publication
                response.WithFiltering().PublishRange(allLogs);
                response.Publish(outputs);
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace, and the failure reaches
                // Orchestrator as a failed activity.
                throw;
            }
        }

        /// <summary>
        /// Parsing is lazy: each row is converted only when PublishRange enumerates it, so a
        /// malformed row throws during publishing, not here. An empty result list publishes no
        /// records.
        /// </summary>
        private IEnumerable<LogInfoAdapterLOG> GetLogData(List<string> logData)
        {
            foreach (var logDataItem in logData)
                yield return new LogInfoAdapterLOG(logDataItem);
        }
    }
}
