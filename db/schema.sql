-- Lordalia's database: only the tables and columns that the code reads or writes (SQL Server, T-SQL).

CREATE TABLE SdContacts (
	ContactID INT IDENTITY(1,1) PRIMARY KEY,
	Firstname NVARCHAR(100),
	Lastname NVARCHAR(100),
	EmailAddress NVARCHAR(200)
);

CREATE TABLE SdlProducts (
	ProductID INT IDENTITY(1,1) PRIMARY KEY,
	Name NVARCHAR(100),
	Description NVARCHAR(200)
);

CREATE TABLE SdReservations (
	ReservationID INT IDENTITY(1,1) PRIMARY KEY,
	ProductID INT,
	ContactID INT,
	DateArrival DATETIME,
	DateDepart DATETIME
);
