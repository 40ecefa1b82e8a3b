-- Sample rows for the examples: a venue, its users, a POS terminal or two, a tab with orders and payments,
-- a payout, an account with a credit limit and a cash-up (declared amounts signed as the transactions: payments negative).
-- Load with: mono POSSlipBuilderExample.exe load sample-data.sql
INSERT INTO SdVenues (VenueID, Name, CompanyRegNumber, VATRegNo, TelBusiness, TelFax, EmailManager, WebSite, InvoiceHeader, ActivateForeignCurrency, CurrencySymbol, DefaultTaxID)
VALUES (1, 'Lordalia Lodge', '2019/123456/07', '4410012345', '021 555 0100', '021 555 0101', 'manager@lordalia.example', 'www.lordalia.example', 'Tax', 0, 'R', 1);
INSERT INTO SdlInterfaces (VenueID, ESDDeviceID) VALUES (1, 0);
INSERT INTO SdlTaxes (TaxID, Name, Percentage) VALUES (1, 'VAT', 15);
INSERT INTO SdlPaymentTypes (PaymentTypeID, Name, IsActive) VALUES (1, 'Cash', 1), (2, 'Credit Card', 1), (4, 'EFT', 1), (11, 'Voucher', 1), (20, 'Payout', 1);
INSERT INTO SdlExpenseTypes (ExpenseTypeID, Name) VALUES (5, 'Discount'), (26, 'Gratuity');
INSERT INTO SdlCategories (CategoryID, Name) VALUES (1, 'Food'), (2, 'Drinks');
INSERT INTO SdlLookupTitles (TitleID, Name, IsActive) VALUES (1, 'Mr', 1), (2, 'Ms', 1);
INSERT INTO SdUsers (UserID, Firstname, Lastname, FloatControl) VALUES (5, 'Thandi', 'Mokoena', 1), (6, 'Piet', 'Botha', 0);
INSERT INTO SdlProducts (Name, Description) VALUES ('Room 101', 'Sea view'), ('Gratuity', ''), ('Steak', '300g sirloin'), ('House Wine', 'Glass'), ('Extra Chips', '');
INSERT INTO SdPosTerminals (TerminalID, TermNo, TermName, Printer, PrintRaw, FooterInvoice, FooterProForma, ShowGratuityInvoice, ShowGratuityProForma, ShowSignatureInvoice, ShowSignatureProForma)
VALUES (1, 'T1', 'Bar', 'SlipPrinter', 1, 'Thank you for your visit', 'Pro-forma only', 0, 1, 0, 1), (2, 'T2', 'Restaurant', 'SlipPrinter', 0, 'Thank you for your visit', 'Pro-forma only', 0, 1, 0, 1);
INSERT INTO SdPosTerminalPrinters (TerminalID, CategoryID, Printer, Printer2, CombinedPrint)
VALUES (1, 1, 'KitchenPrinter', 'BarPrinter', 0), (1, 2, 'BarPrinter', '< None >', 0), (2, 1, 'KitchenPrinter', '< None >', 0), (2, 2, 'BarPrinter', '< None >', 0);
INSERT INTO SdPosTabs (Name, Covers, TableTypeID, DocketPrintCount, DateCreated) VALUES ('Table 7', 2, 1, 0, '2026-12-10 18:30:00');
INSERT INTO SdTransactions (PosTabID, CategoryID, ProductID, Quantity, UnitPrice, Amount, Tax1, Comments, POSComment, DateCreated, UserID, CashUpNumber)
VALUES (1, 1, 3, 2, 185, 370, 48.26, 'Steak', 'Medium rare', '2026-12-10 18:35:00', 5, 7),
       (1, 2, 4, 2, 65, 130, 16.96, 'House Wine', '', '2026-12-10 18:36:00', 5, 7);
INSERT INTO SdTransactions (PosTabID, CategoryID, ProductID, Modifier_TransactionID, Quantity, UnitPrice, Amount, Tax1, Comments, DateCreated, UserID, CashUpNumber)
VALUES (1, 1, 5, 1, 1, 0, 0, 0, '*Extra Chips', '2026-12-10 18:35:00', 5, 7);
INSERT INTO SdTransactions (PosTabID, PaymentTypeID, Quantity, UnitPrice, Amount, Comments, DateCreated, UserID, CashUpNumber)
VALUES (1, 2, 1, -400, -400, 'Credit Card', '2026-12-10 20:00:00', 5, 7);
INSERT INTO SdTransactions (PaymentTypeID, Quantity, Amount, PayoutReason, DateCreated, UserID, CashUpNumber)
VALUES (20, 1, 150, 'Fresh fish from the harbour', '2026-12-10 09:15:00', 5, 7);
INSERT INTO SdAccounts (Name, AccountNumber, HasCreditLimit, CreditLimit) VALUES ('Harbour Tours', 'ACC001', 1, 5000);
INSERT INTO SdTransactions (AccountID, ProductID, Quantity, Amount, Comments, DateCreated) VALUES (1, 1, 1, 1200, 'Room 101', '2026-12-01 12:00:00');
INSERT INTO SXCashUps (CashUpNumber, UserID, CashUpDate, FloatReceived, EmployeeCommissions) VALUES (7, 5, GETDATE(), 500, 0);
INSERT INTO SxCashUpPayments (CashUpNumber, PaymentTypeID, Name, Amount) VALUES (7, 2, NULL, -400), (7, 20, NULL, 150);
UPDATE SdlInterfaces SET ThirdPartyServer='http://127.0.0.1:1700', KeyCardProvider=2, KeyCardHostName='127.0.0.1', KeyCardPortNumber=7001, KeyCardLicenseCode='12345678',
 KeyCardApplicationName='Lordalia', KeyCardUserGroup='Front Desk', KeyCardUserType='Reception', KeyCardDeviceID=3, KeyCardTrackOnly=1, AllowDuplicateKeyCards=1, PreventNonZeroCutCard=0 WHERE VenueID=1;
