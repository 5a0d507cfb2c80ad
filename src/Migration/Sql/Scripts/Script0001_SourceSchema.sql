-- The source database's schema "Octopus": the tables that SourceDataProvider and the
-- importers read. Each object is created only where it is missing, so the upgrade also
-- succeeds on a database that already holds them.
IF SCHEMA_ID(N'Octopus') IS NULL
    EXEC(N'CREATE SCHEMA [Octopus]')
GO

IF OBJECT_ID(N'[Octopus].[Feed]', N'U') IS NULL
CREATE TABLE [Octopus].[Feed] (
    [Id] int IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Feed] PRIMARY KEY,
    [Name] nvarchar(200) NOT NULL,
    [FeedUri] nvarchar(500) NOT NULL,
    [Username] nvarchar(200) NULL,
    [Password] nvarchar(500) NULL
)
GO

IF OBJECT_ID(N'[Octopus].[Environment]', N'U') IS NULL
CREATE TABLE [Octopus].[Environment] (
    [Id] int IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Environment] PRIMARY KEY,
    [Name] nvarchar(200) NOT NULL,
    [Description] nvarchar(max) NULL,
    [SortOrder] int NOT NULL
)
GO

IF OBJECT_ID(N'[Octopus].[Machine]', N'U') IS NULL
CREATE TABLE [Octopus].[Machine] (
    [Id] int IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Machine] PRIMARY KEY,
    [Name] nvarchar(200) NOT NULL,
    [TentacleEndpoint] nvarchar(500) NOT NULL,
    [Environment_Id] int NOT NULL CONSTRAINT [FK_Machine_Environment] REFERENCES [Octopus].[Environment] ([Id])
)
GO

IF OBJECT_ID(N'[Octopus].[Project]', N'U') IS NULL
CREATE TABLE [Octopus].[Project] (
    [Id] int IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Project] PRIMARY KEY,
    [Name] nvarchar(200) NOT NULL,
    [Description] nvarchar(max) NULL
)
GO

IF OBJECT_ID(N'[Octopus].[Step]', N'U') IS NULL
CREATE TABLE [Octopus].[Step] (
    [Id] int IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Step] PRIMARY KEY,
    [NuGetPackageId] nvarchar(200) NOT NULL,
    [ExecutionOrder] int NOT NULL,
    [Feed_Id] int NOT NULL CONSTRAINT [FK_Step_Feed] REFERENCES [Octopus].[Feed] ([Id]),
    [Project_Id] int NOT NULL CONSTRAINT [FK_Step_Project] REFERENCES [Octopus].[Project] ([Id])
)
GO

IF OBJECT_ID(N'[Octopus].[StepMachine]', N'U') IS NULL
CREATE TABLE [Octopus].[StepMachine] (
    [Id] int IDENTITY(1,1) NOT NULL CONSTRAINT [PK_StepMachine] PRIMARY KEY,
    [Step_Id] int NOT NULL CONSTRAINT [FK_StepMachine_Step] REFERENCES [Octopus].[Step] ([Id]),
    [Machine_Id] int NOT NULL CONSTRAINT [FK_StepMachine_Machine] REFERENCES [Octopus].[Machine] ([Id])
)
GO

IF OBJECT_ID(N'[Octopus].[Variable]', N'U') IS NULL
CREATE TABLE [Octopus].[Variable] (
    [Id] int IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Variable] PRIMARY KEY,
    [Name] nvarchar(200) NOT NULL,
    [Value] nvarchar(max) NULL,
    [Project_Id] int NOT NULL CONSTRAINT [FK_Variable_Project] REFERENCES [Octopus].[Project] ([Id]),
    [Environment_Id] int NULL CONSTRAINT [FK_Variable_Environment] REFERENCES [Octopus].[Environment] ([Id]),
    [Machine_Id] int NULL CONSTRAINT [FK_Variable_Machine] REFERENCES [Octopus].[Machine] ([Id]),
    [Step_Id] int NULL CONSTRAINT [FK_Variable_Step] REFERENCES [Octopus].[Step] ([Id])
)
GO

IF OBJECT_ID(N'[Octopus].[Release]', N'U') IS NULL
CREATE TABLE [Octopus].[Release] (
    [Id] int IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Release] PRIMARY KEY,
    [Version] nvarchar(100) NOT NULL,
    [ReleaseNotes] nvarchar(max) NULL,
    [Assembled] datetime NOT NULL,
    [Project_Id] int NOT NULL CONSTRAINT [FK_Release_Project] REFERENCES [Octopus].[Project] ([Id])
)
GO

