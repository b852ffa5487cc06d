-- The tables and columns the reports read, in DDL that SQL Server and SQLite both accept.
-- One table per concept under its Garletor name, and the Sdl names are views over them.
-- Dates are stored as 'yyyy-MM-dd HH:mm:ss'. Each statement ends with a semicolon and runs on its own.

CREATE TABLE GarletorVenues (
  VenueID int NOT NULL PRIMARY KEY,
  Name nvarchar(100) NULL,
  ExportPath nvarchar(255) NULL,
  CurrencySymbol nvarchar(10) NULL,
  ReservationText1 nvarchar(50) NULL,
  ReservationText4 nvarchar(50) NULL,
  ContactText1 nvarchar(50) NULL,
  ContactText2 nvarchar(50) NULL,
  YearEnd int NOT NULL DEFAULT 2
);

CREATE TABLE SdReservations (
  ReservationID int NOT NULL PRIMARY KEY,
  ProductID int NULL,
  ContactID int NULL,
  DateArrival datetime NOT NULL,
  DateDepart datetime NOT NULL,
  Adults int NOT NULL DEFAULT 0,
  Child1 int NOT NULL DEFAULT 0,
  Child2 int NOT NULL DEFAULT 0,
  Child3 int NOT NULL DEFAULT 0,
  Is24Hours bit NOT NULL DEFAULT 0,
  ETA datetime NULL,
  ETD datetime NULL,
  StartTime datetime NULL,
  EndTime datetime NULL,
  RateNameID int NULL,
  Other_AccountID int NULL,
  Agent_AccountID int NULL,
  GroupName nvarchar(100) NULL,
  Group_ReservationID int NULL,
  UserField1 nvarchar(255) NULL,
  UserField3 nvarchar(255) NULL,
  ReservationText3ID int NULL,
  Remarks nvarchar(4000) NULL,
  BalanceGuest decimal(18,2) NULL,
  BalanceCompany decimal(18,2) NULL,
  Responsible_UserID int NULL,
  ReservationStatusID int NULL,
  MarketCategoryID int NULL,
  ReservationReasonID int NULL,
  DateCreated datetime NOT NULL,
  Conf_ReservationID int NULL,
  IsConfRoom bit NOT NULL DEFAULT 0,
  IsConference bit NOT NULL DEFAULT 0,
  IsActive bit NOT NULL DEFAULT 1,
  NoShow bit NOT NULL DEFAULT 0,
  VenueID int NOT NULL,
  UserID int NULL,
  Cancel_UserID int NULL,
  CancelDate datetime NULL,
  CancelReason nvarchar(255) NULL,
  ReferalID int NULL,
  ReservationTypeID int NULL
);

CREATE TABLE SdTransactions (
  TransactionID int NOT NULL PRIMARY KEY,
  ReservationID int NULL,
  AccountID int NULL,
  ContactID int NULL,
  ProductID int NULL,
  PaymentTypeID int NULL,
  ExpenseTypeID int NULL,
  LevyID int NULL,
  CategoryID int NULL,
  Amount decimal(18,2) NOT NULL,
  Tax1 decimal(18,2) NULL,
  Tax2 decimal(18,2) NULL,
  Tax3 decimal(18,2) NULL,
  Tax4 decimal(18,2) NULL,
  Tax5 decimal(18,2) NULL,
  Tax1Perc float NULL,
  Tax2Perc float NULL,
  Tax3Perc float NULL,
  Tax4Perc float NULL,
  Tax5Perc float NULL,
  Quantity int NULL,
  DateEffective datetime NOT NULL,
  DateCreated datetime NOT NULL,
  BankDate datetime NULL,
  DateChanged datetime NULL,
  DateCashedUp datetime NULL,
  CashUpNumber int NULL,
  Cancel_TransactionID int NULL,
  Comm_TransactionID int NULL,
  Change_UserID int NULL,
  ChangeReason nvarchar(255) NULL,
  UserID int NULL,
  Originator_UserID int NULL,
  Comments nvarchar(255) NULL,
  IsCashSale bit NOT NULL DEFAULT 0,
  IsIncome bit NOT NULL DEFAULT 1,
  CommissionPaid bit NOT NULL DEFAULT 0,
  VenueID int NOT NULL,
  PosTabID int NULL,
  POSReceipt nvarchar(50) NULL,
  POSTerminalIds nvarchar(100) NULL,
  TransferedFrom_ReservationID int NULL,
  ConsumedIndicator bit NULL,
  Conf_ReservationID int NULL,
  SalesReconID int NULL,
  Reversed_SalesReconID int NULL,
  MonthEndID int NULL,
  TipPaidDate datetime NULL
);