INSERT INTO SdlPurchaseOrderDetails (OrderNumber, ProductID, UnitsOrdered, PriceIncl, ExcludeTax, Remarks)
VALUES ('PO1001', 3, 10, 1150, 0, 'Deliver chilled'), ('PO1001', 4, 24, 690, 0, ''), ('PO1001', 5, 5, 100, 1, '');
-- For the TorteBex reports: account types and comments, reservations with refunds, uninvoiced account transactions, securities, revenue centres and GL codes.
UPDATE SdAccounts SET AccountTypeID = 2, Comments = 'Pays on the 25th' WHERE AccountID = 1;
INSERT INTO SdAccounts (Name, AccountNumber, HasCreditLimit, CreditLimit, AccountTypeID) VALUES ('Zulu Travel', 'ACC002', 0, 0, 2), ('Staff Meals', 'EMP001', 0, 0, 7);
INSERT INTO SdlExpenseTypes (ExpenseTypeID, Name) VALUES (30, 'Refund');
INSERT INTO SdContacts (TitleID, Firstname, Lastname, EmailAddress) VALUES (1, 'John', 'Smith', 'john@example.com'), (2, 'Ann', 'Lee', 'ann@example.com');
INSERT INTO SdReservations (ContactID, Agent_AccountID, IsActive, DateArrival, DateDepart)
VALUES (1, NULL, 0, '2026-11-20 14:00:00', '2026-11-22 10:00:00'), (2, 1, 0, '2026-11-25 14:00:00', '2026-11-27 10:00:00'),
       (1, NULL, 0, '2026-12-20 14:00:00', '2026-12-23 10:00:00'), (2, NULL, 1, '2026-12-08 14:00:00', '2026-12-11 10:00:00');
INSERT INTO SdTransactions (ReservationID, PaymentTypeID, ExpenseTypeID, Amount, Comments, DateCreated)
VALUES (1, 4, NULL, -500, 'Deposit', '2026-11-01 09:00:00'), (1, NULL, 30, 500, 'Refund of deposit', '2026-11-18 09:00:00'),
       (2, 4, NULL, -300, 'Deposit', '2026-11-02 09:00:00'), (2, NULL, 30, 300, 'Refund of deposit', '2026-11-20 09:00:00'),
       (3, 4, NULL, -200, 'Deposit', '2026-12-01 09:00:00');
INSERT INTO SdTransactions (AccountID, Amount, Comments, DateCreated) VALUES (1, 450, 'Conference room', '2026-08-15 12:00:00'), (2, 800, 'Group booking', '2026-10-20 12:00:00');
INSERT INTO SdTransactions (VenueID, AccountID, ReservationID, ProductID, ExpenseTypeID, PaymentTypeID, Tax1, Amount, Comments, UserID, DateEffective, DateCreated)
VALUES (1, 1, 4, 1, NULL, NULL, 156.52, 1200, 'Room 101', 5, '2026-12-09 00:00:00', '2026-12-09 11:00:00'),
       (1, 3, NULL, NULL, 5, NULL, 0, -20, 'Staff discount', 6, '2026-12-09 00:00:00', '2026-12-09 13:00:00'),
       (1, 2, NULL, NULL, NULL, 4, 0, -300, 'EFT received', 5, '2026-12-10 00:00:00', '2026-12-10 08:00:00');
