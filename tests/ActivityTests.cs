/*
 * Exercises each Orchestrator activity (TestMSSQLConnection, CreateLog, LogStep, GetLogData,
 * PurgeLog) the way the host drives it: Design first, then Execute with named inputs. xUnit builds
 * a new ActivityTests for every test, so the constructor starts a fresh SqlServerStandIn and
 * Dispose stops it, and no data carries over between tests. The helpers chain together: CreateLog
 * returns the Results_LogID that LogStep and GetLogData are then given. The designer field holds
 * only the most recent Run, so designer checks must follow the call they describe.
 */
using Microsoft.SystemCenter.Orchestrator.Integration;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace eXtendedLogging
{
    /// <summary>
    /// Each job as the host joins it (Settings, Design, Execute) against the SQL Server stand-in,
    /// a new one for each test.
    /// </summary>
    public class ActivityTests : IDisposable
    {
        readonly SqlServerStandIn server = new SqlServerStandIn();
        readonly eXtendedLogging settings;
        /// <summary>
        /// Null until the first Run and replaced on each later Run; RequiredInputs and the designer
        /// assertions read whichever activity ran last.
        /// </summary>
        ActivityDesigner designer;

        public ActivityTests()
        {
            // Started before the settings are built, because the connection string takes the port
            // from server.Port after Start(0).
            server.Start(0);
            // One settings object is shared by every activity in the test; SQLTrustedConnection is
            // false, so the user and password go into the connection string.
            settings = new eXtendedLogging
            {
                SQLServerName = "127.0.0.1," + server.Port,
                SQLServerDatabase = "eXtendedLogging",
                SQLTrustedConnection = false,
                SQLUserID = "sa",
                SQLPassword = "pw"
            };
        }

        public void Dispose()
        {
            server.Dispose();
        }

        /// <summary>
        /// Designs the activity, then executes it with inputs given as "Name=value".
        /// </summary>
        ActivityResponse Run(IActivity activity, params string[] inputs)
        {
            // Design runs before Execute, as the host does it, so the designer reflects the same
            // activity that is executed.
            designer = new ActivityDesigner();
            activity.Design(designer);
            var response = new ActivityResponse();
            // Each input is split on '=' and only parts 0 and 1 are kept, so "Log Name=Nightly
            // backup" becomes key "Log Name" with value "Nightly backup". A value holding a second
            // '=' would be cut short, and a repeated name makes ToDictionary throw.
            activity.Execute(new ActivityRequest(inputs.ToDictionary(i => i.Split('=')[0], i => i.Split('=')[1])), response);
            return response;
        }

        LogInfoAdapterLOG CreateLog(string name, string retention)
        {
            // Single throws unless the activity publishes exactly one item.
            return (LogInfoAdapterLOG)Run(new CreateLog { Settings = settings }, "Log Name=" + name, "Retention duration in month=" + retention).Items.Single();
        }

        LogInfoAdapterSTEP LogStep(string logID, string start = "2026-12-01 10:00:00")
        {
            // Only the start time varies between calls; every other input is fixed, and Custom
            // Field 04 is the only custom field sent.
            return (LogInfoAdapterSTEP)Run(new LogStep { Settings = settings }, "Log ID=" + logID, "Runbook Name=Backup",
                "Runbook Server Name=RB01", "Activity Name=Copy", "Activity Start DateTime=" + start,
                "Activity End DateTime=2026-12-01 10:05:00", "Status=Success", "End Status Code=0",
                "End Status Description=Copied", "Custom Field 04=tape").Items.Single();
        }

        ActivityResponse GetLogData(string logID)
        {
            return Run(new GetLogData { Settings = settings }, "Log ID=" + logID);
        }

        string[] RequiredInputs()
        {
            // Valid only after a Run, since it reads the designer that Run stored.
            return designer.Inputs.Where(i => i.Required).Select(i => i.Name).ToArray();
        }

        [Fact]
        public void TestMSSQLConnectionPublishesSuccess()
        {
            ActivityResponse response = Run(new TestMSSQLConnection { Settings = settings });

            Assert.Equal("Connection Test Results", designer.Outputs.Single().Name);
            Assert.Equal(new KeyValuePair<string, object>("Connection Test Results", "SQL Connection Successful"), response.Values.Single());
        }

        [Fact]
        public void TestMSSQLConnectionFailsWhereNobodyAnswers()
        {
            // A port that was free a moment ago
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            settings.SQLServerName = "127.0.0.1," + ((IPEndPoint)free.LocalEndpoint).Port;
            // The listener is stopped before the activity runs, so nothing answers on that port
            // and opening the connection raises SqlException.
            free.Stop();

            Assert.Throws<SqlException>(() => Run(new TestMSSQLConnection { Settings = settings }));
        }

        [Fact]
        public void CreateLogPublishesTheNewLog()
        {
            LogInfoAdapterLOG log = CreateLog("Nightly backup", "3");

            Assert.Equal(new[] { "Log Name", "Retention duration in month" }, RequiredInputs());
            // Inputs are looked up by position, so this depends on retention being declared
            // second.
            Assert.Equal(new[] { "1", "2", "3", "6", "9", "12" }, designer.Inputs[1].ListValues);
            Assert.Equal(typeof(LogInfoAdapterLOG), designer.CorrelatedTypes.Single());
            // The first log in a fresh server gets ID "1".
            Assert.Equal("1", log.Results_LogID);
            Assert.Equal("Nightly backup", log.Log_Name);
            Assert.Equal(3, log.retention_Duration_In_Month);
            Assert.Equal(log.Start_DateTime, log.LastUpdate_DateTime);
            // Optional inputs left out are logged empty; a retention of three digits is kept whole
            Assert.Equal("", log.Custom_Field_02);
            // Read straight off a second CreateLog, which also replaces the designer.
            Assert.Equal(120, CreateLog("Archive", "120").retention_Duration_In_Month);
        }

        [Fact]
        public void LogStepPublishesTheStepOfThatLog()
        {
            LogInfoAdapterLOG log = CreateLog("Nightly backup", "3");
            LogInfoAdapterSTEP step = LogStep(log.Results_LogID);

            Assert.Equal(9, RequiredInputs().Length);
            Assert.Equal(new[] { "Information", "Success", "Failure", "Warning" }, designer.Inputs.Single(i => i.Name == "Status").ListValues);
            Assert.Equal(log.Results_LogID, step.Log_ID);
            Assert.Equal("Copy", step.Activity_Name);
            Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0), step.Activity_Start_DateTime);
            Assert.Equal(new DateTime(2026, 12, 1, 10, 5, 0), step.Activity_End_DateTime);
            Assert.Equal("Copied", step.End_Status_Description);
            Assert.Equal("tape", step.Custom_Field_04);
            Assert.Equal("", step.Custom_Field_01);
        }

        [Fact]
        public void GetLogDataPublishesEachStepAndTheCount()
        {
            LogInfoAdapterLOG log = CreateLog("Nightly backup", "3");
            LogStep(log.Results_LogID, "2026-12-01 10:00:00");
            LogStep(log.Results_LogID, "2026-12-01 11:00:00");
            ActivityResponse response = GetLogData(log.Results_LogID);

            // The single output is "Log Count", and it is declared as a number.
            Assert.True(designer.Outputs.Single().IsNumber);
            var rows = response.Items.Cast<LogInfoAdapterGETLOG>().ToList();
            // Step IDs follow the order in which the steps were logged.
            Assert.Equal(new[] { "1", "2" }, rows.Select(r => r.Step_ID));
            Assert.All(rows, r => Assert.Equal("Nightly backup", r.Log_Name));
            Assert.Equal(new DateTime(2026, 12, 1, 11, 0, 0), rows[1].Activity_Start_DateTime);
            Assert.Equal("tape", rows[1].Step_Custom_Field_04);
            // The count is the number of step rows, 2 here, not the number of logs.
            Assert.Equal(new KeyValuePair<string, object>("Log Count", 2), response.Values.Single());
        }

        [Fact]
        public void PurgeLogRemovesExpiredLogsOnly()
        {
            // A retention of 0 months makes this log expire at once, while the 3-month log is
            // kept.
            string expired = CreateLog("Expired", "0").Results_LogID;
            string kept = CreateLog("Kept", "3").Results_LogID;
            LogStep(expired);
            LogStep(kept);

            var purged = (LogInfoAdapterPURGE)Run(new PurgeLog { Settings = settings }).Items.Single();

            // Only one log is counted as removed, though both logs have a step.
            Assert.Equal(1, purged.number_Of_Log_Removed);
            // No rows are returned for the purged log, so its steps are gone too.
            Assert.Empty(GetLogData(expired).Items);
            Assert.Single(GetLogData(kept).Items);
        }

        [Fact]
        public void ValuesTheDatabaseCannotTakeFailTheActivity()
        {
            // A retention or Log ID that is not a number, a time that is not a time, a log that does not exist
            Assert.Throws<SqlException>(() => CreateLog("Nightly backup", "x"));
            Assert.Throws<SqlException>(() => GetLogData("one"));
            // Runs before any log exists in this fresh server, so Log ID 1 refers to no log.
            Assert.Throws<SqlException>(() => LogStep("1"));
            string logID = CreateLog("Nightly backup", "3").Results_LogID;
            // A start time that cannot be read as a time is rejected by the database, not by the
            // activity.
            Assert.Throws<SqlException>(() => LogStep(logID, "yesterday"));
        }

        [Fact]
        public void GetLogDataOfALogWithoutStepsPublishesNone()
        {
            ActivityResponse response = GetLogData(CreateLog("Nightly backup", "3").Results_LogID);

            Assert.Empty(response.Items);
            // The count is still published, as 0, when the log has no steps.
            Assert.Equal(0, response.Values.Single().Value);
        }
    }
}
