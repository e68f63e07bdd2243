-- The tracker database: schemas, tables, stored procedures and seed rows, in GO-separated batches.
CREATE SCHEMA accounts
GO
CREATE SCHEMA location
GO
CREATE SCHEMA task
GO

CREATE TABLE [accounts].[user] (
    userId int IDENTITY(1,1) PRIMARY KEY,
    firstName nvarchar(50) NOT NULL,
    lastName nvarchar(50) NOT NULL,
    email nvarchar(100) NOT NULL,
    phoneNumber nvarchar(50) NOT NULL,
    userName nvarchar(50) NOT NULL,
    salt nvarchar(50) NOT NULL,
    hashedPassword nvarchar(100) NOT NULL,
    employeeCode nvarchar(50) NOT NULL,
    userStatusId int NOT NULL
)
GO
CREATE TABLE [accounts].[user_device] (
    userId int NOT NULL,
    deviceId nvarchar(100) NOT NULL,
    lastLoggedInAt datetime NULL,
    lastypdatedAt datetime NULL,
    PRIMARY KEY (userId, deviceId)
)
GO
CREATE TABLE [accounts].[roles] (
    roleId int PRIMARY KEY,
    roleName nvarchar(50) NOT NULL
)
GO
CREATE TABLE [accounts].[user_role] (
    userId int NOT NULL,
    roleId int NOT NULL,
    PRIMARY KEY (userId, roleId)
)
GO

CREATE TABLE [location].[address] (
    addressId int IDENTITY(1,1) PRIMARY KEY,
    addressName nvarchar(100) NOT NULL,
    addressLine1 nvarchar(200) NOT NULL,
    addressLine2 nvarchar(200) NOT NULL,
    district nvarchar(50) NOT NULL,
    city nvarchar(50) NOT NULL,
    provience nvarchar(50) NOT NULL
)
GO
CREATE TABLE [location].[chainStore] (
    chainStoreId int PRIMARY KEY,
    chainStoreName nvarchar(100) NOT NULL
)
GO
CREATE TABLE [location].[store] (
    storeId int IDENTITY(1,1) PRIMARY KEY,
    storeName nvarchar(100) NOT NULL,
    addressId int NOT NULL,
    storeCoordinate geography NOT NULL,
    phoneNumber nvarchar(50) NOT NULL,
    statusLevel int NOT NULL,
    chainStoreId int NOT NULL,
    storeManagerId int NOT NULL,
    importanceLevel smallint NOT NULL,
    alias nvarchar(100) NOT NULL,
    storeCode nvarchar(50) NOT NULL
)
GO
CREATE TABLE [location].[checkIn] (
    checkInId int IDENTITY(1,1) PRIMARY KEY,
    userId int NOT NULL,
    createdAt datetime NOT NULL,
    checkInCoordinate geography NOT NULL,
    checkInType int NOT NULL,
    taskId int NOT NULL,
    notes nvarchar(500) NOT NULL,
    checkedOutAt datetime NULL,
    storeId int NULL,
    storeName nvarchar(100) NOT NULL
)
GO
CREATE TABLE [location].[photo] (
    photoId int IDENTITY(1,1) PRIMARY KEY,
    storeId int NOT NULL,
    userId int NOT NULL,
    userPhotoId int NOT NULL,
    createdAt datetime NOT NULL,
    photoCoordinate geography NOT NULL
)
GO
CREATE TABLE [location].[issues] (
    issueId int IDENTITY(1,1) PRIMARY KEY,
    issueTypeId int NOT NULL,
    userId int NOT NULL,
    storeId int NULL,
    taskId int NULL,
    storeName nvarchar(100) NULL,
    coordinate geography NOT NULL,
    createdAt datetime NOT NULL
)
GO

CREATE TABLE [task].[userTask] (
    userTaskId int IDENTITY(1,1) PRIMARY KEY,
    userId int NOT NULL,
    storeId int NOT NULL,
    userTaskDescription nvarchar(500) NOT NULL
)
GO