-- A NULL Feed_Id reads as 0, and the importer skips such steps.
IF OBJECT_ID(N'[Octopus].[ReleaseStep]', N'U') IS NULL
CREATE TABLE [Octopus].[ReleaseStep] (
    [Id] int IDENTITY(1,1) NOT NULL CONSTRAINT [PK_ReleaseStep] PRIMARY KEY,
    [NuGetPackageId] nvarchar(200) NOT NULL,
    [NuGetPackageVersion] nvarchar(100) NOT NULL,
    [ExecutionOrder] int NOT NULL,
    [Feed_Id] int NULL CONSTRAINT [FK_ReleaseStep_Feed] REFERENCES [Octopus].[Feed] ([Id]),
    [Release_Id] int NOT NULL CONSTRAINT [FK_ReleaseStep_Release] REFERENCES [Octopus].[Release] ([Id])
)
GO

IF OBJECT_ID(N'[Octopus].[ReleaseStepMachine]', N'U') IS NULL
CREATE TABLE [Octopus].[ReleaseStepMachine] (
    [Id] int IDENTITY(1,1) NOT NULL CONSTRAINT [PK_ReleaseStepMachine] PRIMARY KEY,
    [ReleaseStep_Id] int NOT NULL CONSTRAINT [FK_ReleaseStepMachine_ReleaseStep] REFERENCES [Octopus].[ReleaseStep] ([Id]),
    [Machine_Id] int NOT NULL CONSTRAINT [FK_ReleaseStepMachine_Machine] REFERENCES [Octopus].[Machine] ([Id])
)
GO

IF OBJECT_ID(N'[Octopus].[ReleaseVariable]', N'U') IS NULL
CREATE TABLE [Octopus].[ReleaseVariable] (
    [Id] int IDENTITY(1,1) NOT NULL CONSTRAINT [PK_ReleaseVariable] PRIMARY KEY,
    [Name] nvarchar(200) NOT NULL,
    [Value] nvarchar(max) NULL,
    [Release_Id] int NOT NULL CONSTRAINT [FK_ReleaseVariable_Release] REFERENCES [Octopus].[Release] ([Id]),
    [Environment_Id] int NULL CONSTRAINT [FK_ReleaseVariable_Environment] REFERENCES [Octopus].[Environment] ([Id]),
    [Machine_Id] int NULL CONSTRAINT [FK_ReleaseVariable_Machine] REFERENCES [Octopus].[Machine] ([Id]),
    [ReleaseStep_Id] int NULL CONSTRAINT [FK_ReleaseVariable_ReleaseStep] REFERENCES [Octopus].[ReleaseStep] ([Id])
)
GO

IF OBJECT_ID(N'[Octopus].[Task]', N'U') IS NULL
CREATE TABLE [Octopus].[Task] (
    [Id] int IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Task] PRIMARY KEY,
    [Name] nvarchar(100) NOT NULL,
    [Description] nvarchar(max) NOT NULL,
    [Arguments] nvarchar(max) NULL,
    [QueueTime] datetime NOT NULL,
    [LastUpdatedTime] datetime NULL,
    [CompletedTime] datetime NULL,
    [State] nvarchar(50) NOT NULL,
    [ErrorMessage] nvarchar(max) NULL,
    [Output] nvarchar(max) NULL,
    [ProcessorId] uniqueidentifier NOT NULL
)
GO

-- A NULL Task_Id reads as 0: a deployment with no task.
IF OBJECT_ID(N'[Octopus].[Deployment]', N'U') IS NULL
CREATE TABLE [Octopus].[Deployment] (
    [Id] int IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Deployment] PRIMARY KEY,
    [Released] datetime NOT NULL,
    [ForceRedeployment] bit NOT NULL,
    [Environment_Id] int NOT NULL CONSTRAINT [FK_Deployment_Environment] REFERENCES [Octopus].[Environment] ([Id]),
    [Release_Id] int NOT NULL CONSTRAINT [FK_Deployment_Release] REFERENCES [Octopus].[Release] ([Id]),
    [Task_Id] int NULL CONSTRAINT [FK_Deployment_Task] REFERENCES [Octopus].[Task] ([Id])
)
GO
