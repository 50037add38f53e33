-- SQL Server (T-SQL) objects that 003 (Brivivio.Xp) calls on the main database:
--   xpEventLog       -> EXEC xp_InsertEvent      (security event log, batches of 10)
--   TxpAppLogger     -> EXEC xp_InsertClientEvent (client events: 6 fields of the client log line + user data)
--   TxpUser          -> TRUNCATE TABLE SecurityRole; EXEC xp_InsertSecRole (roles from Roles.config, users in DB)
-- Run once on the application's database (sqlcmd -d <db> -i xpSecurity.sql).

IF OBJECT_ID('SecurityRole', 'U') IS NULL
  CREATE TABLE SecurityRole (
    IdSecurityRole INT           NOT NULL PRIMARY KEY,
    Name           NVARCHAR(100) NOT NULL
  );
GO

IF OBJECT_ID('SecurityEvent', 'U') IS NULL
  CREATE TABLE SecurityEvent (
    IdSecurityEvent INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    EventDateTime   DATETIME          NOT NULL,
    Category        NVARCHAR(50)      NOT NULL,
    EventName       NVARCHAR(50)      NOT NULL,
    EventSubject    NVARCHAR(400)     NULL,
    UserUID         NVARCHAR(100)     NULL,
    UserName        NVARCHAR(200)     NULL,
    RemoteHost      NVARCHAR(100)     NULL
  );
GO

IF OBJECT_ID('ClientEvent', 'U') IS NULL
  CREATE TABLE ClientEvent (
    IdClientEvent INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    EventTime     NVARCHAR(50)      NULL,
    Ticks         NVARCHAR(30)      NULL,
    TicksElapsed  NVARCHAR(30)      NULL,
    Marker        NVARCHAR(10)      NULL,
    DebugMarker   NVARCHAR(50)      NULL,
    Message       NVARCHAR(2000)    NULL,
    IdUser        NVARCHAR(20)      NULL,
    UserUID       NVARCHAR(100)     NULL,
    SessionID     NVARCHAR(50)      NULL,
    RemoteHost    NVARCHAR(100)     NULL
  );
GO

IF OBJECT_ID('xp_InsertEvent', 'P') IS NOT NULL DROP PROCEDURE xp_InsertEvent;
GO
-- EXEC xp_InsertEvent 'yyyy-MM-dd HH:mm:ss', 'Category', 'Event', 'Subject', 'UID', 'First Last', 'RemoteHost'
CREATE PROCEDURE xp_InsertEvent
  @EventDateTime NVARCHAR(19),
  @Category      NVARCHAR(50),
  @EventName     NVARCHAR(50),
  @EventSubject  NVARCHAR(400),
  @UserUID       NVARCHAR(100),
  @UserName      NVARCHAR(200),
  @RemoteHost    NVARCHAR(100)
AS
  SET NOCOUNT ON;
  INSERT INTO SecurityEvent (EventDateTime, Category, EventName, EventSubject, UserUID, UserName, RemoteHost)
  VALUES (CONVERT(DATETIME, @EventDateTime, 120), @Category, @EventName, @EventSubject, @UserUID, @UserName, @RemoteHost);
GO

IF OBJECT_ID('xp_InsertClientEvent', 'P') IS NOT NULL DROP PROCEDURE xp_InsertClientEvent;
GO
-- EXEC xp_InsertClientEvent 'time', 'ticks', 'elapsed', 'marker', 'debugMarker', 'message', 'IdUser', 'UID', 'SessionID', 'RemoteHost'
CREATE PROCEDURE xp_InsertClientEvent
  @EventTime    NVARCHAR(50),
  @Ticks        NVARCHAR(30),
  @TicksElapsed NVARCHAR(30),
  @Marker       NVARCHAR(10),
  @DebugMarker  NVARCHAR(50),
  @Message      NVARCHAR(2000),
  @IdUser       NVARCHAR(20),
  @UserUID      NVARCHAR(100),
  @SessionID    NVARCHAR(50),
  @RemoteHost   NVARCHAR(100)
AS
  SET NOCOUNT ON;
  INSERT INTO ClientEvent (EventTime, Ticks, TicksElapsed, Marker, DebugMarker, Message, IdUser, UserUID, SessionID, RemoteHost)
  VALUES (@EventTime, @Ticks, @TicksElapsed, @Marker, @DebugMarker, @Message, @IdUser, @UserUID, @SessionID, @RemoteHost);
GO

IF OBJECT_ID('xp_InsertSecRole', 'P') IS NOT NULL DROP PROCEDURE xp_InsertSecRole;
GO
-- EXEC xp_InsertSecRole <id>, 'name'
CREATE PROCEDURE xp_InsertSecRole
  @IdSecurityRole INT,
  @Name           NVARCHAR(100)
AS
  SET NOCOUNT ON;
  INSERT INTO SecurityRole (IdSecurityRole, Name) VALUES (@IdSecurityRole, @Name);
GO
