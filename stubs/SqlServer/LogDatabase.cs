// Part of the SQL Server stand-in: the LOG and STEP tables in memory and the four procedures of
// sql/eXtendedLogging.sql, with the same conversions, rows and errors.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace eXtendedLogging
{
    /// <summary>
    /// A SQL error that the stand-in answers with an ERROR token.
    /// </summary>
    public class SqlServerError : Exception
    {
        public SqlServerError(int number, string message) : base(message)
        {
            Number = number;
        }

        public int Number { get; }
    }

    /// <summary>
    /// The log database: rows of LOG (8 columns) and STEP (14 columns) in column order.
    /// </summary>
    public class LogDatabase
    {
        readonly List<object[]> logs = new List<object[]>();
        readonly List<object[]> steps = new List<object[]>();
        int nextLogID = 1;
        int nextStepID = 1;

        /// <summary>
        /// Runs a procedure by name; returns its rows, each one nvarchar value.
        /// </summary>
        public List<string> Call(string procedure, IDictionary<string, string> parameters)
        {
            lock (logs)
            {
                // Look up the procedure
                Func<Func<string, string>, List<string>> run;
                switch (procedure.ToUpperInvariant())
                {
                    case "SP_EXTENDED_LOGGING_INSERT_LOG": run = InsertLog; break;
                    case "SP_EXTENDED_LOGGING_INSERT_STEP": run = InsertStep; break;
                    case "SP_EXTENDED_LOGGING_SELECT_GETLOG": run = SelectGetLog; break;
                    case "SP_EXTENDED_LOGGING_PURGE": run = Purge; break;
                    default: throw new SqlServerError(2812, "Could not find stored procedure '" + procedure + "'.");
                }

                // A parameter that the procedure declares must be supplied
                return run(name => parameters.TryGetValue(name, out string value) ? value
                    : throw new SqlServerError(201, "Procedure or function '" + procedure + "' expects parameter '" + name + "', which was not supplied."));
            }
        }

        List<string> InsertLog(Func<string, string> parameter)
        {
            // Convert, then insert with start and last update now
            int retention = NotNull(ToInt(parameter("@RetentionDurationInMonth")), "Retention_Duration_In_Month", "LOG");
            DateTime now = DateTime.Now;
            var log = new object[] { nextLogID++, parameter("@LogName"), retention, now, now,
                parameter("@LogDescription"), parameter("@CustomField01"), parameter("@CustomField02") };
            logs.Add(log);
            return new List<string> { Row(log) };
        }

        List<string> InsertStep(Func<string, string> parameter)
        {
            // Convert the log ID and times
            int logID = NotNull(ToInt(parameter("@LogID")), "LogID", "STEP");
            DateTime start = NotNull(ToDateTime(parameter("@ActivityStartDateTime")), "Activity_Start_DateTime", "STEP");
            DateTime end = NotNull(ToDateTime(parameter("@ActivityEndDateTime")), "Activity_End_DateTime", "STEP");

            // The step must belong to a log that exists
            object[] log = logs.Find(l => (int)l[0] == logID)
                ?? throw new SqlServerError(547, "The INSERT statement conflicted with the FOREIGN KEY constraint \"FK_STEP_LOG\". The conflict occurred in table \"dbo.LOG\", column 'LogID'.");

            // Insert the step and touch its log
            var step = new object[] { nextStepID++, logID, parameter("@RunbookName"), parameter("@RunbookServerName"),
                parameter("@ActivityName"), start, end, parameter("@Status"), parameter("@EndStatusCode"),
                parameter("@EndStatusDescription"), parameter("@CustomField01"), parameter("@CustomField02"),
                parameter("@CustomField03"), parameter("@CustomField04") };
            steps.Add(step);
            log[4] = DateTime.Now;
            return new List<string> { Row(step) };
        }

        List<string> SelectGetLog(Func<string, string> parameter)
        {
            // The log's fields, then each step's fields without its log ID, in step order
            int? logID = ToInt(parameter("@LogID"));
            return (from log in logs
                    join step in steps on log[0] equals step[1]
                    where (int)log[0] == logID
                    orderby (int)step[0]
                    select Row(log.Concat(step.Where((value, index) => index != 1)))).ToList();
        }

        List<string> Purge(Func<string, string> parameter)
        {
            // Logs whose last update plus retention is now or earlier go, with their steps
            DateTime now = DateTime.Now;
            var expired = logs.Where(l => ((DateTime)l[4]).AddMonths((int)l[2]) <= now).Select(l => l[0]).ToList();
            steps.RemoveAll(s => expired.Contains(s[1]));
            logs.RemoveAll(l => expired.Contains(l[0]));
            return new List<string> { expired.Count.ToString(CultureInfo.InvariantCulture) };
        }

        /// <summary>
        /// Values joined by ';': dates as yyyy-MM-dd HH:mm:ss, NULL as empty text.
        /// </summary>
        static string Row(IEnumerable<object> values)
        {
            return string.Join(";", values.Select(v => v is DateTime d
                ? d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                : Convert.ToString(v, CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// CONVERT(int, text): NULL stays NULL, blank text is 0, other text must be a whole number.
        /// </summary>
        static int? ToInt(string text)
        {
            if (text == null)
                return null;
            if (text.Trim().Length == 0)
                return 0;
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
                return value;
            throw new SqlServerError(245, "Conversion failed when converting the nvarchar value '" + text + "' to data type int.");
        }

        /// <summary>
        /// CONVERT(datetime, text, 120): NULL stays NULL, blank text is 1900-01-01.
        /// </summary>
        static DateTime? ToDateTime(string text)
        {
            if (text == null)
                return null;
            if (text.Trim().Length == 0)
                return new DateTime(1900, 1, 1);
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime value))
                return value;
            throw new SqlServerError(241, "Conversion failed when converting date and/or time from character string.");
        }

        static T NotNull<T>(T? value, string column, string table) where T : struct
        {
            return value ?? throw new SqlServerError(515, "Cannot insert the value NULL into column '" + column + "', table '" + table + "'; column does not allow nulls. INSERT fails.");
        }
    }
}
