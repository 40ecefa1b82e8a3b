-- Lordalia's database: only the tables and columns that the code reads or writes (SQL Server, T-SQL).

CREATE TABLE SdVenues (
	VenueID INT PRIMARY KEY,
	Name NVARCHAR(100),
	CompanyRegNumber NVARCHAR(50),
	VATRegNo NVARCHAR(50),
	TelBusiness NVARCHAR(50),
	TelFax NVARCHAR(50),
	EmailManager NVARCHAR(100),
	WebSite NVARCHAR(100),
	InvoiceHeader NVARCHAR(100),
	ActivateForeignCurrency BIT,
	CurrencySymbol NVARCHAR(5),
	DefaultTaxID INT,
	AccountingSystem INT,
	AccountID INT,
	PastelCompanyID INT,
	PastelCreateItemID INT,
	PastelCreateItemGuid UNIQUEIDENTIFIER,
	PastelCashSaleID INT,
	PastelCashSaleGuid UNIQUEIDENTIFIER,
	PastelSupplierItemID INT,
	PastelSupplierItemGuid UNIQUEIDENTIFIER,
	PastelCustomerCatCash INT,
	PastelCustomerCatGuest INT,
	PastelCustomerCatCompany INT,
	PastelGuestControlID INT,
	PastelDebtorControlAccount NVARCHAR(50),
	PastelDebtorControlGuid UNIQUEIDENTIFIER,
	PastelExcludePayments BIT,
	PastelExludeSuppliersGRVs BIT,
	PastelZeroTaxItemID INT,
	PastelAccommodationTaxItemID INT,
	PastelAccommodationTaxItemCode NVARCHAR(20),
	PastelSupplierTaxID INT,
	PastelPayoutSuppAccountID INT,
	PastelDeliveryID INT,
	PastelDeliveryGuid UNIQUEIDENTIFIER,
	PastelDeliveryCode NVARCHAR(50),
	PastelDeliveryDescription NVARCHAR(100),
	PastelSupDiscID INT,
	PastelSupDiscGuid UNIQUEIDENTIFIER,
	PastelSupDiscCode NVARCHAR(50),
	PastelSupDiscDescription NVARCHAR(100),
	PastelDepositCode NVARCHAR(50)
);

CREATE TABLE SdlInterfaces (
	VenueID INT PRIMARY KEY,
	ESDDeviceID INT,
	ThirdPartyServer NVARCHAR(200),
	KeyCardProvider INT,
	KeyCardHostName NVARCHAR(100),
	KeyCardPortNumber INT,
	KeyCardLicenseCode NVARCHAR(20),
	KeyCardApplicationName NVARCHAR(50),
	KeyCardUserGroup NVARCHAR(50),
	KeyCardUserType NVARCHAR(50),
	KeyCardDeviceID INT,
	KeyCardTrackOnly BIT,
	AllowDuplicateKeyCards BIT,
	PreventNonZeroCutCard BIT
);

CREATE TABLE SdlTaxes (
	TaxID INT PRIMARY KEY,
	Name NVARCHAR(50),
	Percentage DECIMAL(18,4)
);

CREATE TABLE SdlCurrencies (
	CurrencyID INT IDENTITY(1,1) PRIMARY KEY,
	Symbol NVARCHAR(5),
	ExchangeRate DECIMAL(18,6),
	IsAlternative BIT
);

CREATE TABLE SdlCountries (
	CountryID INT PRIMARY KEY,
	Name NVARCHAR(100)
);

CREATE TABLE SdlLookupTitles (
	TitleID INT PRIMARY KEY,
	Name NVARCHAR(50),
	IsActive BIT
);

CREATE TABLE SdlPaymentTypes (
	PaymentTypeID INT PRIMARY KEY,
	Name NVARCHAR(50),
	IsActive BIT
);

