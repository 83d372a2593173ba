/*
 * Turns one semicolon-delimited result row into a read-only record whose eight properties
 * Orchestrator publishes as outputs and can filter on. The constructor does all the parsing, so
 * every value is fixed once the object exists.
 */
using Microsoft.SystemCenter.Orchestrator.Integration;   // Integration Interfaces
using System;

namespace eXtendedLogging
{
    [ActivityData]
    public class LogInfoAdapterLOG
    {
        string logID;
        string logName = "";
        int retentionDurationInMonth;
        DateTime startDateTime;
        DateTime lastUpdateDateTime;
        string logDescription = "";
        string customField01 = "";
        string customField02 = "";

        /// <summary>
        /// Perform additional Logic here on SQL Results
        /// </summary>
        public LogInfoAdapterLOG(string result)
        {
            // Split results
            var splitresult = result.Split(';');

            // Values are picked purely by position. The row needs at least eight parts or indexing
            // throws IndexOutOfRangeException, and parts past the eighth are ignored. For example,
            // a row beginning "7;Nightly;3;" gives logID "7", logName "Nightly" and a retention of
            // 3.
            logID = splitresult[0];
            logName = splitresult[1];
            // int.Parse and DateTime.Parse throw FormatException on text they cannot read.
            // DateTime.Parse reads dates using the current culture's formats.
            retentionDurationInMonth = int.Parse(splitresult[2]);
            startDateTime = DateTime.Parse(splitresult[3]);
            lastUpdateDateTime = DateTime.Parse(splitresult[4]);
            logDescription = splitresult[5];
            customField01 = splitresult[6];
            customField02 = splitresult[7];
        }

        /// <summary>
        /// The ID is kept exactly as returned, as text, with no numeric parse.
        /// </summary>
        [ActivityOutput("Log ID", Description = "LogID field from the LOG database")]
        [ActivityFilter]
        public string Results_LogID { get { return logID; } }

        [ActivityOutput("Log Name", Description = "Log_Name field from the LOG database")]
        [ActivityFilter]
        public string Log_Name { get { return logName; } }

        [ActivityOutput("Retention Duration", Description = "Log retention duration in month")]
        [ActivityFilter]
        public int retention_Duration_In_Month { get { return retentionDurationInMonth; } }

        [ActivityOutput("Start Date Time", Description = "Start_DateTime field from the LOG database")]
        [ActivityFilter]
        public DateTime Start_DateTime { get { return startDateTime; } }

        [ActivityOutput("Last Update Date Time", Description = "LastUpdate_DateTime field from the LOG database")]
        [ActivityFilter]
        public DateTime LastUpdate_DateTime { get { return lastUpdateDateTime; } }

        [ActivityOutput("Log Description", Description = "Log_Description field from the LOG database")]
        [ActivityFilter]
        public string Log_Description { get { return logDescription; } }

        [ActivityOutput("Custom_Field_01", Description = "Custom_Field_01 field from the LOG database")]
        [ActivityFilter]
        public string Custom_Field_01 { get { return customField01; } }

        [ActivityOutput("Custom_Field_02", Description = "Custom_Field_02 field from the LOG database")]
        [ActivityFilter]
        public string Custom_Field_02 { get { return customField02; } }
    }
}