-- Seed rows: the roles carry the numbers of the Role enum, and chain store 1 is a new store's default.
INSERT INTO [accounts].[roles] (roleId, roleName) VALUES (1, N'Admin');
INSERT INTO [accounts].[roles] (roleId, roleName) VALUES (2, N'StoreManager');
INSERT INTO [accounts].[roles] (roleId, roleName) VALUES (3, N'StoreStuff');
INSERT INTO [location].[chainStore] (chainStoreId, chainStoreName) VALUES (1, N'其他');
GO

-- accounts

CREATE PROCEDURE [accounts].[user#fetch]
AS
BEGIN
    SELECT * FROM [accounts].[user] ORDER BY userId;
END
GO
CREATE PROCEDURE [accounts].[user#insert]
    @firstName nvarchar(50), @lastName nvarchar(50), @email nvarchar(100), @phoneNumber nvarchar(50),
    @userName nvarchar(50), @hashedPassword nvarchar(100), @salt nvarchar(50), @userStatusId int,
    @employeeCode nvarchar(50)
AS
BEGIN
    INSERT INTO [accounts].[user] (firstName, lastName, email, phoneNumber, userName, salt, hashedPassword, employeeCode, userStatusId)
    VALUES (@firstName, @lastName, @email, @phoneNumber, @userName, @salt, @hashedPassword, @employeeCode, @userStatusId);
    SELECT SCOPE_IDENTITY() AS userId;
END
GO
CREATE PROCEDURE [accounts].[user#update]
    @userId int, @firstName nvarchar(50), @lastName nvarchar(50), @email nvarchar(100), @phoneNumber nvarchar(50),
    @userName nvarchar(50), @userStatusId int, @employeeCode nvarchar(50)
AS
BEGIN
    UPDATE [accounts].[user]
    SET firstName = @firstName, lastName = @lastName, email = @email, phoneNumber = @phoneNumber,
        userName = @userName, userStatusId = @userStatusId, employeeCode = @employeeCode
    WHERE userId = @userId;
END
GO
-- Soft delete: the account stays and becomes Inactive (UserStatusLevel 2).
CREATE PROCEDURE [accounts].[user#delete]
    @userId int
AS
BEGIN
    UPDATE [accounts].[user] SET userStatusId = 2 WHERE userId = @userId;
END
GO
-- User names that start with the text, in name order, so that an exact name comes first.
CREATE PROCEDURE [accounts].[user#fetchByUserName]
    @userName nvarchar(50)
AS
BEGIN
    SELECT * FROM [accounts].[user] WHERE userName LIKE @userName + N'%' ORDER BY userName;
END
GO
CREATE PROCEDURE [accounts].[user#fetchByFullName]
    @fullName nvarchar(100)
AS
BEGIN
    SELECT * FROM [accounts].[user] WHERE lastName + firstName LIKE N'%' + @fullName + N'%' ORDER BY userId;
END
GO
-- Links the device to the user, or refreshes the times of an existing link; returns the number of
-- links the user now has to that device (0 when no user has that name).
CREATE PROCEDURE [accounts].[user#bindDevice]
    @userName nvarchar(50), @deviceId nvarchar(100)
AS
BEGIN
    UPDATE [accounts].[user_device] SET lastLoggedInAt = GETDATE(), lastypdatedAt = GETDATE()
    WHERE deviceId = @deviceId AND userId IN (SELECT userId FROM [accounts].[user] WHERE userName = @userName);
    INSERT INTO [accounts].[user_device] (userId, deviceId, lastLoggedInAt, lastypdatedAt)
    SELECT usr.userId, @deviceId, GETDATE(), GETDATE() FROM [accounts].[user] usr
    WHERE usr.userName = @userName
      AND NOT EXISTS (SELECT 1 FROM [accounts].[user_device] ud WHERE ud.userId = usr.userId AND ud.deviceId = @deviceId);
    SELECT COUNT(*) AS links FROM [accounts].[user_device] ud JOIN [accounts].[user] usr ON usr.userId = ud.userId
    WHERE usr.userName = @userName AND ud.deviceId = @deviceId;
END
GO
CREATE PROCEDURE [accounts].[user#unbindDevice]
    @userName nvarchar(50), @deviceId nvarchar(100)
AS
BEGIN
    DELETE FROM [accounts].[user_device]
    WHERE deviceId = @deviceId AND userId IN (SELECT userId FROM [accounts].[user] WHERE userName = @userName);
END
GO

-- location

CREATE PROCEDURE [location].[address#insert]
    @addressName nvarchar(100), @addressLine1 nvarchar(200), @addressLine2 nvarchar(200),
    @city nvarchar(50), @district nvarchar(50), @provience nvarchar(50)
AS
BEGIN
    INSERT INTO [location].[address] (addressName, addressLine1, addressLine2, district, city, provience)
    VALUES (@addressName, @addressLine1, @addressLine2, @district, @city, @provience);
    SELECT SCOPE_IDENTITY() AS addressId;
END
GO
CREATE PROCEDURE [location].[address#update]
    @addressId int, @addressName nvarchar(100), @addressLine1 nvarchar(200), @addressLine2 nvarchar(200),
    @city nvarchar(50), @district nvarchar(50), @provience nvarchar(50)
AS
BEGIN
    UPDATE [location].[address]
    SET addressName = @addressName, addressLine1 = @addressLine1, addressLine2 = @addressLine2,
        district = @district, city = @city, provience = @provience
    WHERE addressId = @addressId;
END
GO
CREATE PROCEDURE [location].[address#fetch]
    @addressId int
AS
BEGIN
    SELECT * FROM [location].[address] WHERE addressId = @addressId;
END
GO
-- All stores, or the one with the given id.
CREATE PROCEDURE [location].[store#fetch]
    @storeId int = NULL
AS
BEGIN
    SELECT * FROM [location].[store] WHERE @storeId IS NULL OR storeId = @storeId ORDER BY storeId;
END
GO
CREATE PROCEDURE [location].[store#insert]
    @storeName nvarchar(100), @addressId int, @statusLevel int, @latitude float, @longitude float,
    @phoneNumber nvarchar(50), @chainStoreId int, @managerId int, @importanceLevel smallint,
    @alias nvarchar(100), @storeCode nvarchar(50)
AS
BEGIN
    INSERT INTO [location].[store] (storeName, addressId, storeCoordinate, phoneNumber, statusLevel, chainStoreId,
        storeManagerId, importanceLevel, alias, storeCode)
    VALUES (@storeName, @addressId, geography::Point(@latitude, @longitude, 4326), @phoneNumber, @statusLevel,
        @chainStoreId, @managerId, @importanceLevel, @alias, @storeCode);
    SELECT SCOPE_IDENTITY() AS storeId;
END
GO
CREATE PROCEDURE [location].[store#update]
    @storeId int, @storeName nvarchar(100), @addressId int, @statusLevel int, @latitude float, @longitude float,
    @phoneNumber nvarchar(50), @chainStoreId int, @managerId int, @importanceLevel smallint,
    @alias nvarchar(100), @storeCode nvarchar(50)
AS
BEGIN
    UPDATE [location].[store]
    SET storeName = @storeName, addressId = @addressId, storeCoordinate = geography::Point(@latitude, @longitude, 4326),
        phoneNumber = @phoneNumber, statusLevel = @statusLevel, chainStoreId = @chainStoreId,
        storeManagerId = @managerId, importanceLevel = @importanceLevel, alias = @alias, storeCode = @storeCode
    WHERE storeId = @storeId;
END
GO
CREATE PROCEDURE [location].[checkIn#insert]
    @userId int, @createdAt datetime, @latitude float, @longitude float, @checkInType int, @taskId int,
    @Notes nvarchar(500) = N'', @checkedOutAt datetime = NULL, @storeId int = NULL, @storeName nvarchar(100) = N''
AS
BEGIN
    INSERT INTO [location].[checkIn] (userId, createdAt, checkInCoordinate, checkInType, taskId, notes, checkedOutAt,
        storeId, storeName)
    VALUES (@userId, @createdAt, geography::Point(@latitude, @longitude, 4326), @checkInType, @taskId, @Notes,
        @checkedOutAt, @storeId, @storeName);
    SELECT SCOPE_IDENTITY() AS checkInId;
END
GO
CREATE PROCEDURE [location].[checkIn#update]
    @checkInId int, @userId int, @createdAt datetime, @latitude float, @longitude float, @taskId int,
    @Notes nvarchar(500) = N'', @checkedOutAt datetime = NULL, @storeId int = NULL, @storeName nvarchar(100) = N''
AS
BEGIN
    UPDATE [location].[checkIn]
    SET userId = @userId, createdAt = @createdAt, checkInCoordinate = geography::Point(@latitude, @longitude, 4326),
        taskId = @taskId, notes = @Notes, checkedOutAt = @checkedOutAt, storeId = @storeId, storeName = @storeName
    WHERE checkInId = @checkInId;
END
GO
CREATE PROCEDURE [location].[checkIn#FetchByDate]
    @fromDate datetime, @endDate datetime
AS
BEGIN
    SELECT * FROM [location].[checkIn] WHERE createdAt BETWEEN @fromDate AND @endDate ORDER BY createdAt;
END
GO
CREATE PROCEDURE [location].[checkIn#FetchByUserId]
    @userId int, @fromDate datetime, @endDate datetime
AS
BEGIN
    SELECT * FROM [location].[checkIn]
    WHERE userId = @userId AND createdAt BETWEEN @fromDate AND @endDate ORDER BY createdAt;
END
GO
CREATE PROCEDURE [location].[checkIn#FetchByStoreId]
    @storeId int, @fromDate datetime, @endDate datetime
AS
BEGIN
    SELECT * FROM [location].[checkIn]
    WHERE storeId = @storeId AND createdAt BETWEEN @fromDate AND @endDate ORDER BY createdAt;
END
GO
-- The task's check-ins made on the day of @checkedInAt.
CREATE PROCEDURE [location].[checkIn#FetchByTaskIdAndDate]
    @checkedInAt date, @taskId int
AS
BEGIN
    SELECT * FROM [location].[checkIn]
    WHERE taskId = @taskId AND CONVERT(date, createdAt) = @checkedInAt ORDER BY createdAt;
END
GO
CREATE PROCEDURE [location].[photo#fetch]
    @FromDate datetime, @EndDate datetime
AS
BEGIN
    SELECT * FROM [location].[photo] WHERE createdAt BETWEEN @FromDate AND @EndDate ORDER BY createdAt DESC;
END
GO
-- One page of a store's photos, newest first, then the number of all its photos in the range.
CREATE PROCEDURE [location].[photo#fetchByStoreId]
    @storeId int, @fromDate datetime, @endDate datetime, @startRowIndex int, @NumRows int
AS
BEGIN
    SELECT * FROM [location].[photo]
    WHERE storeId = @storeId AND createdAt BETWEEN @fromDate AND @endDate
    ORDER BY createdAt DESC, photoId DESC
    OFFSET @startRowIndex ROWS FETCH NEXT @NumRows ROWS ONLY;
    SELECT COUNT(*) AS totalRows FROM [location].[photo]
    WHERE storeId = @storeId AND createdAt BETWEEN @fromDate AND @endDate;
END
GO
-- Dates are whole days; without @EndDate every photo from @fromDate on.
CREATE PROCEDURE [location].[photo#fetchByUserId]
    @userId int, @fromDate date, @EndDate date = NULL
AS
BEGIN
    SELECT * FROM [location].[photo]
    WHERE userId = @userId AND CONVERT(date, createdAt) >= @fromDate
      AND (@EndDate IS NULL OR CONVERT(date, createdAt) <= @EndDate)
    ORDER BY createdAt DESC;
END
GO
CREATE PROCEDURE [location].[photo#insert]
    @userId int, @storeId int, @createdAt datetime, @latitude float, @longitude float, @userPhotoId int
AS
BEGIN
    INSERT INTO [location].[photo] (storeId, userId, userPhotoId, createdAt, photoCoordinate)
    VALUES (@storeId, @userId, @userPhotoId, @createdAt, geography::Point(@latitude, @longitude, 4326));
    SELECT SCOPE_IDENTITY() AS photoId;
END
GO
CREATE PROCEDURE [location].[photo#update]
    @photoId int, @userId int, @storeId int, @createdAt datetime, @latitude float, @longitude float, @userPhotoId int
AS
BEGIN
    UPDATE [location].[photo]
    SET storeId = @storeId, userId = @userId, userPhotoId = @userPhotoId, createdAt = @createdAt,
        photoCoordinate = geography::Point(@latitude, @longitude, 4326)
    WHERE photoId = @photoId;
END
GO

-- task: each read gives the columns Task(IDataReader) takes.

CREATE PROCEDURE [task].[userTask#fetch]
    @userTaskId int = NULL
AS
BEGIN
    SELECT tsk.userTaskId, tsk.userTaskDescription, usr.userId, usr.firstName, usr.lastName,
        store.storeId, store.storeName, store.storeCoordinate, store.chainStoreId
    FROM [task].[userTask] tsk
    LEFT JOIN [accounts].[user] usr ON usr.userId = tsk.userId
    LEFT JOIN [location].[store] store ON store.storeId = tsk.storeId
    WHERE @userTaskId IS NULL OR tsk.userTaskId = @userTaskId
    ORDER BY tsk.userTaskId;
END
GO
CREATE PROCEDURE [task].[userTask#fetchByUserId]
    @userId int
AS
BEGIN
    SELECT tsk.userTaskId, tsk.userTaskDescription, usr.userId, usr.firstName, usr.lastName,
        store.storeId, store.storeName, store.storeCoordinate, store.chainStoreId
    FROM [task].[userTask] tsk
    LEFT JOIN [accounts].[user] usr ON usr.userId = tsk.userId
    LEFT JOIN [location].[store] store ON store.storeId = tsk.storeId
    WHERE tsk.userId = @userId
    ORDER BY tsk.userTaskId;
END
GO
CREATE PROCEDURE [task].[userTask#fetchByStoreId]
    @storeId int
AS
BEGIN
    SELECT tsk.userTaskId, tsk.userTaskDescription, usr.userId, usr.firstName, usr.lastName,
        store.storeId, store.storeName, store.storeCoordinate, store.chainStoreId
    FROM [task].[userTask] tsk
    LEFT JOIN [accounts].[user] usr ON usr.userId = tsk.userId
    LEFT JOIN [location].[store] store ON store.storeId = tsk.storeId
    WHERE tsk.storeId = @storeId
    ORDER BY tsk.userTaskId;
END
GO
CREATE PROCEDURE [task].[userTask#insert]
    @userId int, @storeId int, @userTaskDescription nvarchar(500)
AS
BEGIN
    INSERT INTO [task].[userTask] (userId, storeId, userTaskDescription) VALUES (@userId, @storeId, @userTaskDescription);
    SELECT SCOPE_IDENTITY() AS userTaskId;
END
GO
CREATE PROCEDURE [task].[userTask#update]
    @userTaskId int, @userTaskDescription nvarchar(500)
AS
BEGIN
    UPDATE [task].[userTask] SET userTaskDescription = @userTaskDescription WHERE userTaskId = @userTaskId;
END
GO
CREATE PROCEDURE [task].[userTask#delete]
    @userTaskId int
AS
BEGIN
    DELETE FROM [task].[userTask] WHERE userTaskId = @userTaskId;
END
GO
