-- SQLite schema of the ERespondentN database; a new database is created from it.

CREATE TABLE [DirEnt] (
    [IdEnt] INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    [CodeEnt] nvarchar,
    [NameEnt] nvarchar,
    [OKPO] nvarchar,
    [UNP] nvarchar
);

CREATE TABLE [DirUnit] (
    [IdUnit] INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    [CodeUnit] nvarchar,
    [NameUnit] nvarchar
);

CREATE TABLE [DirProduct] (
    [IdProduct] INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    [CodeProduct] nvarchar,
    [NameProduct] nvarchar,
    [IsFuel] bit NOT NULL,
    [IsHeat] bit NOT NULL,
    [IsElectro] bit NOT NULL,
    [IdUnit] int NOT NULL,
    [DateStart] datetime,
    [DateEnd] datetime,
    CONSTRAINT [FK_DirUnitDirProduct] FOREIGN KEY ([IdUnit]) REFERENCES [DirUnit] ([IdUnit])
);

CREATE TABLE [Report] (
    [IdReport] INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    [IdEnt] int NOT NULL,
    [Year] smallint NOT NULL,
    [Quarter] smallint NOT NULL,
    [IsYearReport] bit NOT NULL,
    CONSTRAINT [FK_DirEntReport] FOREIGN KEY ([IdEnt]) REFERENCES [DirEnt] ([IdEnt])
);

CREATE TABLE [ReportVersion] (
    [IdReportVersion] INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    [IdReport] int NOT NULL,
    [DateCreation] datetime NOT NULL,
    [DateEdit] datetime NOT NULL,
    [IsVerified] bit NOT NULL,
    [IsApproved] bit NOT NULL,
    [DateApproval] datetime,
    [CommentFIO] nvarchar,
    [CommentPhoneNumber] nvarchar,
    [CommentEmail] nvarchar,
    [IsReadonly] bit NOT NULL,
    CONSTRAINT [FK_ReportReportVersion] FOREIGN KEY ([IdReport]) REFERENCES [Report] ([IdReport])
);

CREATE TABLE [Ticket] (
    [IdTicket] INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    [IdReportVersion] int NOT NULL,
    [DateProcessing] datetime NOT NULL,
    [IsSuccess] bit NOT NULL,
    [Details] nvarchar,
    CONSTRAINT [FK_ReportVersionTicket] FOREIGN KEY ([IdReportVersion]) REFERENCES [ReportVersion] ([IdReportVersion])
);

CREATE TABLE [Sections] (
    [IdSection] INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    [IdReportVersion] int NOT NULL,
    [IdProduct] int NOT NULL,
    [Oked] nvarchar,
    [SectionNumber] int NOT NULL,
    [Produced] decimal(18,4) NOT NULL,
    [ConsumedQuota] decimal(18,4) NOT NULL,
    [ConsumedFact] decimal(18,4) NOT NULL,
    [ConsumedTotalQuota] decimal(18,4) NOT NULL,
    [ConsumedTotalFact] decimal(18,4) NOT NULL,
    [Comment] nvarchar,
    [SortIndex] int,
    CONSTRAINT [FK_ReportVersionSections] FOREIGN KEY ([IdReportVersion]) REFERENCES [ReportVersion] ([IdReportVersion]),
    CONSTRAINT [FK_DirProductSections] FOREIGN KEY ([IdProduct]) REFERENCES [DirProduct] ([IdProduct])
);

CREATE TABLE [DatabaseInfo] (
    [IdDatabaseInfo] INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    [Version] nvarchar NOT NULL,
    [Reserved] nvarchar
);

CREATE INDEX [IX_FK_DirEntReport] ON [Report] ([IdEnt]);
CREATE INDEX [IX_FK_ReportReportVersion] ON [ReportVersion] ([IdReport]);
CREATE INDEX [IX_FK_ReportVersionTicket] ON [Ticket] ([IdReportVersion]);
CREATE INDEX [IX_FK_ReportVersionSections] ON [Sections] ([IdReportVersion]);
CREATE INDEX [IX_FK_DirProductSections] ON [Sections] ([IdProduct]);
CREATE INDEX [IX_FK_DirUnitDirProduct] ON [DirProduct] ([IdUnit]);

INSERT INTO [DatabaseInfo] ([Version]) VALUES ('1');