CREATE TABLE SdUsers (
  UserID int NOT NULL PRIMARY KEY,
  Firstname nvarchar(50) NULL,
  Lastname nvarchar(50) NULL
);

CREATE TABLE SdInvoices (
  InvoiceID int NOT NULL PRIMARY KEY,
  AccountID int NULL,
  Comments nvarchar(255) NULL,
  DateCreated datetime NOT NULL,
  IssueDate datetime NULL,
  UserID int NULL,
  IsCancelled bit NOT NULL DEFAULT 0,
  CancelDate datetime NULL,
  Cancel_UserID int NULL,
  CancelReason nvarchar(255) NULL
);

CREATE TABLE SxInvoiceTransaction (
  InvoiceID int NOT NULL,
  TransactionID int NOT NULL,
  Amount decimal(18,2) NOT NULL,
  IsCancelled bit NOT NULL DEFAULT 0,
  PRIMARY KEY (InvoiceID, TransactionID)
);

CREATE TABLE SxReservationContacts (
  ReservationID int NOT NULL,
  ContactID int NOT NULL,
  PRIMARY KEY (ReservationID, ContactID)
);

CREATE TABLE SxConsCashup (
  ConsCashUpNumber int NOT NULL PRIMARY KEY,
  DateCashedUp datetime NULL
);

CREATE TABLE SdPosTabs (
  PosTabID int NOT NULL PRIMARY KEY,
  Name nvarchar(50) NULL,
  Closed_Date datetime NULL,
  ExternalAccountID int NULL,
  ExternalReservationID int NULL
);

CREATE TABLE SdSalesRecon (
  SalesReconID int NOT NULL PRIMARY KEY,
  OpeningBalance decimal(18,2) NULL
);

CREATE TABLE GuestOnlineComments (
  DateCreated datetime NOT NULL,
  ContactID int NULL,
  ReservationID int NOT NULL,
  Comments nvarchar(4000) NULL
);

CREATE TABLE GarletorProducts (
  ProductID int NOT NULL PRIMARY KEY,
  Name nvarchar(50) NULL,
  Description nvarchar(255) NULL,
  ProductTypeID int NULL,
  Responsible_UserID int NULL,
  IsActive bit NOT NULL DEFAULT 1,
  DispSequence int NULL,
  ProductStatusID int NULL,
  MealCategoryID int NULL,
  Postings bit NULL,
  IsHidden bit NOT NULL DEFAULT 0
);

CREATE TABLE GarletorProductTypes (
  ProductTypeID int NOT NULL PRIMARY KEY,
  ProductTypeType int NOT NULL,
  MaxPax int NULL,
  Name nvarchar(50) NULL,
  Description nvarchar(255) NULL,
  IsActive bit NOT NULL DEFAULT 1
);

CREATE TABLE GarletorMealCategories (
  MealCategoryID int NOT NULL PRIMARY KEY,
  Description nvarchar(100) NULL,
  IsActive bit NOT NULL DEFAULT 1
);

CREATE TABLE GarletorRateNames (
  RateNameID int NOT NULL PRIMARY KEY,
  Name nvarchar(100) NULL
);

CREATE TABLE GarletorProductStatuses (
  ProductStatusID int NOT NULL PRIMARY KEY,
  Code nvarchar(20) NULL
);

CREATE TABLE GarletorReservationText3s (
  ReservationText3ID int NOT NULL PRIMARY KEY,
  Name nvarchar(100) NULL
);

CREATE TABLE GarletorReservationStatuses (
  ReservationStatusID int NOT NULL PRIMARY KEY,
  Description nvarchar(100) NULL
);

CREATE TABLE GarletorReservationReasons (
  ReservationReasonID int NOT NULL PRIMARY KEY,
  Description nvarchar(100) NULL
);

CREATE TABLE GarletorMarketCategories (
  MarketCategoryID int NOT NULL PRIMARY KEY,
  Name nvarchar(100) NULL
);