INSERT INTO SdlAppSecurities (AppSecurityID, Name, Description) VALUES (1, 'Refunds', 'Process refunds'), (2, 'Cash-up', 'Close a cash-up'), (3, 'Reports', 'Run reports');
INSERT INTO SdlLookupPOSRevenue (POSRevenueID, Name) VALUES (1, 'Rooms'), (2, 'Restaurant'), (3, 'Bar');
INSERT INTO SdlGLCodes (ProductID, POSRevenueID, GLAccount, GLAccountDescription, GLType)
VALUES (1, 1, '04000', 'Room revenue', 'Income'), (3, 2, '4100/01', 'Food sales', 'Income'), (4, 3, '4200', 'Beverage sales', 'Income');
-- For the Excel reports (SuReports): the reservations' flags, one more stay, and retained credits.
UPDATE SdReservations SET NoShow = 0, TempStorage = 0, VenueID = 1;
INSERT INTO SdReservations (ContactID, IsActive, NoShow, TempStorage, VenueID, DateArrival, DateDepart) VALUES (2, 1, 0, 0, 1, '2026-12-01 14:00:00', '2026-12-03 10:00:00');
INSERT INTO SdTransactions (VenueID, ReservationID, PaymentTypeID, Amount, DateCreated) VALUES (1, 5, 1, -800, '2026-12-03 09:00:00');
INSERT INTO SdlExpenseTypes (ExpenseTypeID, Name) VALUES (13, 'Retained Credit');
INSERT INTO SdTransactions (VenueID, ExpenseTypeID, ContactID, AccountID, Amount, Comments, DateEffective) VALUES (1, 13, 1, NULL, 120, 'Deposit kept', '2026-11-22'), (1, 13, NULL, 2, 300, 'Cancelled group', '2026-11-27');
-- For the BelraBex example (accounting export 2, a close and post): the venue's accounting settings, the GL codes and their mapping
-- to the accounting system's items, a credit note on invoice 1 and a GRV of supplier 4 (Fresh Fish Co) with a discount before tax.
UPDATE SdVenues SET AccountingSystem = 0, PastelCompanyID = 1001, PastelDebtorControlAccount = 'DEBCTRL', PastelSupplierTaxID = 1,
	PastelDeliveryID = 801, PastelDeliveryCode = '5100', PastelDeliveryDescription = 'Delivery', PastelSupDiscID = 802, PastelSupDiscCode = '5200', PastelSupDiscDescription = 'Supplier Discount' WHERE VenueID = 1;
UPDATE SdlProducts SET IsAccommodation = 1 WHERE ProductID = 1;
UPDATE SdTransactions SET Tax1Perc = 15 WHERE TransactionID IN (1, 2);
INSERT INTO SdlExpenseTypes (ExpenseTypeID, Name, ShowRefund) VALUES (24, 'Credit Note', 0);
INSERT INTO SdInvoices (PrintCount) VALUES (1);
INSERT INTO SxInvoiceTransaction (InvoiceID, TransactionID, IsCancelled) VALUES (1, 1, 0);
INSERT INTO SdTransactions (ExpenseTypeID, CreditNote_InvoiceID, Quantity, Amount, Tax1, Tax1Perc, Comments, DateCreated) VALUES (24, 1, 1, -370, -48.26, 15, 'Credit note on invoice 1', '2026-12-10 21:00:00');
INSERT INTO SdlGLCodes (GLAccount, GLAccountDescription, ProductID, PaymentTypeID, Purchase_ProductID) VALUES ('1000', 'Food Sales', 3, NULL, NULL), ('1010', 'Beverage Sales', 4, NULL, NULL),
	('1100', 'Accommodation', 1, NULL, NULL), ('8400', 'Credit Card', NULL, 2, NULL), ('5000', 'Purchases', NULL, NULL, 3);
INSERT INTO SdlPastelMappings (ProductID, PaymentTypeID, Purchase_ProductID, Pastel_InternalID) VALUES (3, NULL, NULL, 501), (4, NULL, NULL, 502), (1, NULL, NULL, 503), (NULL, 2, NULL, 601), (NULL, NULL, 3, 701);
INSERT INTO SdlAccountingExports (AccountingExportID, DateExported) VALUES (1, '2026-12-09 23:00:00'), (2, NULL);
INSERT INTO SdAccounts (Name, AccountNumber) VALUES ('Fresh Fish Co', 'SUP001');
INSERT INTO SdlGoodsReceivedHeader (OrderNumber, SupplierID, DateTimeReceived, InvoiceNumber, InvoiceTaxPerc, DeliveryCost, DeliveryCostTaxAmount, DiscountAmount, DiscountincTax, Pastel_ExportID)
VALUES ('PO-1001', 4, '2026-12-10 08:00:00', 'INV-77', 15, 115, 15, 20, 0, 2);
INSERT INTO SdlGoodsReceivedDetail (OrderNumber, ProductID, TaxPerc, UnitPrice, NumUnitsReceived, NumUnitsReturned, Discount) VALUES ('PO-1001', 3, 15, 100, 10, 0, 0);
-- A retained credit at another venue, which venue 1's report leaves out (last, so that the transaction ids above stay as the examples name them).
INSERT INTO SdTransactions (VenueID, ExpenseTypeID, ContactID, AccountID, Amount, Comments, DateEffective) VALUES (2, 13, 2, NULL, 75, 'Credit at another venue', '2026-11-23');
