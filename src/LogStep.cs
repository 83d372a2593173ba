/*
 * Records one runbook step against an existing log. At design time it declares nine required
 * inputs and four optional custom fields, and ties the published data to LogInfoAdapterSTEP. At
 * run time it refreshes the connection values from the shared settings and collects the thirteen
 * inputs into an ordered list. That list goes to ExecuteSQL.LogStepSQLResults, and each returned
 * row string becomes one published LogInfoAdapterSTEP record. The Log ID input is what links the
 * step to a log, such as one published by the Create Log activity.
 */
using Microsoft.SystemCenter.Orchestrator.Integration;   // Integration Interfaces
using System;
using System.Collections.Generic;   //IEnumerable; IDictionary

namespace eXtendedLogging
{
    [Activity("Log Step", Description = "Log step to database")]
    public class LogStep : IActivity
    {
        /// <summary>
        /// The settings object reaches this field through Settings. SetSettings dereferences it and
        /// throws NullReferenceException if it is null.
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
        /// These defaults are overwritten by SetSettings at the start of each Design and Execute
        /// call.
        /// </summary>
        bool sqlTrustedConnection = true;
        string sqlServer = "";
        string sqlDB = "";
        string sqlUserID = "";
        string sqlPassword = "";

        public void SetSettings()
        {
            sqlServer = settings.SQLServerName;
            sqlDB = settings.SQLServerDatabase;
            sqlTrustedConnection = settings.SQLTrustedConnection;
            sqlUserID = settings.SQLUserID;
            sqlPassword = settings.SQLPassword;
        }

        /// <summary>
        /// Design calls SetSettings too, so the settings object must already be present when the
        /// activity is designed.
        /// </summary>
        public void Design(IActivityDesigner designer)
        {
            try
            {
                // Design Values
                SetSettings();

                // Activity inputs
                designer.AddInput("Log ID");
                designer.AddInput("Runbook Name");
                designer.AddInput("Runbook Server Name");
                designer.AddInput("Activity Name");
                // The start and end date-times are plain text inputs and are passed on unparsed,
                // so their format is whatever the runbook supplies.
                designer.AddInput("Activity Start DateTime");
                designer.AddInput("Activity End DateTime");
                // Status offers four choices in the list browser, but Execute reads it as plain
                // text and does not check it against those choices.
                designer.AddInput("Status").WithListBrowser("Information", "Success", "Failure", "Warning");
                designer.AddInput("End Status Code");
                designer.AddInput("End Status Description");
                // The four custom fields are optional, so Execute checks Contains before reading
                // each one.
                designer.AddInput("Custom Field 01").NotRequired();
                designer.AddInput("Custom Field 02").NotRequired();
                designer.AddInput("Custom Field 03").NotRequired();
                designer.AddInput("Custom Field 04").NotRequired();

                // Publication
                // LogInfoAdapter has Log object correlation
                designer.AddCorellatedData(typeof(LogInfoAdapterSTEP));
            }
            catch (Exception)
            {
                // This will cause the Design to fail (generally where SQL Server not available)
                // And exception is thrown back to console
                throw;
            }
        }

        /// <summary>
        /// Control runs in this order: SetSettings, read the inputs, one SQL call, then publish.
        /// The connection fields are only valid after the first step.
        /// </summary>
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
                List<string> stepInfo = new List<string>();

                // Set all Orchestration Inputs
                string logID = request.Inputs["Log ID"].AsString();
                string runbookName = request.Inputs["Runbook Name"].AsString();
                string runbookServerName = request.Inputs["Runbook Server Name"].AsString();
                string activityName = request.Inputs["Activity Name"].AsString();
                string activityStartDT = request.Inputs["Activity Start DateTime"].AsString();
                string activityEndDT = request.Inputs["Activity End DateTime"].AsString();
                string status = request.Inputs["Status"].AsString();
                string endStatusCode = request.Inputs["End Status Code"].AsString();
                string endStatusDesc = request.Inputs["End Status Description"].AsString();
                // An absent optional field becomes an empty string, which keeps stepInfo at
                // exactly thirteen entries.
                string customField01 = request.Inputs.Contains("Custom Field 01") ? request.Inputs["Custom Field 01"].AsString() : "";
                string customField02 = request.Inputs.Contains("Custom Field 02") ? request.Inputs["Custom Field 02"].AsString() : "";
                string customField03 = request.Inputs.Contains("Custom Field 03") ? request.Inputs["Custom Field 03"].AsString() : "";
                string customField04 = request.Inputs.Contains("Custom Field 04") ? request.Inputs["Custom Field 04"].AsString() : "";
                // The list has no keys, so position alone identifies each value. Inserting,
                // removing or reordering an entry shifts every value after it.
                stepInfo.Add(logID);
                stepInfo.Add(runbookName);
                stepInfo.Add(runbookServerName);
                stepInfo.Add(activityName);
                stepInfo.Add(activityStartDT);
                stepInfo.Add(activityEndDT);
                stepInfo.Add(status);
                stepInfo.Add(endStatusCode);
                stepInfo.Add(endStatusDesc);
                stepInfo.Add(customField01);
                stepInfo.Add(customField02);
                stepInfo.Add(customField03);
                stepInfo.Add(customField04);

                // LogStep SQL Execute
                allResults = sql.LogStepSQLResults(stepInfo, sqlServer, sqlDB, sqlTrustedConnection, sqlUserID, sqlPassword);

                // Process Return Values into LogInfoAdapterSTEP Object
                var allLogs = this.GetLogData(allResults);

                // Create Publication
                response.WithFiltering().PublishRange(allLogs);
                response.Publish(outputs);
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace, so Orchestrator reports the
                // activity as failed with the underlying error.
                throw;
            }
        }

        /// <summary>
        /// Parsing is lazy: each row becomes a LogInfoAdapterSTEP only when PublishRange enumerates
        /// it. Conversion errors therefore surface during publishing, and an empty result list
        /// publishes nothing.
        /// </summary>
        private IEnumerable<LogInfoAdapterSTEP> GetLogData(List<string> logData)
        {
            foreach (var logDataItem in logData)
                yield return new LogInfoAdapterSTEP(logDataItem);
        }
    }
}