CREATE TABLE SdlExpenseTypes (
	ExpenseTypeID INT PRIMARY KEY,
	Name NVARCHAR(50),
	ShowRefund BIT
);

CREATE TABLE SdlCategories (
	CategoryID INT PRIMARY KEY,
	Name NVARCHAR(50)
);

CREATE TABLE SdUsers (
	UserID INT PRIMARY KEY,
	Firstname NVARCHAR(50),
	Lastname NVARCHAR(50),
	FloatControl BIT
);

CREATE TABLE SdActivityLog (
	ActivityID INT IDENTITY(1,1) PRIMARY KEY,
	Description NVARCHAR(500),
	ActivityCategoryID INT,
	ReferenceID INT,
	UserID INT,
	DateCreated DATETIME
);

CREATE TABLE SdContacts (
	ContactID INT IDENTITY(1,1) PRIMARY KEY,
	TitleID INT,
	Firstname NVARCHAR(100),
	Lastname NVARCHAR(100),
	EmailAddress NVARCHAR(200),
	TelNumberCell NVARCHAR(50),
	AddressHomeAddress NVARCHAR(200),
	AddressHomeCity NVARCHAR(100),
	AddressHomeProv NVARCHAR(100),
	AddressHomeCode NVARCHAR(20),
	AddressHomeCntryID INT
);

CREATE TABLE SdAccounts (
	AccountID INT IDENTITY(1,1) PRIMARY KEY,
	Name NVARCHAR(100),
	AccountNumber NVARCHAR(50),
	HasCreditLimit BIT,
	CreditLimit DECIMAL(18,2),
	AccountTypeID INT,
	Comments NVARCHAR(500)
);

CREATE TABLE SdlProducts (
	ProductID INT IDENTITY(1,1) PRIMARY KEY,
	Name NVARCHAR(100),
	Description NVARCHAR(200),
	IsAccommodation BIT
);

CREATE TABLE SdReservations (
	ReservationID INT IDENTITY(1,1) PRIMARY KEY,
	ProductID INT,
	ContactID INT,
	DateArrival DATETIME,
	DateDepart DATETIME,
	IsActive BIT,
	IsConference BIT,
	Conf_ReservationID INT,
	Agent_AccountID INT,
	Other_AccountID INT,
	NoShow BIT,
	TempStorage BIT,
	VenueID INT
);

CREATE TABLE SdInvoices (
	InvoiceID INT IDENTITY(1,1) PRIMARY KEY,
	PrintCount INT,
	AccountID INT,
	ReservationID INT,
	IsCancelled BIT,
	Pastel_ExportID INT
);

CREATE TABLE SdPosTerminals (
	TerminalID INT PRIMARY KEY,
	TermNo NVARCHAR(20),
	TermName NVARCHAR(50),
	Printer NVARCHAR(100),
	PrintRaw BIT,
	FooterInvoice NVARCHAR(500),
	FooterProForma NVARCHAR(500),
	ShowGratuityInvoice BIT,
	ShowGratuityProForma BIT,
	ShowSignatureInvoice BIT,
	ShowSignatureProForma BIT
);

CREATE TABLE SdPosTerminalPrinters (
	TerminalID INT,
	CategoryID INT,
	Printer NVARCHAR(100),
	Printer2 NVARCHAR(100),
	CombinedPrint BIT
);

CREATE TABLE SdPosTabs (
	PosTabID INT IDENTITY(1,1) PRIMARY KEY,
	Name NVARCHAR(100),
	Covers INT,
	TableTypeID INT,
	ContactID INT,
	DocketPrintCount INT,
	DateCreated DATETIME,
	OnlineOrderID INT,
	BuyerRegName NVARCHAR(100),
	BuyerTPIN NVARCHAR(50),
	BuyerLPONumber NVARCHAR(50),
	BuyerTaxAccName NVARCHAR(100),
	BuyerAddress NVARCHAR(200),
	CNOrigPosTabID INT,
	Closed_UserID INT,
	Closed_Date DATETIME,
	ExternalAccountID INT,
	ExternalReservationID INT
);

