/*
 * Parses one row string returned by the GETLOG procedure into typed log and step values and
 * exposes each value as a named, filterable output of the Get Log Data activity. The constructor
 * does all the work, and the properties only return the fields it set, so an instance does not
 * change after construction.
 */
using System;
using Microsoft.SystemCenter.Orchestrator.Integration;

namespace eXtendedLogging
{
    [ActivityData]
    public class LogInfoAdapterGETLOG
    {
        /// <summary>
        /// Fields are declared in a different order from the one the string uses: log name is field
        /// 1 and retention is field 2.
        /// </summary>
        string logID;

        int retentionDurationInMonth;

        string logName;

        DateTime logStartDateTime;

        DateTime logLastUpdateDateTime;

        string logDescription;

        string logCustomField01;

        string logCustomField02;

        string stepID;

        string runbookName;

        string runbookServerName;

        string activityName;

        DateTime activityStartDateTime;

        DateTime activityEndDateTime;

        string status;
        string endStatusCode;
        string endStatusDescription;

        string stepCustomField01;
        string stepCustomField02;
        string stepCustomField03;
        string stepCustomField04;

        /// <summary>
        /// Expects at least 21 semicolon-separated fields in this order: log ID, log name,
        /// retention months, log start, log last update, log description, log custom fields 1 and
        /// 2, step ID, runbook name, runbook server, activity name, activity start, activity end,
        /// status, end status code, end status description, and step custom fields 1 to 4. Fewer
        /// fields throw IndexOutOfRangeException, extra fields are ignored, and a semicolon inside
        /// any value shifts every later field.
        /// </summary>
        public LogInfoAdapterGETLOG(string result)
        {
            // Split keeps empty entries, so "a;;b" gives three fields with an empty middle one. An
            // empty text field stays an empty string, but an empty number or date field fails its
            // parse.
            string[] str = result.Split(';');

            this.logID = str[0];

            this.logName = str[1];

            // int.Parse throws FormatException for non-digit or empty text and OverflowException
            // beyond the Int32 range; for example, field 2 "6" gives 6 months.
            this.retentionDurationInMonth = int.Parse(str[2]);

            // DateTime.Parse uses the current thread culture, so the same text can be read as a
            // different date, or rejected, on servers with different regional settings.
            this.logStartDateTime = DateTime.Parse(str[3]);

            this.logLastUpdateDateTime = DateTime.Parse(str[4]);

            this.logDescription = str[5];

            this.logCustomField01 = str[6];

            this.logCustomField02 = str[7];

            this.stepID = str[8];

            this.runbookName = str[9];

            this.runbookServerName = str[10];

            this.activityName = str[11];

            // Activity times are parsed the same way as the log times, so an empty start or end
            // time in the string makes the whole row fail.
            this.activityStartDateTime = DateTime.Parse(str[12]);

            this.activityEndDateTime = DateTime.Parse(str[13]);

            this.status = str[14];
            this.endStatusCode = str[15];
            this.endStatusDescription = str[16];

            this.stepCustomField01 = str[17];
            this.stepCustomField02 = str[18];

            this.stepCustomField03 = str[19];
            this.stepCustomField04 = str[20];

        }

        /// <summary>
        /// ActivityOutput publishes the getter under the quoted name, and ActivityFilter lets
        /// runbooks filter on it. Property names need not match output names, as Results_LogID
        /// shows.
        /// </summary>
        [ActivityOutput("Log ID", Description = "LogID field from the LOG database")]
        [ActivityFilter]
        public string Results_LogID
        {
            get { return logID; }
        }

        [ActivityOutput("Log Name", Description = "Log_Name field from the LOG database")]
        [ActivityFilter]
        public string Log_Name
        {
            get { return logName; }
        }

        /// <summary>
        /// Published as an int, so the value reaches the runbook as a number rather than as text.
        /// </summary>
        [ActivityOutput("Retention Duration", Description = "Retention_Duration_In_Month field from the LOG database")]
        [ActivityFilter]
        public int Retention_Duration_In_Month
        {
            get { return retentionDurationInMonth; }
        }

        /// <summary>
        /// DateTime outputs carry the values parsed in the constructor, not the original text.
        /// </summary>
        [ActivityOutput("Log Start Date Time", Description = "Log_Start_DateTime field from the LOG database")]
        [ActivityFilter]
        public DateTime Log_Start_DateTime
        {
            get { return logStartDateTime; }
        }

        [ActivityOutput("Log Last Update Date Time", Description = "Log_LastUpdate_DateTime field from the LOG database")]
        [ActivityFilter]
        public DateTime Log_LastUpdate_DateTime
        {
            get { return logLastUpdateDateTime; }
        }

        [ActivityOutput("Log Description", Description = "Log_Description field from the LOG database")]
        [ActivityFilter]
        public string Log_Description
        {
            get { return logDescription; }
        }

        [ActivityOutput("Log_Custom_Field_01", Description = "Log_Custom_Field_01 field from the LOG database")]
        [ActivityFilter]
        public string Log_Custom_Field_01
        {
            get { return logCustomField01; }
        }

        [ActivityOutput("Log_Custom_Field_02", Description = "Log_Custom_Field_02 field from the LOG database")]
        [ActivityFilter]
        public string Log_Custom_Field_02
        {
            get { return logCustomField02; }
        }

        [ActivityOutput("Step ID", Description = "StepID field from the LOG database")]
        [ActivityFilter]
        public string Step_ID
        {
            get { return stepID; }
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

        [ActivityOutput("Step_Custom_Field_01", Description = "Step_Custom_Field_01 field from the LOG database")]
        [ActivityFilter]
        public string Step_Custom_Field_01
        {
            get { return stepCustomField01; }
        }

        [ActivityOutput("Step_Custom_Field_02", Description = "Step_Custom_Field_02 field from the LOG database")]
        [ActivityFilter]
        public string Step_Custom_Field_02
        {
            get { return stepCustomField02; }
        }

        [ActivityOutput("Step_Custom_Field_03", Description = "Step_Custom_Field_03 field from the LOG database")]
        [ActivityFilter]
        public string Step_Custom_Field_03
        {
            get { return stepCustomField03; }
        }

        [ActivityOutput("Step_Custom_Field_04", Description = "Step_Custom_Field_04 field from the LOG database")]
        [ActivityFilter]
        public string Step_Custom_Field_04
        {
            get { return stepCustomField04; }
        }

    }

}
