/*
 * Parses one semicolon-separated step row into typed fields and exposes each field as a named,
 * filterable activity output. The field order is the one given in the constructor's comment. These
 * are the same step values that LogInfoAdapterGETLOG reads from positions 8 to 20, but here they
 * start at 0 and the log ID sits at position 1.
 */
using System;
using Microsoft.SystemCenter.Orchestrator.Integration;

namespace eXtendedLogging
{
    [ActivityData]
    public class LogInfoAdapterSTEP
    {
        string stepID;

        string logID;

        string runbookName;

        string runbookServerName;

        string activityName;

        DateTime activityStartDateTime;

        DateTime activityEndDateTime;

        string status;
        string endStatusCode;
        string endStatusDescription;

        string customField01;
        string customField02;
        string customField03;
        string customField04;

        /// <summary>
        /// Needs at least 14 fields. Fewer throw IndexOutOfRangeException, extra fields are
        /// ignored, and a semicolon inside a value moves every later field one position.
        /// </summary>
        public LogInfoAdapterSTEP(string result)
        {
            // STEP STRING
            // stepID;logID;Runbook_Name;Runbook_Server_Name;Activity_Name;Activity_Start_DateTime;Activity_End_DateTime;Status;End_Status_Code;End_Status_Description;Custom_Field_01;Custom_Field_02;Custom_Field_03;Custom_Field_04
            string[] str = result.Split(';');

            this.stepID = str[0];

            // The log ID stays a string, matching the NVarChar log ID that ExecuteSQL sends, so no
            // numeric conversion happens.
            this.logID = str[1];

            this.runbookName = str[2];

            this.runbookServerName = str[3];

            this.activityName = str[4];

            // Both times use DateTime.Parse with the current culture; an empty or unreadable time
            // throws FormatException and no instance is created.
            this.activityStartDateTime = DateTime.Parse(str[5]);

            this.activityEndDateTime = DateTime.Parse(str[6]);

            // Status, end status code and description stay raw strings, so nothing here limits
            // them to a set of values.
            this.status = str[7];
            this.endStatusCode = str[8];
            this.endStatusDescription = str[9];

            this.customField01 = str[10];
            this.customField02 = str[11];

            this.customField03 = str[12];
            this.customField04 = str[13];

        }

        /// <summary>
        /// Each property only returns the field set by the constructor; ActivityOutput gives its
        /// published name and ActivityFilter makes it usable in filters.
        /// </summary>
        [ActivityOutput("Step ID", Description = "StepID field from the LOG database")]
        [ActivityFilter]
        public string Step_ID
        {
            get { return stepID; }
        }

        [ActivityOutput("Log ID", Description = "LogID field from the LOG database")]
        [ActivityFilter]
        public string Log_ID
        {
            get { return logID; }
        }

        [ActivityOutput("Runbook Name", Description = "Runbook_Name field from the LOG database")]
        [ActivityFilter]
        public string Runbook_Name
        {
            get { return runbookName; }
        }

        [ActivityOutput("Runbook Server Name", Description = "Runbook_Server_Name field from the LOG database")]
        [ActivityFilter]
        public string Runbook_Server_Name
        {
            get { return runbookServerName; }
        }

        [ActivityOutput("Activity Name", Description = "Activity_Name field from the LOG database")]
        [ActivityFilter]
        public string Activity_Name
        {
            get { return activityName; }
        }

        [ActivityOutput("Activity Start Date Time", Description = "Activity_Start_DateTime field from the LOG database")]
        [ActivityFilter]
        public DateTime Activity_Start_DateTime
        {
            get { return activityStartDateTime; }
        }

        [ActivityOutput("Activity End Date Time", Description = "Activity_End_DateTime field from the LOG database")]
        [ActivityFilter]
        public DateTime Activity_End_DateTime
        {
            get { return activityEndDateTime; }
        }

        [ActivityOutput("Status", Description = "Status field from the LOG database")]
        [ActivityFilter]
        public string Status
        {
            get { return status; }
        }

        [ActivityOutput("End Status Code", Description = "End_Status_Code field from the LOG database")]
        [ActivityFilter]
        public string End_Status_Code
        {
            get { return endStatusCode; }
        }

        [ActivityOutput("End Status Description", Description = "End_Status_Description field from the LOG database")]
        [ActivityFilter]
        public string End_Status_Description
        {
            get { return endStatusDescription; }
        }

        /// <summary>
        /// Custom fields are published under the names Custom_Field_01 to 04, without the Step_
        /// prefix that LogInfoAdapterGETLOG uses for the same values.
        /// </summary>
        [ActivityOutput("Custom_Field_01", Description = "Custom_Field_01 field from the LOG database")]
        [ActivityFilter]
        public string Custom_Field_01
        {
            get { return customField01; }
        }

        [ActivityOutput("Custom_Field_02", Description = "Custom_Field_02 field from the LOG database")]
        [ActivityFilter]
        public string Custom_Field_02
        {
            get { return customField02; }
        }

        [ActivityOutput("Custom_Field_03", Description = "Custom_Field_03 field from the LOG database")]
        [ActivityFilter]
        public string Custom_Field_03
        {
            get { return customField03; }
        }

        [ActivityOutput("Custom_Field_04", Description = "Custom_Field_04 field from the LOG database")]
        [ActivityFilter]
        public string Custom_Field_04
        {
            get { return customField04; }
        }

    }

}