CREATE TABLE SdPosReturns (
	PosTabID INT PRIMARY KEY,
	OrigInvCode NVARCHAR(50),
	OrigInvNumber NVARCHAR(50),
	Reason NVARCHAR(200)
);

CREATE TABLE SdPosDeliveries (
	PosTabID INT PRIMARY KEY,
	ContactID INT,
	SpecialRequirements NVARCHAR(500)
);

CREATE TABLE OnlineOrders (
	OrderID INT PRIMARY KEY,
	PaymentOption INT
);

CREATE TABLE SdTransactions (
	TransactionID INT IDENTITY(1,1) PRIMARY KEY,
	CategoryID INT,
	PosTabID INT,
	InvoiceID INT,
	ProductID INT,
	PackageID INT,
	ExpenseTypeID INT,
	PaymentTypeID INT,
	LevyID INT,
	LevySource_TransactionID INT,
	Modifier_TransactionID INT,
	Quantity INT,
	UnitPrice DECIMAL(18,2),
	Amount DECIMAL(18,2),
	Tax1 DECIMAL(18,2),
	CashChangeAmount DECIMAL(18,2),
	Comments NVARCHAR(200),
	POSComment NVARCHAR(500),
	ProcessMessage NVARCHAR(200),
	RecipeExclusions NVARCHAR(200),
	DateCreated DATETIME,
	IsPOSDouble BIT,
	TaxLabel NVARCHAR(20),
	PayoutReason NVARCHAR(200),
	POSPrinted BIT,
	POSPlated BIT,
	IsVoid BIT,
	CashUpNumber INT,
	UserID INT,
	AccountID INT,
	ReservationID INT,
	POSReceipt INT,
	Cancel_TransactionID INT,
	DateEffective DATETIME,
	VenueID INT,
	Conf_ReservationID INT,
	ContactID INT,
	Tax1Perc FLOAT,
	CreditNote_InvoiceID INT,
	TaxTypeID INT,
	Pastel_ExportID INT
);

CREATE TABLE SXCashUps (
	CashUpNumber INT PRIMARY KEY,
	UserID INT,
	CashUpDate DATETIME,
	FloatReceived DECIMAL(18,2),
	EmployeeCommissions DECIMAL(18,2)
);

CREATE TABLE SxConsCashup (
	ConsCashUpNumber INT,
	CashUpNumber INT
);

CREATE TABLE SxCashUpPayments (
	CashUpNumber INT,
	PaymentTypeID INT,
	Name NVARCHAR(50),
	Amount DECIMAL(18,2)
);

CREATE TABLE SdSlipQueue (
	SlipQueueID INT IDENTITY(1,1) PRIMARY KEY,
	PrinterName NVARCHAR(100),
	SlipName NVARCHAR(50),
	SlipText NVARCHAR(MAX),
	PrintRaw BIT,
	DocketData NVARCHAR(MAX),
	Printed BIT,
	FailureReason NVARCHAR(500),
	DateCreated DATETIME,
	DatePrinted DATETIME
);

CREATE TABLE SdlPurchaseOrderDetails (
	DetailID INT IDENTITY(1,1) PRIMARY KEY,
	OrderNumber NVARCHAR(20),
	ProductID INT,
	UnitsOrdered DECIMAL(18,3),
	PriceIncl DECIMAL(18,2),
	ExcludeTax BIT,
	Remarks NVARCHAR(200)
);

CREATE TABLE SxInvoiceTransaction (
	TransactionID INT,
	IsCancelled BIT,
	InvoiceID INT,
	Amount DECIMAL(18,2),
	IsPayment BIT,
	IsAllocated BIT,
	Pastel_ExportID INT
);

CREATE TABLE GarletorAccountTypes (
	AccountTypeID INT PRIMARY KEY
);

