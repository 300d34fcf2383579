-- HR database: the tables that HumanResourceLib reads and writes, and the stored procedures it calls.
-- T-SQL for SQL Server; GO lines split batches, as for sqlcmd.

-- 系统
CREATE TABLE System_Department(
    DepartmentID bigint IDENTITY(1,1) PRIMARY KEY,
    DepartmentName nvarchar(100),
    AncestorName nvarchar(500),
    OrderStr varchar(100),
    OrderID int
)
CREATE TABLE System_Users(
    UserID bigint IDENTITY(1,1) PRIMARY KEY,
    UserName nvarchar(50),
    DepartmentID bigint,
    Workdate datetime,
    Business varchar(20),
    Post varchar(20),
    PostTitle nvarchar(50),
    CertificateName nvarchar(50),
    OAID varchar(20)
)
CREATE TABLE System_UserDepartmentRight(
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    UserID bigint,
    DepartmentID bigint
)
CREATE TABLE System_ParamValue(
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    ParamTypeID varchar(20),
    ParamValue varchar(20),
    ParamValueName nvarchar(200),
    OrderID int
)
CREATE TABLE System_OperationLog(
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    UserID bigint,
    Summary nvarchar(2000),
    OperatorDate datetime,
    IP varchar(50)
)
CREATE TABLE System_EHR_OperationLog(
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    UserID bigint,
    Summary nvarchar(4000),
    CreateTime datetime,
    TypeID varchar(50),
    IP varchar(50),
    BusinessID varchar(50),
    TypeIDName nvarchar(50)
)
CREATE TABLE System_RemindSet(
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    RemindName nvarchar(100),
    CreateUserID bigint,
    CreateTime datetime,
    UpdateUserID bigint,
    UpdateTime datetime
)
CREATE TABLE System_RemindUser_Number(
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    RemindSetID bigint,
    UserID bigint,
    IsRemind int
)

-- 新闻
CREATE TABLE WEB_ResourceKind(
    KindId varchar(50) PRIMARY KEY,
    Parent varchar(50),
    KindName nvarchar(100)
)
CREATE TABLE WEB_Resource(
    ResourceId bigint IDENTITY(1,1) PRIMARY KEY,
    KindId varchar(50),
    Title nvarchar(200),
    URL varchar(500),
    CreateDate datetime,
    PublicDate datetime,
    TopPoint int,
    OrderID int
)

-- 指标填报
CREATE TABLE HR_AssessTarget_Library(
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    TargetName nvarchar(100)
)
CREATE TABLE HR_AssessTargetValue(
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    UserID bigint,
    Kind int,
    Year int,
    Quarter int,
    CreateTime datetime,
    CreateUserID bigint,
    UpdateTime datetime,
    UpdateUserId bigint
)
CREATE TABLE HR_AssessTargetValue_Detail(
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    ValueID bigint,
    TargetID bigint,
    FillInfo nvarchar(200),
    CreateTime datetime,
    CreateUserID bigint,
    UpdateTime datetime,
    UpdateUserID bigint
)
CREATE TABLE HR_AssessTargetValue_Detaillog(
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    ValueID bigint,
    TargetID bigint,
    OldFillInfo nvarchar(200),
    NewFillInfo nvarchar(200),
    CreateTime datetime,
    CreateUserID bigint
)

-- 数据迁移
CREATE TABLE HR_MigrationDataDetail(
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    TypeID int,
    MigrationDate datetime,
    Sattus int,
    CreateUserID bigint,
    CreateTime datetime DEFAULT(GETDATE()),
    UpdateUserID bigint,
    UpdateTime datetime,
    DeleteUserID bigint
)

