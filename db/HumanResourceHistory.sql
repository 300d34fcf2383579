-- History database: the migrated rows of the HR database, each tagged with its MigrationID, and the
-- procedures that migrate and delete them. T-SQL for SQL Server; GO lines split batches, as for sqlcmd.

CREATE TABLE HR_WorkCheck(
    MigrationID bigint,
    ID bigint,
    AuditID bigint,
    UserID bigint,
    Term datetime,
    aType nvarchar(50),
    Amount decimal(18,2),
    atypecode varchar(20),
    Remark nvarchar(200)
)
CREATE TABLE HR_SalaryMonthAdditional(
    MigrationID bigint,
    ID bigint,
    UserID bigint,
    SalaryMonth varchar(10),
    PayMonth varchar(10),
    AdditionalSetID bigint,
    AdditionalValue money
)
GO

-- 考勤数据迁移: 主库@SDBName中@MigrationDate之前的考勤移入历史库,迁移记录置为迁移成功
CREATE PROCEDURE HR_WorkCheck_Migration
    @MigrationID bigint,
    @MigrationDate varchar(20),
    @SDBName varchar(200),
    @UserID bigint
AS
DECLARE @Sql nvarchar(4000)
SET @Sql=N'INSERT INTO HR_WorkCheck(MigrationID,ID,AuditID,UserID,Term,aType,Amount,atypecode,Remark)
SELECT @MigrationID,ID,AuditID,UserID,Term,aType,Amount,atypecode,Remark FROM '+@SDBName+N'..HR_WorkCheck WHERE Term<@MigrationDate
DELETE FROM '+@SDBName+N'..HR_WorkCheck WHERE Term<@MigrationDate
UPDATE '+@SDBName+N'..HR_MigrationDataDetail SET Sattus=2 WHERE ID=@MigrationID'
EXEC sp_executesql @Sql,N'@MigrationID bigint,@MigrationDate varchar(20)',@MigrationID=@MigrationID,@MigrationDate=@MigrationDate
GO

-- 薪资数据迁移: 主库@SDBName中@MigrationDate之前薪资月份的填报数据移入历史库,迁移记录置为迁移成功
CREATE PROCEDURE HR_Salary_Migration
    @MigrationID bigint,
    @MigrationDate varchar(20),
    @SDBName varchar(200),
    @UserID bigint
AS
DECLARE @Sql nvarchar(4000)
SET @Sql=N'INSERT INTO HR_SalaryMonthAdditional(MigrationID,ID,UserID,SalaryMonth,PayMonth,AdditionalSetID,AdditionalValue)
SELECT @MigrationID,ID,UserID,SalaryMonth,PayMonth,AdditionalSetID,AdditionalValue FROM '+@SDBName+N'..HR_SalaryMonthAdditional WHERE SalaryMonth+''-01''<@MigrationDate
DELETE FROM '+@SDBName+N'..HR_SalaryMonthAdditional WHERE SalaryMonth+''-01''<@MigrationDate
UPDATE '+@SDBName+N'..HR_MigrationDataDetail SET Sattus=2 WHERE ID=@MigrationID'
EXEC sp_executesql @Sql,N'@MigrationID bigint,@MigrationDate varchar(20)',@MigrationID=@MigrationID,@MigrationDate=@MigrationDate
GO

-- 迁移数据删除: @TypeID 1考勤 2薪资
CREATE PROCEDURE HR_Migration_Del
    @MigrationID bigint,
    @MigrationDate varchar(20),
    @TypeID varchar(20),
    @UserID bigint
AS
IF @TypeID='1'
    DELETE FROM HR_WorkCheck WHERE MigrationID=@MigrationID
IF @TypeID='2'
    DELETE FROM HR_SalaryMonthAdditional WHERE MigrationID=@MigrationID
GO