CREATE TABLE SdlAppSecurities (
	AppSecurityID INT PRIMARY KEY,
	Name NVARCHAR(100),
	Description NVARCHAR(500)
);

CREATE TABLE SdlLookupPOSRevenue (
	POSRevenueID INT PRIMARY KEY,
	Name NVARCHAR(50)
);

CREATE TABLE SdlGLCodes (
	ProductID INT,
	POSRevenueID INT,
	GLAccount NVARCHAR(50),
	GLAccountDescription NVARCHAR(100),
	GLType NVARCHAR(20),
	PaymentTypeID INT,
	ExpenseTypeID INT,
	LevyID INT,
	Purchase_ProductID INT
);
-- the links between local entities and the accounting system's ids
CREATE TABLE SdlPastelMappings (
	Pastel_InternalID INT,
	InternalGuid UNIQUEIDENTIFIER,
	InternalCode NVARCHAR(50),
	GLAccount NVARCHAR(50),
	PaymentTypeID INT,
	ExpenseTypeID INT,
	ProductID INT,
	LevyID INT,
	Purchase_ProductID INT,
	TaxID INT,
	AccountID INT,
	Pastel_Supplier_InternalID INT,
	OrderNumber NVARCHAR(50),
	InvoiceID INT,
	Post_InvoiceID INT,
	CloseID INT,
	IsDeposit BIT
);

CREATE TABLE SdlAccountingExports (
	AccountingExportID INT PRIMARY KEY,
	DateExported DATETIME
);

CREATE TABLE SdlMonthEnds (
	MonthEndID INT PRIMARY KEY,
	MonthEndDate DATETIME,
	DateExported DATETIME,
	DepStillToAllocate DECIMAL(18,2)
);

CREATE TABLE SdSalesRecon (
	SalesReconID INT PRIMARY KEY,
	SalesReconDate DATETIME,
	DateExported DATETIME,
	DepStillToAllocate DECIMAL(18,2)
);

CREATE TABLE SdlGoodsReceivedHeader (
	OrderNumber NVARCHAR(50) PRIMARY KEY,
	SupplierID INT,
	DateTimeReceived DATETIME,
	InvoiceNumber NVARCHAR(50),
	InvoiceAmount DECIMAL(18,2),
	InvTaxTotal DECIMAL(18,2),
	InvoiceTaxPerc DECIMAL(18,2),
	DeliveryCost DECIMAL(18,2),
	DeliveryCostTaxAmount DECIMAL(18,2),
	DiscountAmount DECIMAL(18,2),
	DiscountincTax BIT,
	Pastel_ExportID INT
);

CREATE TABLE SdlGoodsReceivedDetail (
	OrderNumber NVARCHAR(50),
	ProductID INT,
	TaxPerc DECIMAL(18,2),
	UnitPrice DECIMAL(18,2),
	NumUnitsReceived DECIMAL(18,2),
	NumUnitsReturned DECIMAL(18,2),
	Discount DECIMAL(18,2)
);

-- the tables' other names (SQL Server wants each CREATE VIEW in its own batch)
GO

CREATE VIEW GarletorProducts AS SELECT ProductID, Name, Description FROM SdlProducts;
GO

CREATE VIEW GarletorExpenseTypes AS SELECT ExpenseTypeID, Name FROM SdlExpenseTypes;
GO

CREATE VIEW GarletorPaymentTypes AS SELECT PaymentTypeID, Name FROM SdlPaymentTypes;
GO

CREATE VIEW GarletorGLCodes AS SELECT * FROM SdlGLCodes;
GO

CREATE VIEW GarletorPastelMappings AS SELECT * FROM SdlPastelMappings;
GO

CREATE VIEW GarletorMonthEnds AS SELECT * FROM SdlMonthEnds;
GO

CREATE VIEW GarletorAccountingExports AS SELECT * FROM SdlAccountingExports;
