-- The tables of a Sql DataProvider, in the database DataProviderHeader.sql makes.
USE [<database name - do not edit this text>]
GO
CREATE TABLE [dbo].[item] (
    [collection] [nvarchar](255) NOT NULL,
    [externalid] [nvarchar](255) NOT NULL,
    [data] [nvarchar](max) NULL,
    CONSTRAINT [PK_item] PRIMARY KEY ([collection], [externalid])
)
GO
