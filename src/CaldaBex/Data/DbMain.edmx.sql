-- CaldaBex 数据库结构（SQLite，代替 SQL Server）
-- Install.aspx 按 GO 分批执行；以 -- 开头的行跳过
-- 删除用户或主题时级联删除其所属记录；删除类别时其标签的类别置空

CREATE TABLE [TbFilter] (
    [Guid] uniqueidentifier NOT NULL,
    [Text] nvarchar NULL,
    [AddTime] datetime NOT NULL,
    [LastTime] datetime NOT NULL,
    PRIMARY KEY ([Guid])
)
GO

CREATE TABLE [TbHtmlBlock] (
    [Guid] uniqueidentifier NOT NULL,
    [Name] nvarchar NULL,
    [Code] nvarchar NULL,
    [LastPost] datetime NOT NULL,
    PRIMARY KEY ([Guid])
)
GO

CREATE TABLE [TbLevel] (
    [Guid] uniqueidentifier NOT NULL,
    [Key] nvarchar NULL,
    [Name] nvarchar NULL,
    [PointsLine] int NOT NULL,
    PRIMARY KEY ([Guid])
)
GO

CREATE TABLE [TbPage] (
    [Guid] uniqueidentifier NOT NULL,
    [Local] nvarchar NULL,
    [Title] nvarchar NULL,
    [Content] nvarchar NULL,
    [Sorting] int NOT NULL,
    [IsShow] bit NOT NULL,
    [PostTime] datetime NOT NULL,
    [LastTime] datetime NOT NULL,
    PRIMARY KEY ([Guid])
)
GO

CREATE TABLE [TbRel] (
    [Guid] uniqueidentifier NOT NULL,
    [UserGuid] uniqueidentifier NOT NULL,
    [RelUserGuid] uniqueidentifier NOT NULL,
    [AddTime] datetime NOT NULL,
    [LastTime] datetime NOT NULL,
    [IsStar] bit NOT NULL,
    PRIMARY KEY ([Guid]),
    FOREIGN KEY ([UserGuid]) REFERENCES [TbUser] ([Guid]) ON DELETE CASCADE,
    FOREIGN KEY ([RelUserGuid]) REFERENCES [TbUser] ([Guid]) ON DELETE CASCADE
)
GO

CREATE TABLE [TbSetting] (
    [CfgKey] nvarchar NOT NULL,
    [CfgValue] nvarchar NULL,
    [CfgName] nvarchar NULL,
    [CfgIntro] nvarchar NULL,
    PRIMARY KEY ([CfgKey])
)
GO

CREATE TABLE [TbSys] (
    [Ver] int NOT NULL,
    PRIMARY KEY ([Ver])
)
GO

CREATE TABLE [TbTag] (
    [Guid] uniqueidentifier NOT NULL,
    [Name] nvarchar NULL,
    [PostCount] int NOT NULL,
    [IsSys] bit NOT NULL,
    [Sorting] int NOT NULL,
    [ClassGuid] uniqueidentifier NULL,
    PRIMARY KEY ([Guid]),
    FOREIGN KEY ([ClassGuid]) REFERENCES [TbClass] ([Guid]) ON DELETE SET NULL
)
GO

CREATE TABLE [TbUser] (
    [Guid] uniqueidentifier NOT NULL,
    [Username] nvarchar NULL,
    [Password] nvarchar NULL,
    [LastTime] datetime NOT NULL,
    [LastIP] nvarchar NULL,
    [Nickname] nvarchar NULL,
    [FileFace] nvarchar NULL,
    [Email] nvarchar NULL,
    [IsVerify] bit NOT NULL,
    [IsAdmin] bit NOT NULL,
    [ApiSig] nvarchar NULL,
    [Points] int NOT NULL,
    [Golds] decimal(18,2) NOT NULL,
    [LevelKey] nvarchar NULL,
    [LevelName] nvarchar NULL,
    [IDCard] nvarchar NULL,
    [RealName] nvarchar NULL,
    [Mobile] nvarchar NULL,
    [IsAuthen] bit NOT NULL,
    [TopicCount] int NOT NULL,
    [ReplyCount] int NOT NULL,
    [FavCount] int NOT NULL,
    [PostEnableTime] datetime NOT NULL,
    PRIMARY KEY ([Guid])
)
GO