-- 考勤审核
CREATE TABLE HR_WorkClass(
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    AuditID bigint,
    UserID bigint,
    Term datetime,
    IS_Plan int,
    aShift nvarchar(50),
    ashiftcode varchar(20),
    Remark nvarchar(200)
)
CREATE TABLE HR_WorkCheck(
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    AuditID bigint,
    UserID bigint,
    Term datetime,
    aType nvarchar(50),
    Amount decimal(18,2),
    atypecode varchar(20),
    Remark nvarchar(200)
)
CREATE TABLE HR_WorkCheckTotal(
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    AuditID bigint,
    UserID bigint,
    Term datetime,
    Objname nvarchar(50),
    objcode varchar(20),
    xvalue decimal(18,2)
)
CREATE TABLE HR_WorkCheckAuditLog(
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    AuditID bigint,
    Summary nvarchar(2000),
    Code int,
    CreateUserID bigint,
    CreateTime datetime
)

-- 薪酬填报项目
CREATE TABLE HR_SalaryMonthAdditionalSet(
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    AdditionalSetName nvarchar(100),
    OrderID int,
    IsDel int DEFAULT 0,
    CreateUserID bigint,
    CreateDate datetime
)
CREATE TABLE HR_SalaryMonthAdditional(
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    UserID bigint,
    SalaryMonth varchar(10),
    PayMonth varchar(10),
    AdditionalSetID bigint,
    AdditionalValue money
)

-- 总体成本
CREATE TABLE HR_SalaryOverallCost(
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    OverallCostName nvarchar(200),
    OrderID int,
    Status int
)
CREATE TABLE HR_SalaryUserOverallCost(
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    OverallCostID bigint,
    UserID bigint
)
CREATE TABLE HR_SalaryTotalOverallCost(
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    DepartmentID bigint,
    StartDate datetime,
    IsMax int,
    CreateTime datetime,
    CreateUserID bigint,
    UpdateTime datetime,
    UpdateUserId bigint
)
CREATE TABLE HR_SalaryOverallCostLog(
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    BusinessID bigint,
    Summary nvarchar(2000),
    UserID bigint,
    OperatorDate datetime
)

-- 薪资项目、公司账套与金蝶凭证
CREATE TABLE HR_SalaryWell(
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    WellName nvarchar(100),
    OrderID int
)
CREATE TABLE HR_CompanyAccount(
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    DepartmentID bigint,
    SalaryMonth varchar(10),
    PayMonth varchar(10),
    PayCounts int
)
CREATE TABLE HR_CompanyAccountWell(
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    CAID bigint,
    WellID bigint,
    Amount money
)
CREATE TABLE HR_SalaryAccountSet(
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    AccountName nvarchar(100),
    WellID bigint
)
CREATE TABLE BCRM_Salary_Voucher_JD(
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    CAID bigint,
    DepartmentID bigint,
    PayMonth varchar(10),
    Status int,
    CreateUserID bigint,
    CreateTime datetime
)
CREATE TABLE BCRM_Salary_VoucherDetail_JD(
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    SalaryVoucherID bigint,
    AccountID bigint,
    Amount money
)

-- 薪资批量调整
CREATE TABLE HR_SalaryUserWellFillTemp(
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    GUID varchar(50),
    UserID bigint,
    UserName nvarchar(50),
    Departmentname nvarchar(100),
    PostTitle nvarchar(50),
    Remark nvarchar(200),
    CertificateName nvarchar(50),
    SocialPayDepartName nvarchar(100),
    FundPayDepartName nvarchar(100),
    WellID bigint,
    WellValue money,
    CreateUserID bigint,
    CreateDate datetime
)
CREATE TABLE HR_SalaryUserWellFill(
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    TaskID bigint,
    GUID varchar(50),
    UserID bigint,
    UserName nvarchar(50),
    Departmentname nvarchar(100),
    PostTitle nvarchar(50),
    Remark nvarchar(200),
    CertificateName nvarchar(50),
    SocialPayDepartName nvarchar(100),
    FundPayDepartName nvarchar(100),
    WellID bigint,
    WellValue money,
    CreateUserID bigint,
    CreateDate datetime
)
GO

CREATE PROCEDURE HR_UserCareRemind_Query
    @RemindName nvarchar(100)='',
    @UserID bigint
AS
SELECT A.* FROM System_RemindSet A WITH(NOLOCK)
WHERE A.RemindName LIKE '%'+@RemindName+'%'
ORDER BY A.ID
GO

