-- The database of a Sql DataProvider; SetUpSqlDataProviderType fills in its name and the
-- folder of its files, and runs each batch (GO lines end them) on the master database.
CREATE DATABASE [<database name - do not edit this text>] ON PRIMARY
( NAME = N'<database name - do not edit this text>', FILENAME = N'<database location - do not edit this text>\<database name - do not edit this text>.mdf' )
LOG ON
( NAME = N'<database name - do not edit this text>_log', FILENAME = N'<database location - do not edit this text>\<database name - do not edit this text>_log.ldf' )
GO