CREATE TABLE GarletorReferals (
  ReferalID int NOT NULL PRIMARY KEY,
  Name nvarchar(100) NULL
);

CREATE TABLE GarletorAccountTypes (
  AccountTypeID int NOT NULL PRIMARY KEY
);

CREATE TABLE GarletorExpenseTypes (
  ExpenseTypeID int NOT NULL PRIMARY KEY,
  Name nvarchar(100) NULL,
  Description nvarchar(255) NULL,
  IsActive bit NOT NULL DEFAULT 1,
  ShowRefund bit NOT NULL DEFAULT 0
);

CREATE TABLE GarletorPaymentTypes (
  PaymentTypeID int NOT NULL PRIMARY KEY,
  Name nvarchar(100) NULL,
  Description nvarchar(255) NULL,
  IsActive bit NOT NULL DEFAULT 1,
  IsDeposit bit NOT NULL DEFAULT 0
);

CREATE TABLE GarletorLevies (
  LevyID int NOT NULL PRIMARY KEY,
  Name nvarchar(100) NULL,
  Description nvarchar(255) NULL,
  IsActive bit NOT NULL DEFAULT 1
);

CREATE TABLE GarletorGLCodes (
  GLAccount nvarchar(50) NULL,
  GLAccountDescription nvarchar(100) NULL,
  ProductID int NULL,
  LevyID int NULL,
  PaymentTypeID int NULL,
  ExpenseTypeID int NULL
);

CREATE TABLE GarletorMonthEnds (
  MonthEndID int NOT NULL PRIMARY KEY,
  MonthEndDate datetime NOT NULL,
  CloseBalance decimal(18,2) NULL
);

CREATE TABLE SdlReservationTypes (
  ReservationTypeID int NOT NULL PRIMARY KEY,
  IsComplimentary bit NOT NULL DEFAULT 0,
  IsActive bit NOT NULL DEFAULT 1
);

CREATE TABLE SdContacts (
  ContactID int NOT NULL PRIMARY KEY,
  Firstname nvarchar(50) NULL,
  Lastname nvarchar(50) NULL,
  Birthdate datetime NULL,
  AnniversaryDate datetime NULL,
  EmailAddress nvarchar(100) NULL,
  RedFlag bit NULL,
  CountryID int NULL,
  TelNumberCell nvarchar(30) NULL,
  MarketCategoryID int NULL,
  Title nvarchar(20) NULL,
  TelNumberHome nvarchar(30) NULL,
  ContactText1 nvarchar(100) NULL,
  ContactText2 nvarchar(100) NULL
);

CREATE TABLE SdAccounts (
  AccountID int NOT NULL PRIMARY KEY,
  Name nvarchar(100) NULL,
  AccountTypeID int NULL,
  IsActive bit NOT NULL DEFAULT 1
);

CREATE TABLE GarletorAccountRates (
  AccountID int NOT NULL,
  RateNameID int NOT NULL,
  Commission decimal(18,2) NOT NULL DEFAULT 0,
  PRIMARY KEY (AccountID, RateNameID)
);

CREATE TABLE SlCountries (
  CountryID int NOT NULL PRIMARY KEY,
  Name nvarchar(100) NULL
);

CREATE TABLE GarletorAccountingExports (
  ExportID int NOT NULL PRIMARY KEY,
  ClosedDate datetime NOT NULL
);

CREATE TABLE GarletorAppSecurities (
  AppSecurityID int NOT NULL PRIMARY KEY,
  Name nvarchar(100) NULL,
  Description nvarchar(255) NULL
);

CREATE TABLE GarletorActivityLog (
  ActivityID int NOT NULL PRIMARY KEY,
  UserID int NULL,
  ActionDate datetime NOT NULL,
  Category int NOT NULL,
  Tag int NULL,
  Description nvarchar(4000) NULL
);

CREATE VIEW SdlMonthEnds AS SELECT * FROM GarletorMonthEnds;
CREATE VIEW SdlProducts AS SELECT * FROM GarletorProducts;
CREATE VIEW SdlProductTypes AS SELECT * FROM GarletorProductTypes;
CREATE VIEW SdlMarketCategories AS SELECT * FROM GarletorMarketCategories;
CREATE VIEW SdlAccountTypes AS SELECT * FROM GarletorAccountTypes;
CREATE VIEW SdlPaymentTypes AS SELECT * FROM GarletorPaymentTypes;
