-- The PostgreSQL tables SyroNix uses with UseDB on, in the database of PG_BaseName:
--   psql -h 127.0.0.1 -U postgres -d ocm -f schema.sql
-- The names are those of the shipped settings: PG_TableName (the input), the report table (its
-- name with "input" turned into "report") and the keys the IVR checks entered keys against.

-- Queue input. A row with State 1 is new: every UpdateInterval seconds SyroNix reads the new
-- rows, sets State 0 and dials them, added to the running queue when a row has IsAppend true,
-- loaded as the queue otherwise (once no queue runs). Its RequestId comes back in the report.
CREATE TABLE ocm_input (
    id serial PRIMARY KEY,
    "Callee" text,
    "CalleeId" bigint,
    "Queue" text,
    "Phones" text,
    "GroupName" text,
    "Priority" integer,
    "Variables" text,
    "Prefix" text,
    "RingTime" integer,
    "PauseTime" integer,
    "Scenario" text,
    "Attempts" integer,
    "ListenPercents" double precision,
    "ConfirmButton" text,
    "ItemStart" timestamp,
    "IsRecordRequired" integer,
    "RequestId" bigint,
    "State" integer DEFAULT 1,
    "IsAppend" boolean
);

-- Report: a row per item, written when it is enqueued and brought up to date when it ends, and a
-- row per queue (empty ItemId).
CREATE TABLE ocm_report (
    "Callee" text,
    "CalleeId" bigint,
    "ItemId" text,
    "Queue" text,
    "QueueId" text,
    "QueueStart" timestamp,
    "QueueEnd" timestamp,
    "QueueItems" integer,
    "AnsweredPhone" text,
    "AnswerTime" timestamp,
    "Attempts" integer,
    "State" integer,
    "ListenedTime_ms" integer,
    "ErrorCode" integer,
    "IsConfirmed" smallint,
    "RecordFile" text,
    "EnqueueTime" timestamp,
    "StartTime" timestamp,
    "EnteredButtons" text,
    "CollectedKeys" text,
    "IsTransfered" smallint,
    "TransferDest" text,
    "IsNewState" smallint,
    "RequestId" bigint
);

-- The keys a user (userid) may enter where a scenario asks the database to check them.
CREATE TABLE ocm_userkeys (
    userid text,
    keys text
);