CREATE TABLE [TbFav] (
    [Guid] uniqueidentifier NOT NULL,
    [UserGuid] uniqueidentifier NOT NULL,
    [TopicGuid] uniqueidentifier NOT NULL,
    [FavTime] datetime NOT NULL,
    PRIMARY KEY ([Guid]),
    FOREIGN KEY ([TopicGuid]) REFERENCES [TbTopic] ([Guid]) ON DELETE CASCADE,
    FOREIGN KEY ([UserGuid]) REFERENCES [TbUser] ([Guid]) ON DELETE CASCADE
)
GO

CREATE TABLE [TbReview] (
    [Guid] uniqueidentifier NOT NULL,
    [TopicGuid] uniqueidentifier NOT NULL,
    [UserGuid] uniqueidentifier NOT NULL,
    [Content] nvarchar NULL,
    [PostTime] datetime NOT NULL,
    [PostIP] nvarchar NULL,
    [IsVerify] bit NOT NULL,
    PRIMARY KEY ([Guid]),
    FOREIGN KEY ([TopicGuid]) REFERENCES [TbTopic] ([Guid]) ON DELETE CASCADE,
    FOREIGN KEY ([UserGuid]) REFERENCES [TbUser] ([Guid]) ON DELETE CASCADE
)
GO

CREATE TABLE [TbTopic] (
    [Guid] uniqueidentifier NOT NULL,
    [ClassGuid] uniqueidentifier NOT NULL,
    [UserGuid] uniqueidentifier NOT NULL,
    [Topic] nvarchar NULL,
    [Content] nvarchar NULL,
    [PostTime] datetime NOT NULL,
    [PostIP] nvarchar NULL,
    [IsVerify] bit NOT NULL,
    [ReplyCount] int NOT NULL,
    [FileImage] nvarchar NULL,
    [ReplyTime] datetime NOT NULL,
    [Tags] nvarchar NULL,
    [PointsPrice] int NOT NULL,
    [GoldsPrice] decimal(18,2) NOT NULL,
    PRIMARY KEY ([Guid]),
    FOREIGN KEY ([UserGuid]) REFERENCES [TbUser] ([Guid]) ON DELETE CASCADE,
    FOREIGN KEY ([ClassGuid]) REFERENCES [TbClass] ([Guid])
)
GO

CREATE TABLE [TbBuyRecord] (
    [Guid] uniqueidentifier NOT NULL,
    [UserGuid] uniqueidentifier NOT NULL,
    [UserUsername] nvarchar NULL,
    [UserNickname] nvarchar NULL,
    [BuyTime] datetime NOT NULL,
    [Points] int NOT NULL,
    [Golds] decimal(18,2) NOT NULL,
    [TopicGuid] uniqueidentifier NOT NULL,
    PRIMARY KEY ([Guid]),
    FOREIGN KEY ([TopicGuid]) REFERENCES [TbTopic] ([Guid]) ON DELETE CASCADE,
    FOREIGN KEY ([UserGuid]) REFERENCES [TbUser] ([Guid]) ON DELETE CASCADE
)
GO

CREATE TABLE [TbRemind] (
    [Guid] uniqueidentifier NOT NULL,
    [ToUserGuid] uniqueidentifier NOT NULL,
    [PostTime] datetime NOT NULL,
    [Message] nvarchar NULL,
    [Url] nvarchar NULL,
    [IsNew] bit NOT NULL,
    PRIMARY KEY ([Guid]),
    FOREIGN KEY ([ToUserGuid]) REFERENCES [TbUser] ([Guid]) ON DELETE CASCADE
)
GO

CREATE TABLE [TbClass] (
    [Guid] uniqueidentifier NOT NULL,
    [Name] nvarchar NULL,
    [Meta] nvarchar NULL,
    [Sorting] int NOT NULL,
    [IsShow] bit NOT NULL,
    [PostCount] int NOT NULL,
    [ReplyCount] int NOT NULL,
    [TopicCount] int NOT NULL,
    [Local] nvarchar NULL,
    [PageSize] int NOT NULL,
    [LimitPoints] int NOT NULL,
    [ListViewName] nvarchar NULL,
    [InfoViewName] nvarchar NULL,
    [IsUserPost] bit NOT NULL,
    [IsPostReview] bit NOT NULL,
    PRIMARY KEY ([Guid])
)
GO