CREATE PROCEDURE HR_UserRemind_Query
    @UserID bigint
AS
SELECT A.*,B.RemindName FROM System_RemindUser_Number A WITH(NOLOCK)
INNER JOIN System_RemindSet B WITH(NOLOCK) ON A.RemindSetID=B.ID
WHERE A.UserID=@UserID AND ISNULL(A.IsRemind,0)=0
ORDER BY A.ID
GO

CREATE PROCEDURE HR_SalaryVoucher_Query
    @PayMonth varchar(10)='',
    @UserID bigint
AS
SELECT A.*,B.SalaryMonth,C.DepartmentName FROM BCRM_Salary_Voucher_JD A WITH(NOLOCK)
INNER JOIN System_UserDepartmentRight R WITH(NOLOCK) ON R.DepartmentID=A.DepartmentID AND R.UserID=@UserID
LEFT JOIN HR_CompanyAccount B WITH(NOLOCK) ON A.CAID=B.ID
LEFT JOIN System_Department C WITH(NOLOCK) ON A.DepartmentID=C.DepartmentID
WHERE @PayMonth='' OR A.PayMonth=@PayMonth
ORDER BY A.ID
GO

CREATE PROCEDURE HR_SalaryVoucher_SalaryQuery
    @CAIDS varchar(2000),
    @UserID bigint
AS
SELECT S.ID AS AccountID,S.AccountName,SUM(W.Amount) AS Amount FROM HR_SalaryAccountSet S WITH(NOLOCK)
INNER JOIN HR_CompanyAccountWell W WITH(NOLOCK) ON W.WellID=S.WellID
WHERE ','+@CAIDS+',' LIKE '%,'+CONVERT(VARCHAR(20),W.CAID)+',%'
GROUP BY S.ID,S.AccountName
ORDER BY S.ID
GO

CREATE PROCEDURE HR_SalaryVoucher_Add
    @CAIDS varchar(2000),
    @UserID bigint
AS
DECLARE @LastID bigint
SELECT @LastID=ISNULL(MAX(ID),0) FROM BCRM_Salary_Voucher_JD
INSERT INTO BCRM_Salary_Voucher_JD(CAID,DepartmentID,PayMonth,Status,CreateUserID,CreateTime)
SELECT ID,DepartmentID,PayMonth,0,@UserID,GETDATE() FROM HR_CompanyAccount
WHERE ','+@CAIDS+',' LIKE '%,'+CONVERT(VARCHAR(20),ID)+',%'
INSERT INTO BCRM_Salary_VoucherDetail_JD(SalaryVoucherID,AccountID,Amount)
SELECT V.ID,S.ID,SUM(W.Amount) FROM BCRM_Salary_Voucher_JD V
INNER JOIN HR_CompanyAccountWell W ON W.CAID=V.CAID
INNER JOIN HR_SalaryAccountSet S ON S.WellID=W.WellID
WHERE V.ID>@LastID
GROUP BY V.ID,S.ID
GO

CREATE PROCEDURE HR_SalaryUserWellAdjustResult_Save
    @UserID bigint,
    @TaskID varchar(50),
    @GUID varchar(50)
AS
INSERT INTO HR_SalaryUserWellFill(TaskID,GUID,UserID,UserName,Departmentname,PostTitle,Remark,CertificateName,SocialPayDepartName,FundPayDepartName,WellID,WellValue,CreateUserID,CreateDate)
SELECT @TaskID,GUID,UserID,UserName,Departmentname,PostTitle,Remark,CertificateName,SocialPayDepartName,FundPayDepartName,WellID,WellValue,@UserID,GETDATE()
FROM HR_SalaryUserWellFillTemp WHERE GUID=@GUID
DELETE FROM HR_SalaryUserWellFillTemp WHERE GUID=@GUID
SELECT A.*,B.WellName FROM HR_SalaryUserWellFill A WITH(NOLOCK)
LEFT JOIN HR_SalaryWell B WITH(NOLOCK) ON A.WellID=B.ID
WHERE A.TaskID=@TaskID
ORDER BY A.ID
GO
