-- Tables of the SMS Messager service; safe to run again. Column names are the entities' property names.
create table if not exists MsgSms (
    Id varchar(64) primary key,
    SerialNo varchar(64),
    OriginalId varchar(64),
    Source varchar(64),
    SenderId varchar(64),
    RecipientId varchar(64),
    ExtendedCode varchar(32),
    Mobile varchar(32),
    Contents text,
    ExpiredOn timestamp,
    Segment1 text,
    Segment2 text,
    Segment3 text,
    Segment4 text,
    Segment5 text,
    -- 0 Created, 1 Queued, 2 Sending, 3 Sent, 4 Failed, 5 Expired, 6 Paused
    Status int not null default 0,
    RunTimes int not null default 0,
    LastRunOn timestamp,
    IsSyncReport boolean not null default false,
    SyncReportOn timestamp,
    CallbackResult text,
    CreatedOn timestamp default now(),
    CreatedBy varchar(64),
    ChangedOn timestamp,
    ChangedBy varchar(64)
);
create index if not exists MsgSms_SerialNo on MsgSms (SerialNo);
create index if not exists MsgSms_Status on MsgSms (Status);

create table if not exists MsgSmsReport (
    Id varchar(64) primary key,
    SerialNo varchar(64),
    Moblie varchar(32),
    SubmitOn timestamp,
    ReceiveOn timestamp,
    ErrorCode varchar(64),
    Description text,
    ServiceCode varchar(64),
    ExtendedCode varchar(32),
    ExtendedCodeRev varchar(32),
    Status varchar(16),
    Segment1 text,
    Segment2 text,
    Segment3 text,
    Segment4 text,
    Segment5 text,
    CreatedOn timestamp,
    CreatedBy varchar(64),
    ChangedOn timestamp,
    ChangedBy varchar(64)
);

create table if not exists SysSequence (
    Code varchar(64) primary key,
    Value bigint not null
);

-- System codes; GAIA / SMS_REPORT_CALLBACK maps a message source (ItemName) to "assembly file, class name".
create table if not exists SysCode (
    App varchar(64) not null,
    Type varchar(64) not null,
    ItemName varchar(64) not null,
    ItemValue text,
    Enabled boolean not null default true,
    primary key (App, Type, ItemName)
);
