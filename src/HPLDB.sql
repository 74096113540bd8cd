-- HPLDB: the target database of the importer.
-- Tables and columns as the importer's INSERT and SELECT statements name them; types follow
-- its SqlParameter declarations. No foreign keys: the importer writes links before and
-- without their rows, and NULL where an old code has no mapping.
-- Plain SQL that SQL Server and SQLite both accept, so the SQL Server stand-in runs it as it is.
CREATE TABLE tblHolidayMakers (
    RefNo varchar(64) NOT NULL PRIMARY KEY,
    Title varchar(50) NULL,
    FName varchar(50) NULL,
    Surname varchar(50) NULL,
    Salutation varchar(50) NULL,
    AddressL1 varchar(200) NULL,
    AddressL2 varchar(200) NULL,
    Postcode varchar(8) NULL,
    DayTel varchar(200) NULL,
    EveTel varchar(50) NULL,
    MobTel varchar(50) NULL,
    Email1 varchar(50) NULL,
    DefaultEmail varchar(50) NULL,
    Status varchar(50) NULL,
    Notes varchar(200) NULL,
    CreatedBy varchar(50) NULL,
    CreatedDate datetime NULL
)
GO
CREATE TABLE tblMaintenanceProviders (
    RefNo varchar(64) NOT NULL PRIMARY KEY,
    CompanyName varchar(50) NULL,
    ContactName varchar(50) NULL,
    CompanyAddressL1 varchar(200) NULL,
    CompanyAddressL2 varchar(200) NULL,
    Postcode varchar(8) NULL,
    ContactNumber1 varchar(50) NULL,
    ContactNumber2 varchar(50) NULL,
    MobileNumber1 varchar(50) NULL,
    Email1 varchar(50) NULL,
    DefaultEmail varchar(50) NULL,
    Status varchar(50) NULL,
    TradeSpecialty varchar(200) NULL,
    Notes varchar(200) NULL,
    BankName varchar(50) NULL,
    BankBranch varchar(64) NULL,
    BankAddressL1 varchar(200) NULL,
    BankAddressL2 varchar(200) NULL,
    BankPostCode varchar(50) NULL,
    SortCode varchar(6) NULL,
    AccountNumber varchar(50) NULL,
    AccountName varchar(50) NULL,
    CommissionRate int NULL,
    CreatedBy varchar(64) NULL,
    CreatedDate datetime NULL
)
GO
CREATE TABLE tblOwners (
    RefNo varchar(64) NOT NULL PRIMARY KEY,
    Title varchar(50) NULL,
    FName varchar(50) NULL,
    Surname varchar(50) NULL,
    Salutation varchar(50) NULL,
    AddressL1 varchar(200) NULL,
    AddressL2 varchar(200) NULL,
    Postcode varchar(8) NULL,
    MobTel varchar(50) NULL,
    ContactNumber varchar(50) NULL,
    HomePhone varchar(50) NULL,
    WorkPhone varchar(50) NULL,
    Email1 varchar(50) NULL,
    DefaultEmail varchar(50) NULL,
    Status varchar(50) NULL,
    BankName varchar(50) NULL,
    BankAddressL1 varchar(200) NULL,
    BankAddressL2 varchar(200) NULL,
    BankPostCode varchar(50) NULL,
    SortCode varchar(6) NULL,
    AccountNo varchar(50) NULL,
    AccountName varchar(50) NULL,
    FicoRef varchar(50) NULL,
    CreatedBy varchar(50) NULL,
    CreatedDate datetime NULL
)
GO
CREATE TABLE tblPropertyMaintenance (
    ID varchar(64) NOT NULL PRIMARY KEY,
    MainProvRefNo varchar(64) NULL,
    PropertyRefNo varchar(64) NULL,
    OwnerRefNo varchar(64) NULL,
    CompanyName varchar(50) NULL,
    Trade varchar(64) NULL,
    CreatedBy varchar(64) NULL,
    CreatedDate datetime NULL
)
GO
CREATE TABLE tblEnumPropertyTypes (
    Description varchar(50) NOT NULL PRIMARY KEY
)
GO
CREATE TABLE tblProperties (
    RefNo varchar(64) NOT NULL PRIMARY KEY,
    PropName varchar(50) NULL,
    Locality varchar(64) NULL,
    AddressL1 varchar(200) NULL,
    AddressL2 varchar(200) NULL,
    Town varchar(50) NULL,
    County varchar(50) NULL,
    Postcode varchar(8) NULL,
    PropertyType varchar(50) NULL,
    Sleeps int NULL,
    ShortBreaks varchar(50) NULL,
    ChangeOverDay varchar(50) NULL,
    Status varchar(50) NULL,
    Directions varchar(200) NULL,
    UtilityProvider1 varchar(50) NULL,
    UtilityProvider2 varchar(50) NULL,
    UtilityProvider3 varchar(50) NULL,
    UtilityProvider4 varchar(50) NULL,
    PriceBand varchar(50) NULL,
    Rating int NULL,
    PropClean varchar(50) NULL,
    PropCareTaker varchar(50) NULL,
    CreatedBy varchar(50) NULL,
    CreatedDate datetime NULL
)
GO
CREATE TABLE tblPropertyOwnerships (
    PropertyRefNo varchar(64) NULL,
    OwnerRefNo varchar(64) NULL,
    PercentOwn float NULL,
    CreatedBy varchar(200) NULL,
    CreatedDate datetime NULL
)
GO
CREATE TABLE tblHistories (
    PropertyRefNo varchar(64) NULL,
    OwnerRefNo varchar(64) NULL,
    HolidayMakerRefNo varchar(64) NULL,
    MaintenanceRefNo varchar(64) NULL,
    Description varchar(400) NULL,
    EventTime date NULL,
    EventType varchar(200) NULL,
    EventBy varchar(50) NULL
)
GO
CREATE TABLE tblPriceBands (
    BandID varchar(64) NOT NULL PRIMARY KEY,
    BandName varchar(64) NULL,
    CreatedBy varchar(50) NULL,
    CreatedDate date NULL
)
GO
INSERT INTO tblEnumPropertyTypes (Description) VALUES ('House'), ('Cottage'), ('Bungalow'), ('Flat'), ('Other')
GO
-- Each GetNext...ID procedure returns the next number under @Prefix (e.g. 'H2015/') in its own
-- table: the highest number after the prefix among the references that start with it, plus 1,
-- or 1 when there is none. References are a letter, a year and '/' ahead of the number, so
-- the prefix can only stand at their start.
CREATE PROCEDURE GetNextHolidayMakerID @Prefix varchar(64)
AS
SELECT COALESCE(MAX(CAST(REPLACE(RefNo, @Prefix, '') AS int)), 0) + 1 FROM tblHolidayMakers WHERE REPLACE(RefNo, @Prefix, '') <> RefNo
GO
CREATE PROCEDURE GetNextMaintenanceProviderID @Prefix varchar(64)
AS
SELECT COALESCE(MAX(CAST(REPLACE(RefNo, @Prefix, '') AS int)), 0) + 1 FROM tblMaintenanceProviders WHERE REPLACE(RefNo, @Prefix, '') <> RefNo
GO
CREATE PROCEDURE GetNextOwnerID @Prefix varchar(64)
AS
SELECT COALESCE(MAX(CAST(REPLACE(RefNo, @Prefix, '') AS int)), 0) + 1 FROM tblOwners WHERE REPLACE(RefNo, @Prefix, '') <> RefNo
GO
CREATE PROCEDURE GetNextPropertyID @Prefix varchar(64)
AS
SELECT COALESCE(MAX(CAST(REPLACE(RefNo, @Prefix, '') AS int)), 0) + 1 FROM tblProperties WHERE REPLACE(RefNo, @Prefix, '') <> RefNo
GO
