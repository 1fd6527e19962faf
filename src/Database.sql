-- Database.sdf の作成スクリプト（SQL Server Compact 3.5）。文は GO の行で区切る。
CREATE TABLE [Workers] (
    [ID] int NOT NULL PRIMARY KEY,
    [Name] nvarchar(100),
    [Enable] bit NOT NULL,
    [Jikyu] int NOT NULL,
    [Color] int NOT NULL,
    [Age] int NOT NULL,
    [ImagePath] nvarchar(260),
    [OrderNum] int
)
GO
CREATE TABLE [Shifts] (
    [ID] int NOT NULL PRIMARY KEY,
    [Date] datetime NOT NULL,
    [Start] int NOT NULL,
    [Len] int NOT NULL,
    [Row] int NOT NULL,
    [WorkerID] int,
    [Cost] int NOT NULL
)
GO
CREATE TABLE [Users] (
    [ID] int NOT NULL PRIMARY KEY,
    [Name] nvarchar(100),
    [Password] nvarchar(100)
)
GO
CREATE TABLE [Sequence] (
    [ID] int NOT NULL PRIMARY KEY,
    [Value] int NOT NULL
)
GO
CREATE TABLE [System_env] (
    [ID] int NOT NULL PRIMARY KEY,
    [Hyojyuntanka] int NOT NULL,
    [Shinyawarimashi] int NOT NULL,
    [Shimebi] int NOT NULL,
    [Soucho] bit NOT NULL,
    [SouchoStart] int,
    [SouchoEnd] int,
    [SouchoRitsu] int,
    [SouchoGaku] int,
    [ImagePath] nvarchar(260),
    [MaxRow] int NOT NULL,
    [FirstExecute] datetime,
    [FirstHash] nvarchar(100),
    [Serial] nvarchar(100),
    [SerialHash] nvarchar(100)
)
GO
CREATE TABLE [Holiday] (
    [Date] datetime NOT NULL,
    [Desc] nvarchar(100),
    [Event] bit NOT NULL,
    CONSTRAINT [PK_Holiday] PRIMARY KEY ([Date], [Event])
)
GO
-- 標準単価 800円、深夜割増 25%、締日 31（月末）、１日の行数 5（週１ページで印刷できる行数）
INSERT INTO [System_env] ([ID], [Hyojyuntanka], [Shinyawarimashi], [Shimebi], [Soucho], [MaxRow]) VALUES (1, 800, 25, 31, 0, 5)
GO
-- シーケンス 0:ユーザID 1:シフトID（0 は「なし」なので 1 から）
INSERT INTO [Sequence] ([ID], [Value]) VALUES (0, 1)
GO
INSERT INTO [Sequence] ([ID], [Value]) VALUES (1, 1)
GO
