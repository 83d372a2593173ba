-- eXtendedLogging log database: tables LOG and STEP and the four procedures that the activities
-- call. Run once on the SQL Server, in the database named in the activities' settings.
-- Each procedure returns one nvarchar column: the row's fields joined by ';', dates as
-- yyyy-MM-dd HH:mm:ss (style 120), a NULL text field as empty text.

CREATE TABLE dbo.[LOG]
(
    LogID int IDENTITY(1, 1) NOT NULL CONSTRAINT PK_LOG PRIMARY KEY,
    Log_Name nvarchar(200) NULL,
    Retention_Duration_In_Month int NOT NULL,
    Log_Start_DateTime datetime NOT NULL,
    Log_LastUpdate_DateTime datetime NOT NULL,
    Log_Description nvarchar(max) NULL,
    Custom_Field_01 nvarchar(max) NULL,
    Custom_Field_02 nvarchar(max) NULL
);
GO

CREATE TABLE dbo.STEP
(
    StepID int IDENTITY(1, 1) NOT NULL CONSTRAINT PK_STEP PRIMARY KEY,
    LogID int NOT NULL CONSTRAINT FK_STEP_LOG REFERENCES dbo.[LOG] (LogID),
    Runbook_Name nvarchar(200) NULL,
    Runbook_Server_Name nvarchar(200) NULL,
    Activity_Name nvarchar(200) NULL,
    Activity_Start_DateTime datetime NOT NULL,
    Activity_End_DateTime datetime NOT NULL,
    Status nvarchar(50) NULL,
    End_Status_Code nvarchar(50) NULL,
    End_Status_Description nvarchar(max) NULL,
    Custom_Field_01 nvarchar(max) NULL,
    Custom_Field_02 nvarchar(max) NULL,
    Custom_Field_03 nvarchar(max) NULL,
    Custom_Field_04 nvarchar(max) NULL
);
GO

-- Inserts a log whose start and last update are now; returns its LOG row.
CREATE PROCEDURE dbo.sp_eXtended_Logging_Insert_LOG
    @LogName nvarchar(200),
    @RetentionDurationInMonth nvarchar(200),
    @LogDescription nvarchar(max),
    @CustomField01 nvarchar(max),
    @CustomField02 nvarchar(max)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Now datetime = GETDATE();

    INSERT INTO dbo.[LOG] (Log_Name, Retention_Duration_In_Month, Log_Start_DateTime, Log_LastUpdate_DateTime,
        Log_Description, Custom_Field_01, Custom_Field_02)
    VALUES (@LogName, CONVERT(int, @RetentionDurationInMonth), @Now, @Now, @LogDescription, @CustomField01, @CustomField02);

    SELECT CONCAT(LogID, N';', Log_Name, N';', Retention_Duration_In_Month, N';',
        CONVERT(nvarchar(19), Log_Start_DateTime, 120), N';', CONVERT(nvarchar(19), Log_LastUpdate_DateTime, 120), N';',
        Log_Description, N';', Custom_Field_01, N';', Custom_Field_02)
    FROM dbo.[LOG]
    WHERE LogID = SCOPE_IDENTITY();
END
GO

-- Inserts a step of the given log and sets the log's last update to now; returns the STEP row.
CREATE PROCEDURE dbo.sp_eXtended_Logging_Insert_STEP
    @LogID nvarchar(200),
    @RunbookName nvarchar(200),
    @RunbookServerName nvarchar(200),
    @ActivityName nvarchar(200),
    @ActivityStartDateTime nvarchar(200),
    @ActivityEndDateTime nvarchar(200),
    @Status nvarchar(50),
    @EndStatusCode nvarchar(50),
    @EndStatusDescription nvarchar(max),
    @CustomField01 nvarchar(max),
    @CustomField02 nvarchar(max),
    @CustomField03 nvarchar(max),
    @CustomField04 nvarchar(max)
AS
BEGIN
    SET NOCOUNT ON;

    INSERT INTO dbo.STEP (LogID, Runbook_Name, Runbook_Server_Name, Activity_Name, Activity_Start_DateTime,
        Activity_End_DateTime, Status, End_Status_Code, End_Status_Description,
        Custom_Field_01, Custom_Field_02, Custom_Field_03, Custom_Field_04)
    VALUES (CONVERT(int, @LogID), @RunbookName, @RunbookServerName, @ActivityName,
        CONVERT(datetime, @ActivityStartDateTime, 120), CONVERT(datetime, @ActivityEndDateTime, 120),
        @Status, @EndStatusCode, @EndStatusDescription, @CustomField01, @CustomField02, @CustomField03, @CustomField04);

    DECLARE @StepID int = SCOPE_IDENTITY();

    UPDATE dbo.[LOG]
    SET Log_LastUpdate_DateTime = GETDATE()
    WHERE LogID = CONVERT(int, @LogID);

    SELECT CONCAT(StepID, N';', LogID, N';', Runbook_Name, N';', Runbook_Server_Name, N';', Activity_Name, N';',
        CONVERT(nvarchar(19), Activity_Start_DateTime, 120), N';', CONVERT(nvarchar(19), Activity_End_DateTime, 120), N';',
        Status, N';', End_Status_Code, N';', End_Status_Description, N';',
        Custom_Field_01, N';', Custom_Field_02, N';', Custom_Field_03, N';', Custom_Field_04)
    FROM dbo.STEP
    WHERE StepID = @StepID;
END
GO

-- Returns the GETLOG rows of the given log, one per step in step order: the log's fields, then the
-- step's fields without its LogID.
CREATE PROCEDURE dbo.sp_eXtended_Logging_Select_GETLOG
    @LogID nvarchar(200)
AS
BEGIN
    SET NOCOUNT ON;

    SELECT CONCAT(l.LogID, N';', l.Log_Name, N';', l.Retention_Duration_In_Month, N';',
        CONVERT(nvarchar(19), l.Log_Start_DateTime, 120), N';', CONVERT(nvarchar(19), l.Log_LastUpdate_DateTime, 120), N';',
        l.Log_Description, N';', l.Custom_Field_01, N';', l.Custom_Field_02, N';',
        s.StepID, N';', s.Runbook_Name, N';', s.Runbook_Server_Name, N';', s.Activity_Name, N';',
        CONVERT(nvarchar(19), s.Activity_Start_DateTime, 120), N';', CONVERT(nvarchar(19), s.Activity_End_DateTime, 120), N';',
        s.Status, N';', s.End_Status_Code, N';', s.End_Status_Description, N';',
        s.Custom_Field_01, N';', s.Custom_Field_02, N';', s.Custom_Field_03, N';', s.Custom_Field_04)
    FROM dbo.[LOG] l
    INNER JOIN dbo.STEP s ON s.LogID = l.LogID
    WHERE l.LogID = CONVERT(int, @LogID)
    ORDER BY s.StepID;
END
GO

-- Deletes every log whose last update plus its retention in months is now or earlier, with its
-- steps; returns the count of logs removed.
CREATE PROCEDURE dbo.sp_eXtended_Logging_Purge
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Expired TABLE (LogID int PRIMARY KEY);

    INSERT INTO @Expired (LogID)
    SELECT LogID
    FROM dbo.[LOG]
    WHERE DATEADD(MONTH, Retention_Duration_In_Month, Log_LastUpdate_DateTime) <= GETDATE();

    DELETE FROM dbo.STEP WHERE LogID IN (SELECT LogID FROM @Expired);
    DELETE FROM dbo.[LOG] WHERE LogID IN (SELECT LogID FROM @Expired);

    SELECT CONVERT(nvarchar(max), @@ROWCOUNT);
END
GO
