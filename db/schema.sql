-- The service's database: every table and column that its SQL uses.
-- Server settings it needs (see README): lower_case_table_names=1, set before the data directory is
-- initialised (the SQL spells several tables in two cases), and a sql_mode without ONLY_FULL_GROUP_BY,
-- PIPES_AS_CONCAT or NO_BACKSLASH_ESCAPES (MariaDB's default).
-- Flags are plain TINYINT, not TINYINT(1): the code int.Parse()s them.
SET NAMES utf8mb4;

-- also spelled: products
CREATE TABLE `Products` (
  `ProductID` INT NOT NULL,
  `ProductDeptID` INT NOT NULL DEFAULT 0,
  `ProductLevelID` INT NOT NULL DEFAULT 0,
  `ProductCode` VARCHAR(50) NULL,
  `ProductBarCode` VARCHAR(50) NULL,
  `ProductName` VARCHAR(255) NULL,
  `ProductName1` VARCHAR(255) NULL,
  `ProductPocketName` VARCHAR(255) NULL,
  `ProductSet` INT NOT NULL DEFAULT 0,
  `ProductUnitName` VARCHAR(50) NULL,
  `ProductDesp` TEXT NULL,
  `DiscountAllow` INT NOT NULL DEFAULT 0,
  `VATType` INT NOT NULL DEFAULT 0,
  `HasServiceCharge` INT NOT NULL DEFAULT 0,
  `ProductActivate` TINYINT NOT NULL DEFAULT 0,
  `SaleMode1` INT NOT NULL DEFAULT 0,
  `SaleMode2` INT NOT NULL DEFAULT 0,
  `SaleMode3` INT NOT NULL DEFAULT 0,
  `SaleMode4` INT NOT NULL DEFAULT 0,
  `SaleMode5` INT NOT NULL DEFAULT 0,
  `ProductOrdering` INT NOT NULL DEFAULT 0,
  `IsOutOfStock` INT NOT NULL DEFAULT 0,
  `PrinterID` INT NULL DEFAULT -1,
  `Deleted` TINYINT NOT NULL DEFAULT 0,
  PRIMARY KEY (`ProductID`),
  KEY `ix_ProductDeptID` (`ProductDeptID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- also spelled: productdept
CREATE TABLE `ProductDept` (
  `ProductDeptID` INT NOT NULL,
  `ProductGroupID` INT NOT NULL DEFAULT 0,
  `ProductDeptCode` VARCHAR(50) NULL,
  `ProductDeptName` VARCHAR(255) NULL,
  `ProductDeptActivate` TINYINT NOT NULL DEFAULT 0,
  `ProductDeptOrdering` INT NOT NULL DEFAULT 0,
  `Deleted` TINYINT NOT NULL DEFAULT 0,
  PRIMARY KEY (`ProductDeptID`),
  KEY `ix_ProductGroupID` (`ProductGroupID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- also spelled: productgroup
CREATE TABLE `ProductGroup` (
  `ProductGroupID` INT NOT NULL,
  `ProductLevelID` INT NOT NULL DEFAULT 0,
  `ProductGroupCode` VARCHAR(50) NULL,
  `ProductGroupName` VARCHAR(255) NULL,
  `IsComment` INT NOT NULL DEFAULT 0,
  `ProductGroupType` INT NOT NULL DEFAULT 0,
  `ProductGroupActivate` TINYINT NOT NULL DEFAULT 0,
  `ProductGroupOrdering` INT NOT NULL DEFAULT 0,
  `Deleted` TINYINT NOT NULL DEFAULT 0,
  PRIMARY KEY (`ProductGroupID`),
  KEY `ix_ProductLevelID` (`ProductLevelID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `ProductLevel` (
  `ProductLevelID` INT NOT NULL,
  `ProductLevelCode` VARCHAR(50) NULL,
  `ProductLevelName` VARCHAR(255) NULL,
  `ShopType` INT NOT NULL DEFAULT 0,
  `FastFoodType` INT NOT NULL DEFAULT 0,
  `TableType` INT NOT NULL DEFAULT 0,
  `DisplayReceiptVATableType` INT NOT NULL DEFAULT 0,
  `ServiceCharge` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `ServiceChargeType` INT NOT NULL DEFAULT 0,
  `OpenHour` DATETIME NULL,
  `CloseHour` DATETIME NULL,
  `CalculateServiceChargeWhenFreeBill` INT NOT NULL DEFAULT 0,
  `RequiredNoteMoveTableAndOrder` INT NOT NULL DEFAULT 0,
  `RequiredNoteForReprintTransaction` INT NOT NULL DEFAULT 0,
  `RequiredNoteForVoidTransaction` INT NOT NULL DEFAULT 0,
  `RequiredNoteForVoidOrder` INT NOT NULL DEFAULT 0,
  `RequiredNoteForPrintBillDetail` INT NOT NULL DEFAULT 0,
  `HasCheckerSystem` INT NOT NULL DEFAULT 0,
  `HasCallForCheckBillFeature` INT NOT NULL DEFAULT 0,
  `HasBuffetFeature` INT NOT NULL DEFAULT 0,
  `LockEditOrderAfterPrintBillDetail` INT NOT NULL DEFAULT 0,
  `FastFoodAddCustomerDetailForNewTransaction` INT NOT NULL DEFAULT 0,
  `IsShop` TINYINT NOT NULL DEFAULT 0,
  `Activate` TINYINT NOT NULL DEFAULT 0,
  `Deleted` TINYINT NOT NULL DEFAULT 0,
  `BrandID` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`ProductLevelID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `CompanyProfile` (
  `CompanyID` INT NOT NULL,
  `CompanyName` VARCHAR(255) NULL,
  `CompanyAddress1` VARCHAR(255) NULL,
  `CompanyAddress2` VARCHAR(255) NULL,
  `CompanyCity` VARCHAR(100) NULL,
  `CompanyProvince` INT NOT NULL DEFAULT 0,
  `CompanyZipCode` VARCHAR(20) NULL,
  `CompanyTelephone` VARCHAR(50) NULL,
  `CompanyFax` VARCHAR(50) NULL,
  `CompanyTaxID` VARCHAR(50) NULL,
  `CompanyRegisterID` VARCHAR(50) NULL,
  `CompanyVAT` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `PrintVATInReceipt` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`CompanyID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- no id column is named by the code
CREATE TABLE `ProductPrice` (
  `ProductID` INT NOT NULL,
  `SaleMode` INT NOT NULL DEFAULT 0,
  `MainPrice` TINYINT NOT NULL DEFAULT 0,
  `ProductPrice` DECIMAL(18,4) NULL,
  `FromDate` DATE NULL,
  `ToDate` DATE NULL,
  KEY `ix_ProductID_SaleMode_FromDate` (`ProductID`, `SaleMode`, `FromDate`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `ProductComponent` (
  `PGroupID` INT NOT NULL,
  `ProductID` INT NOT NULL,
  `SaleMode` INT NOT NULL DEFAULT 1,
  `MaterialID` INT NOT NULL,
  `MaterialAmount` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `UnitSmallID` INT NOT NULL DEFAULT 0,
  `ShowOnOrder` INT NOT NULL DEFAULT 0,
  `DataType` INT NOT NULL DEFAULT 0,
  `FlexibleProductIncludePrice` INT NOT NULL DEFAULT 0,
  `FlexibleProductPrice` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `Ordering` INT NOT NULL DEFAULT 0,
  `AddingFromBranch` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`PGroupID`, `ProductID`, `SaleMode`, `MaterialID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- also spelled: PcomponentGroup
CREATE TABLE `PComponentGroup` (
  `PGroupID` INT NOT NULL,
  `ProductID` INT NOT NULL,
  `SaleMode` INT NOT NULL DEFAULT 1,
  `SetGroupNo` INT NOT NULL DEFAULT 0,
  `SetGroupName` VARCHAR(255) NULL,
  `RequireAddAmountForProduct` INT NOT NULL DEFAULT 0,
  `RequireAddMinimumAmountForProduct` INT NOT NULL DEFAULT 0,
  `StartDate` DATE NULL,
  `EndDate` DATE NULL,
  PRIMARY KEY (`PGroupID`, `ProductID`, `SaleMode`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `ProductType` (
  `ProductTypeID` INT NOT NULL,
  `ComponentLevel` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`ProductTypeID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- also spelled: ProductlevelLinkProductGroup
-- optional: every query on it is behind ChkProductGroupLinkShop, which first runs SHOW TABLES LIKE; with no rows for the shop, ProductGroup.ProductLevelID is used instead
CREATE TABLE `ProductLevelLinkProductGroup` (
  `ProductLevelID` INT NOT NULL,
  `ProductGroupID` INT NOT NULL,
  PRIMARY KEY (`ProductLevelID`, `ProductGroupID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `ProductFixCommentData` (
  `ProductCode` VARCHAR(50) NOT NULL,
  `CommentCode` VARCHAR(50) NOT NULL,
  PRIMARY KEY (`ProductCode`, `CommentCode`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- only ever spelled in lower case
CREATE TABLE `productgroupbycomputer` (
  `ComputerID` INT NOT NULL,
  `ProductGroupCode` VARCHAR(50) NOT NULL,
  PRIMARY KEY (`ComputerID`, `ProductGroupCode`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `ProductBuffetSetting` (
  `ProductBuffetID` INT NOT NULL,
  PRIMARY KEY (`ProductBuffetID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `OutOfStockProduct` (
  `ShopID` INT NOT NULL,
  `ProductID` INT NOT NULL,
  `CurrentStock` DECIMAL(18,4) NOT NULL DEFAULT 0,
  PRIMARY KEY (`ShopID`, `ProductID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `CashOutProducts` (
  `ProductID` INT NOT NULL,
  `ProductCode` VARCHAR(50) NULL,
  `ProductName` VARCHAR(255) NULL,
  `CashOutType` INT NOT NULL DEFAULT 0,
  `Deleted` TINYINT NOT NULL DEFAULT 0,
  `ProductOrdering` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`ProductID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `MenuGroup` (
  `MenuGroupID` INT NOT NULL,
  `MenuGroupName_0` VARCHAR(255) NULL,
  `MenuGroupName_1` VARCHAR(255) NULL,
  `MenuGroupName_2` VARCHAR(255) NULL,
  `MenuGroupName_3` VARCHAR(255) NULL,
  `MenuGroupOrdering` INT NOT NULL DEFAULT 0,
  `Activate` TINYINT NOT NULL DEFAULT 0,
  `ProductLevelID` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`MenuGroupID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `MenuDept` (
  `MenuDeptID` INT NOT NULL,
  `MenuGroupID` INT NOT NULL DEFAULT 0,
  `MenuDeptName_0` VARCHAR(255) NULL,
  `MenuDeptName_1` VARCHAR(255) NULL,
  `MenuDeptName_2` VARCHAR(255) NULL,
  `MenuDeptName_3` VARCHAR(255) NULL,
  `MenuDeptOrdering` INT NOT NULL DEFAULT 0,
  `Activate` TINYINT NOT NULL DEFAULT 0,
  `ProductLevelID` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`MenuDeptID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `MenuItem` (
  `MenuItemID` INT NOT NULL,
  `ProductID` INT NOT NULL DEFAULT 0,
  `MenuDeptID` INT NOT NULL DEFAULT 0,
  `MenuGroupID` INT NOT NULL DEFAULT 0,
  `ProductLevelID` INT NOT NULL DEFAULT 0,
  `MenuName_0` VARCHAR(255) NULL,
  `MenuName_1` VARCHAR(255) NULL,
  `MenuName_2` VARCHAR(255) NULL,
  `MenuName_3` VARCHAR(255) NULL,
  `MenuDesc_0` TEXT NULL,
  `MenuDesc_1` TEXT NULL,
  `MenuDesc_2` TEXT NULL,
  `MenuDesc_3` TEXT NULL,
  `MenuLongDesc_0` TEXT NULL,
  `MenuLongDesc_1` TEXT NULL,
  `MenuLongDesc_2` TEXT NULL,
  `MenuLongDesc_3` TEXT NULL,
  `MenuShortName_0` VARCHAR(100) NULL,
  `MenuShortName_1` VARCHAR(100) NULL,
  `MenuShortName_2` VARCHAR(100) NULL,
  `MenuShortName_3` VARCHAR(100) NULL,
  `MenuImageLink` VARCHAR(255) NULL,
  `MenuItemOrdering` INT NOT NULL DEFAULT 0,
  `Activate` TINYINT NOT NULL DEFAULT 0,
  `UpdateDate` DATETIME NULL,
  PRIMARY KEY (`MenuItemID`),
  KEY `ix_ProductID` (`ProductID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `MenuComment` (
  `MenuCommentID` INT NOT NULL,
  `MenuCommentName_0` VARCHAR(255) NULL,
  `MenuCommentName_1` VARCHAR(255) NULL,
  `MenuCommentName_2` VARCHAR(255) NULL,
  `MenuCommentName_3` VARCHAR(255) NULL,
  `MenuCommentOrdering` INT NOT NULL DEFAULT 0,
  `ProductLevelID` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`MenuCommentID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `SaleMode` (
  `SaleModeID` INT NOT NULL,
  `SaleModeName` VARCHAR(100) NULL,
  `PositionPrefix` INT NOT NULL DEFAULT 0,
  `PrefixText` VARCHAR(50) NULL,
  `PrefixQueue` VARCHAR(50) NULL,
  `HasServiceCharge` INT NOT NULL DEFAULT 0,
  `Deleted` TINYINT NOT NULL DEFAULT 0,
  PRIMARY KEY (`SaleModeID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `SaleModeProductLevelProperty` (
  `SaleMode` INT NOT NULL,
  `ProductLevelID` INT NOT NULL,
  `PrintToKitchen` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`SaleMode`, `ProductLevelID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `QuestionDefineDataGroup` (
  `QDDGID` INT NOT NULL,
  `QDDGName` VARCHAR(255) NULL,
  `QDDGOrder` INT NOT NULL DEFAULT 0,
  `Deleted` TINYINT NOT NULL DEFAULT 0,
  PRIMARY KEY (`QDDGID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `QuestionDefineData` (
  `QDDID` INT NOT NULL,
  `QDDGID` INT NOT NULL DEFAULT 0,
  `QDDDisplayNameInFront` VARCHAR(255) NULL,
  `QDDTypeID` INT NOT NULL DEFAULT 0,
  `IsRequired` INT NOT NULL DEFAULT 0,
  `QDDOrdering` INT NOT NULL DEFAULT 0,
  `Activated` TINYINT NOT NULL DEFAULT 0,
  `Deleted` TINYINT NOT NULL DEFAULT 0,
  PRIMARY KEY (`QDDID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `QuestionDefineOption` (
  `QDDID` INT NOT NULL,
  `OptionID` INT NOT NULL,
  `OptionName` VARCHAR(255) NULL,
  PRIMARY KEY (`QDDID`, `OptionID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `QuestionShopLink` (
  `QDDID` INT NOT NULL,
  `ShopID` INT NOT NULL,
  PRIMARY KEY (`QDDID`, `ShopID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `QuestionDefineDetail` (
  `TransactionID` INT NOT NULL,
  `ComputerID` INT NOT NULL,
  `QDDID` INT NOT NULL DEFAULT 0,
  `OptionID` INT NOT NULL DEFAULT 0,
  `QDVValue` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `QDVText` VARCHAR(255) NULL,
  KEY `ix_TransactionID_ComputerID` (`TransactionID`, `ComputerID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `ComputerName` (
  `ComputerID` INT NOT NULL,
  `ComputerName` VARCHAR(100) NULL,
  `ComputerType` INT NOT NULL DEFAULT 0,
  `DeviceCode` VARCHAR(100) NULL,
  `RegistrationNumber` VARCHAR(100) NULL,
  `IsMainComputer` INT NOT NULL DEFAULT 0,
  `PrintReceiptHasCopy` INT NOT NULL DEFAULT 0,
  `PayTypeAvailable` VARCHAR(255) NULL,
  `PrintToKitchen` INT NOT NULL DEFAULT 0,
  `IPAddress` VARCHAR(50) NULL,
  `ShopTypeForThisComputer` INT NOT NULL DEFAULT 0,
  `Deleted` TINYINT NOT NULL DEFAULT 0,
  PRIMARY KEY (`ComputerID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `ComputerAccess` (
  `ComputerID` INT NOT NULL,
  `ProductLevelID` INT NOT NULL,
  PRIMARY KEY (`ComputerID`, `ProductLevelID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `ComputerAccessTable` (
  `ComputerID` INT NOT NULL,
  `TableID` INT NOT NULL,
  PRIMARY KEY (`ComputerID`, `TableID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `DocumentType` (
  `DocumentTypeID` INT NOT NULL,
  `LangID` INT NOT NULL,
  `ShopID` INT NOT NULL,
  `ComputerID` INT NOT NULL DEFAULT 0,
  `DocumentTypeHeader` VARCHAR(255) NULL,
  PRIMARY KEY (`DocumentTypeID`, `LangID`, `ShopID`, `ComputerID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `Staffs` (
  `StaffID` INT NOT NULL,
  `StaffCode` VARCHAR(50) NULL,
  `StaffFirstName` VARCHAR(100) NULL,
  `StaffLastName` VARCHAR(100) NULL,
  `StaffPassword` VARCHAR(255) NULL,
  `StaffRoleID` INT NOT NULL DEFAULT 0,
  `Activated` TINYINT NOT NULL DEFAULT 0,
  `Deleted` TINYINT NOT NULL DEFAULT 0,
  PRIMARY KEY (`StaffID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `StaffShopData` (
  `StaffID` INT NOT NULL,
  `ProductLevelID` INT NOT NULL,
  PRIMARY KEY (`StaffID`, `ProductLevelID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `StaffPermission` (
  `StaffRoleID` INT NOT NULL,
  `PermissionItemID` INT NOT NULL,
  PRIMARY KEY (`StaffRoleID`, `PermissionItemID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- read as a single row (Rows[0]); no key named
CREATE TABLE `Property` (
  `CurrencySymbol` VARCHAR(10) NULL,
  `CurrencyCode` VARCHAR(10) NULL,
  `CurrencyName` VARCHAR(50) NULL,
  `CurrencyFormat` VARCHAR(50) NULL,
  `DateFormat` VARCHAR(50) NULL,
  `TimeFormat` VARCHAR(50) NULL,
  `QtyFormat` VARCHAR(50) NULL,
  `TotalDiscountRoundType` INT NOT NULL DEFAULT 0,
  `CalculateVatWhenFreeBill` INT NOT NULL DEFAULT 0
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `ProgramProperty` (
  `ProgramTypeID` INT NOT NULL,
  `PropertyID` INT NOT NULL,
  `KeyTypeID` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`ProgramTypeID`, `PropertyID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `ProgramPropertyValue` (
  `ProgramTypeID` INT NOT NULL,
  `PropertyID` INT NOT NULL,
  `KeyID` INT NOT NULL DEFAULT 0,
  `PropertyValue` INT NOT NULL DEFAULT 0,
  `PropertyTextValue` VARCHAR(255) NULL,
  PRIMARY KEY (`ProgramTypeID`, `PropertyID`, `KeyID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `Language` (
  `LangID` INT NOT NULL,
  `LangName` VARCHAR(50) NULL,
  `LangCode` VARCHAR(10) NULL,
  `IsAvailable` TINYINT NOT NULL DEFAULT 0,
  PRIMARY KEY (`LangID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- also spelled: provinces
CREATE TABLE `Provinces` (
  `ProvinceID` INT NOT NULL,
  `LangID` INT NOT NULL,
  `ProvinceName` VARCHAR(100) NULL,
  PRIMARY KEY (`ProvinceID`, `LangID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `WelcomeImage` (
  `WelcomeImageID` INT NOT NULL,
  `ProductLevelID` INT NOT NULL DEFAULT 0,
  `ImageFileName` VARCHAR(255) NULL,
  `ImageFileName2` VARCHAR(255) NULL,
  `ProductIDList` TEXT NULL,
  `Ordering` INT NULL,
  PRIMARY KEY (`WelcomeImageID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- optional: probed with SHOW TABLES LIKE
CREATE TABLE `SeatNoMapping` (
  `SeatID` INT NOT NULL,
  `SeatName` VARCHAR(50) NULL,
  PRIMARY KEY (`SeatID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- optional: probed with SHOW TABLES LIKE
CREATE TABLE `OrderGroupNoMapping` (
  `GroupNo` INT NOT NULL,
  `GroupNoName` VARCHAR(50) NULL,
  `GroupNoShortName` VARCHAR(20) NULL,
  PRIMARY KEY (`GroupNo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `ReceiptHeaderFooter` (
  `ProductLevelID` INT NOT NULL,
  `LineType` INT NOT NULL,
  `LineOrder` INT NOT NULL,
  `TextInLine` VARCHAR(255) NULL,
  PRIMARY KEY (`ProductLevelID`, `LineType`, `LineOrder`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `ShopExtData` (
  `ShopID` INT NOT NULL,
  `UUID` VARCHAR(100) NULL,
  `DeviceCode` VARCHAR(100) NULL,
  `LicenseCode` VARCHAR(255) NULL,
  `RegisterCode` VARCHAR(255) NULL,
  PRIMARY KEY (`ShopID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `Printers` (
  `PrinterID` INT NOT NULL,
  `PrinterName` VARCHAR(100) NULL,
  `PrinterTypeID` INT NOT NULL DEFAULT 0,
  `Deleted` TINYINT NOT NULL DEFAULT 0,
  PRIMARY KEY (`PrinterID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `BankName` (
  `BankNameID` INT NOT NULL,
  `BankName` VARCHAR(100) NULL,
  `Deleted` TINYINT NOT NULL DEFAULT 0,
  PRIMARY KEY (`BankNameID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `CreditCardType` (
  `CCTypeID` INT NOT NULL,
  `CreditCardType` VARCHAR(100) NULL,
  `Deleted` TINYINT NOT NULL DEFAULT 0,
  PRIMARY KEY (`CCTypeID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- only spelled in lower case; no column named
CREATE TABLE `edc_mappingbankdetail` (
  `EDCMappingID` INT NOT NULL,
  PRIMARY KEY (`EDCMappingID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `PayType` (
  `TypeID` INT NOT NULL,
  `PayTypeCode` VARCHAR(50) NULL,
  `PayType` VARCHAR(100) NULL,
  `DisplayName` VARCHAR(100) NULL,
  `PayTypeOrdering` INT NOT NULL DEFAULT 0,
  `IsAvailable` TINYINT NOT NULL DEFAULT 0,
  `IsOtherReceipt` TINYINT NOT NULL DEFAULT 0,
  `EDCType` VARCHAR(50) NULL,
  `Deleted` TINYINT NOT NULL DEFAULT 0,
  PRIMARY KEY (`TypeID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `PaymentTypeMaterialDocument` (
  `PayTypeID` INT NOT NULL,
  `SaleDocumentTypeID` INT NOT NULL,
  PRIMARY KEY (`PayTypeID`, `SaleDocumentTypeID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `PaymentAmountButton` (
  `PaymentAmountID` INT NOT NULL,
  `PaymentAmount` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `ButtonOrder` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`PaymentAmountID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `ReasonTextGroup` (
  `ReasonGroupID` INT NOT NULL,
  `ReasonGroupName` VARCHAR(100) NULL,
  PRIMARY KEY (`ReasonGroupID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `ReasonText` (
  `ReasonID` INT NOT NULL,
  `ReasonGroupID` INT NOT NULL DEFAULT 0,
  `ReasonText` VARCHAR(255) NULL,
  `Ordering` INT NOT NULL DEFAULT 0,
  `Deleted` TINYINT NOT NULL DEFAULT 0,
  PRIMARY KEY (`ReasonID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `SessionEndDayDetail` (
  `SessionDate` DATE NOT NULL,
  `ProductLevelID` INT NOT NULL,
  `IsEndDay` INT NOT NULL DEFAULT 0,
  `EndDayDateTime` DATETIME NULL,
  `TotalQtyReceipt` INT NOT NULL DEFAULT 0,
  `TotalAmountReceipt` DECIMAL(18,4) NOT NULL DEFAULT 0,
  KEY (`SessionDate`, `ProductLevelID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `Session` (
  `SessionID` INT NOT NULL,
  `ComputerID` INT NOT NULL DEFAULT 0,
  `OpenStaffID` INT NOT NULL DEFAULT 0,
  `CloseStaffID` INT NOT NULL DEFAULT 0,
  `OpenSessionDateTime` DATETIME NULL,
  `CloseSessionDateTime` DATETIME NULL,
  `SessionDate` DATE NULL,
  `OpenSessionAmount` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `CloseSessionAmount` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `SessionUpdateDate` DATETIME NULL,
  `ProductLevelID` INT NOT NULL,
  `IsEndDaySession` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`SessionID`, `ProductLevelID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- also spelled: MaxTransactionNO
CREATE TABLE `MaxTransactionNo` (
  `ComputerID` INT NOT NULL,
  `MaxTransactionNo` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`ComputerID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `QueueItemPPC` (
  `ShopID` INT NOT NULL,
  `QueueDate` DATE NOT NULL,
  `SaleMode` INT NOT NULL DEFAULT 1,
  `QueueIndex` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`ShopID`, `QueueDate`, `SaleMode`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- also spelled: ordertransactionfront
CREATE TABLE `OrderTransactionFront` (
  `TransactionID` INT NOT NULL,
  `ComputerID` INT NOT NULL,
  `OpenTime` DATETIME NULL,
  `OpenStaffID` INT NOT NULL DEFAULT 0,
  `DocType` INT NOT NULL DEFAULT 0,
  `ReceiptYear` INT NOT NULL DEFAULT 0,
  `ReceiptMonth` INT NOT NULL DEFAULT 0,
  `ReceiptID` INT NOT NULL DEFAULT 0,
  `SessionID` INT NOT NULL DEFAULT 0,
  `CloseComputerID` INT NOT NULL DEFAULT 0,
  `HasOrder` INT NOT NULL DEFAULT 0,
  `NoCustomer` INT NOT NULL DEFAULT 0,
  `SaleDate` DATE NULL,
  `ShopID` INT NOT NULL DEFAULT 0,
  `TransactionStatusID` INT NOT NULL DEFAULT 0,
  `SaleMode` INT NOT NULL DEFAULT 0,
  `MemberDiscountID` INT NOT NULL DEFAULT 0,
  `QueueName` VARCHAR(100) NULL,
  `TransactionNote` VARCHAR(255) NULL,
  `UpdateDate` DATETIME NULL,
  `TransactionName` VARCHAR(255) NULL,
  `CalculateProductFromMainPrice` INT NOT NULL DEFAULT 0,
  `NoPrintBillDetail` INT NOT NULL DEFAULT 0,
  `NoCustomerWhenOpen` INT NOT NULL DEFAULT 0,
  `TableID` INT NOT NULL DEFAULT 0,
  `BeginTime` DATETIME NULL,
  `EndTime` DATETIME NULL,
  `PrintWarningTime` DATETIME NULL,
  `PrintBeginTime` DATETIME NULL,
  `CallForCheckBill` INT NOT NULL DEFAULT 0,
  `IsSplitTransaction` INT NOT NULL DEFAULT 0,
  `Deleted` TINYINT NOT NULL DEFAULT 0,
  PRIMARY KEY (`TransactionID`, `ComputerID`),
  KEY `ix_ShopID_SaleDate` (`ShopID`, `SaleDate`),
  KEY `ix_TableID` (`TableID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- also spelled: ordertransaction
CREATE TABLE `OrderTransaction` (
  `TransactionID` INT NOT NULL,
  `ComputerID` INT NOT NULL,
  `OpenTime` DATETIME NULL,
  `OpenStaffID` INT NOT NULL DEFAULT 0,
  `DocType` INT NOT NULL DEFAULT 0,
  `ReceiptYear` INT NOT NULL DEFAULT 0,
  `ReceiptMonth` INT NOT NULL DEFAULT 0,
  `ReceiptID` INT NOT NULL DEFAULT 0,
  `SessionID` INT NOT NULL DEFAULT 0,
  `CloseComputerID` INT NOT NULL DEFAULT 0,
  `HasOrder` INT NOT NULL DEFAULT 0,
  `NoCustomer` INT NOT NULL DEFAULT 0,
  `SaleDate` DATE NULL,
  `ShopID` INT NOT NULL DEFAULT 0,
  `TransactionStatusID` INT NOT NULL DEFAULT 0,
  `SaleMode` INT NOT NULL DEFAULT 0,
  `MemberDiscountID` INT NOT NULL DEFAULT 0,
  `QueueName` VARCHAR(100) NULL,
  `TransactionNote` VARCHAR(255) NULL,
  `UpdateDate` DATETIME NULL,
  `PaidTime` DATETIME NULL,
  `PaidStaffID` INT NOT NULL DEFAULT 0,
  `StockInvID` INT NOT NULL DEFAULT 0,
  `TransactionVat` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `ServiceCharge` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `ServiceChargeVat` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `TransactionVatable` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `VatPercent` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `ServiceChargePercent` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `IsCalculateServiceCharge` INT NOT NULL DEFAULT 0,
  `VoidStaffID` INT NOT NULL DEFAULT 0,
  `VoidReason` VARCHAR(255) NULL,
  `VoidTime` DATETIME NULL,
  PRIMARY KEY (`TransactionID`, `ComputerID`),
  KEY `ix_ShopID_ReceiptYear_ReceiptMonth` (`ShopID`, `ReceiptYear`, `ReceiptMonth`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `OrderDetailFront` (
  `OrderDetailID` INT NOT NULL,
  `TransactionID` INT NOT NULL,
  `ComputerID` INT NOT NULL,
  `ProductID` INT NOT NULL DEFAULT 0,
  `ProductSetType` INT NOT NULL DEFAULT 0,
  `OrderStatusID` INT NOT NULL DEFAULT 0,
  `SaleMode` INT NOT NULL DEFAULT 1,
  `Amount` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `Price` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `RetailPrice` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `OrderStaffID` INT NOT NULL DEFAULT 0,
  `OrderComputerID` INT NOT NULL DEFAULT 0,
  `DiscountAllow` INT NOT NULL DEFAULT 0,
  `PrinterID` INT NOT NULL DEFAULT 0,
  `OrderTableID` INT NOT NULL DEFAULT 0,
  `VATType` INT NOT NULL DEFAULT 0,
  `HasServiceCharge` INT NOT NULL DEFAULT 0,
  `PrintStatus` INT NOT NULL DEFAULT 0,
  `Comment` VARCHAR(255) NULL,
  `StaffID` INT NOT NULL DEFAULT 0,
  `OrderGroupID` INT NOT NULL DEFAULT 0,
  `SubmitOrderDateTime` DATETIME NULL,
  `ProcessID` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`OrderDetailID`, `TransactionID`, `ComputerID`),
  KEY `ix_TransactionID_ComputerID` (`TransactionID`, `ComputerID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `OrderDetail` (
  `OrderDetailID` INT NOT NULL,
  `TransactionID` INT NOT NULL,
  `ComputerID` INT NOT NULL,
  `ProductID` INT NOT NULL DEFAULT 0,
  `ProductSetType` INT NOT NULL DEFAULT 0,
  `OrderStatusID` INT NOT NULL DEFAULT 0,
  `SaleMode` INT NOT NULL DEFAULT 1,
  `Amount` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `Price` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `RetailPrice` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `OrderStaffID` INT NOT NULL DEFAULT 0,
  `OrderComputerID` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`OrderDetailID`, `TransactionID`, `ComputerID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- the seven *Discount columns are summed in the bill totals; only EachProductOtherDiscount is inserted, so they need DEFAULT 0 or the sum is NULL
CREATE TABLE `OrderDiscountDetailFront` (
  `OrderDetailID` INT NOT NULL,
  `TransactionID` INT NOT NULL,
  `ComputerID` INT NOT NULL,
  `FoodID` INT NOT NULL DEFAULT 0,
  `MemberDiscount` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `StaffDiscount` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `CouponDiscount` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `OtherPercentDiscount` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `EachProductOtherDiscount` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `VoucherDiscount` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `PricePromotionDiscount` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `SalePrice` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `TotalRetailPrice` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `TotalPrice` DECIMAL(18,4) NOT NULL DEFAULT 0,
  PRIMARY KEY (`OrderDetailID`, `TransactionID`, `ComputerID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `OrderDiscountDetail` (
  `OrderDetailID` INT NOT NULL,
  `TransactionID` INT NOT NULL,
  `ComputerID` INT NOT NULL,
  `FoodID` INT NOT NULL DEFAULT 0,
  `MemberDiscount` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `StaffDiscount` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `CouponDiscount` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `OtherPercentDiscount` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `EachProductOtherDiscount` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `VoucherDiscount` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `PricePromotionDiscount` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `SalePrice` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `TotalRetailPrice` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `TotalPrice` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `SaleVat` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `SaleServiceCharge` DECIMAL(18,4) NOT NULL DEFAULT 0,
  PRIMARY KEY (`OrderDetailID`, `TransactionID`, `ComputerID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `OrderCommentLinkFront` (
  `TransactionID` INT NOT NULL,
  `ComputerID` INT NOT NULL,
  `OrderDetailID` INT NOT NULL,
  `ProductID` INT NOT NULL DEFAULT 0,
  `ProductCode` VARCHAR(50) NULL,
  `Amount` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `ProductSetType` INT NOT NULL DEFAULT 0,
  `ShopID` INT NOT NULL DEFAULT 0,
  `CommentForOrderID` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`TransactionID`, `ComputerID`, `OrderDetailID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- INSERT template never executed; ClassLibTableQueue reads its Amount and Price
CREATE TABLE `OrderCommentWithPriceDetail` (
  `TransactionID` INT NOT NULL,
  `ComputerID` INT NOT NULL,
  `OrderDetailID` INT NOT NULL,
  `ProductID` INT NOT NULL DEFAULT 0,
  `ProductSetType` INT NOT NULL DEFAULT 0,
  `OrderLinkID` INT NOT NULL DEFAULT 0,
  `Amount` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `Price` DECIMAL(18,4) NOT NULL DEFAULT 0,
  KEY `ix_TransactionID_ComputerID_OrderLinkID` (`TransactionID`, `ComputerID`, `OrderLinkID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `OrderProductSetLinkDetailFront` (
  `OrderDetailID` INT NOT NULL,
  `TransactionID` INT NOT NULL,
  `ComputerID` INT NOT NULL,
  `ProductID` INT NOT NULL DEFAULT 0,
  `OrderLinkID` INT NOT NULL DEFAULT 0,
  `PGroupID` INT NOT NULL DEFAULT 0,
  `SetGroupNo` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`OrderDetailID`, `TransactionID`, `ComputerID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `OrderProcessDetailFront` (
  `ProcessID` INT NOT NULL,
  `SubmitOrderDateTime` DATETIME NULL,
  `FinishDateTime` DATETIME NULL,
  `ProcessStatusID` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`ProcessID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `PayDetail` (
  `PayDetailID` INT NOT NULL,
  `TransactionID` INT NOT NULL,
  `ComputerID` INT NOT NULL,
  `PayTypeID` INT NOT NULL DEFAULT 0,
  `Amount` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `CreditCardNo` VARCHAR(50) NULL,
  `ExpireMonth` INT NOT NULL DEFAULT 0,
  `ExpireYear` INT NOT NULL DEFAULT 0,
  `BankName` INT NOT NULL DEFAULT 0,
  `CreditCardType` INT NOT NULL DEFAULT 0,
  `PaymentVat` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `CardHolderName` VARCHAR(255) NULL,
  `ApproveCode` VARCHAR(50) NULL,
  PRIMARY KEY (`PayDetailID`, `TransactionID`, `ComputerID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `PayDetailDefaultPayAmount` (
  `TransactionID` INT NOT NULL,
  `ComputerID` INT NOT NULL,
  `DefaultPayAmount` DECIMAL(18,4) NOT NULL DEFAULT 0,
  PRIMARY KEY (`TransactionID`, `ComputerID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- also spelled: tableno
CREATE TABLE `TableNo` (
  `TableID` INT NOT NULL,
  `ZoneID` INT NOT NULL DEFAULT 0,
  `TableName` VARCHAR(50) NULL,
  `Capacity` INT NOT NULL DEFAULT 0,
  `Status` INT NOT NULL DEFAULT 0,
  `TableNumber` INT NOT NULL DEFAULT 0,
  `CurrentAccessComputer` INT NOT NULL DEFAULT 0,
  `Deleted` TINYINT NOT NULL DEFAULT 0,
  PRIMARY KEY (`TableID`),
  KEY `ix_ZoneID` (`ZoneID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `TableZone` (
  `ZoneID` INT NOT NULL,
  `ZoneName` VARCHAR(100) NULL,
  `ShopID` INT NOT NULL DEFAULT 0,
  `Deleted` TINYINT NOT NULL DEFAULT 0,
  PRIMARY KEY (`ZoneID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `TableNoForOrder` (
  `InputID` INT NOT NULL AUTO_INCREMENT,
  `TransactionID` INT NOT NULL,
  `ComputerID` INT NOT NULL,
  `TableNo` INT NOT NULL DEFAULT 0,
  `HistoryTrack` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`InputID`),
  KEY `ix_TransactionID_ComputerID` (`TransactionID`, `ComputerID`),
  KEY `ix_TableNo` (`TableNo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `Kds_RefreshDisplayData` (
  `RefreshFromComputerID` INT NOT NULL DEFAULT 0,
  `InsertDate` DATETIME NULL,
  `IPAddress` VARCHAR(50) NULL,
  KEY `ix_RefreshFromComputerID` (`RefreshFromComputerID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `KDSTransactionDetailFront` (
  `TransactionID` INT NOT NULL,
  `ComputerID` INT NOT NULL,
  `ShopID` INT NOT NULL DEFAULT 0,
  `SaleDate` DATE NULL,
  `KDSStatus` INT NOT NULL DEFAULT 0,
  `StartDateTime` DATETIME NULL,
  `FinishDateTime` DATETIME NULL,
  `FinishStaffID` INT NOT NULL DEFAULT 0,
  `TransactionName` VARCHAR(255) NULL,
  `QueueName` VARCHAR(100) NULL,
  KEY `ix_TransactionID_ComputerID` (`TransactionID`, `ComputerID`),
  KEY `ix_ShopID_SaleDate` (`ShopID`, `SaleDate`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `KDSStatus` (
  `KDSStatusID` INT NOT NULL,
  `DisplayName` VARCHAR(100) NULL,
  PRIMARY KEY (`KDSStatusID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `KDS_SaleModePropertySetting` (
  `SaleMode` INT NOT NULL,
  `DisplayTimeInScreenAfterFinish` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`SaleMode`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `QueueCustomerFront` (
  `QueueID` INT NOT NULL,
  `ShopID` INT NOT NULL,
  `QueueIndex` INT NOT NULL DEFAULT 0,
  `QueueGroupID` INT NOT NULL DEFAULT 0,
  `CustomerName` VARCHAR(255) NULL,
  `NoOfCustomer` INT NOT NULL DEFAULT 0,
  `QueueDate` DATE NULL,
  `QueueStatusID` INT NOT NULL DEFAULT 0,
  `QueueNote` VARCHAR(50) NULL,
  `InsertDateTime` DATETIME NULL,
  `UpdateDateTime` DATETIME NULL,
  `CheckInDateTime` DATETIME NULL,
  `TransactionID` INT NOT NULL DEFAULT 0,
  `ComputerID` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`QueueID`, `ShopID`),
  KEY `ix_ShopID_QueueDate` (`ShopID`, `QueueDate`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- filled by INSERT INTO QueueCustomer (SELECT * FROM QueueCustomerFront ...): column count and order must match QueueCustomerFront exactly
CREATE TABLE `QueueCustomer` (
  `QueueID` INT NOT NULL,
  `ShopID` INT NOT NULL,
  `QueueIndex` INT NOT NULL DEFAULT 0,
  `QueueGroupID` INT NOT NULL DEFAULT 0,
  `CustomerName` VARCHAR(255) NULL,
  `NoOfCustomer` INT NOT NULL DEFAULT 0,
  `QueueDate` DATE NULL,
  `QueueStatusID` INT NOT NULL DEFAULT 0,
  `QueueNote` VARCHAR(50) NULL,
  `InsertDateTime` DATETIME NULL,
  `UpdateDateTime` DATETIME NULL,
  `CheckInDateTime` DATETIME NULL,
  `TransactionID` INT NOT NULL DEFAULT 0,
  `ComputerID` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`QueueID`, `ShopID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `QueueCustomerMaxNo` (
  `ShopID` INT NOT NULL,
  `QueueGroupID` INT NOT NULL,
  `QueueDate` DATE NOT NULL,
  `MaxQueueIndex` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`ShopID`, `QueueGroupID`, `QueueDate`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `Param_SaleDateWeekType` (
  `SaleDate` DATE NOT NULL,
  `ShopID` INT NOT NULL,
  `WeekNameID` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`SaleDate`, `ShopID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `Param_TimeRange` (
  `TimeRangeID` INT NOT NULL,
  `TimeMinute` INT NOT NULL,
  `AlertAlmostFinish` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`TimeRangeID`, `TimeMinute`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `Members` (
  `MemberID` INT NOT NULL,
  `MemberGroupID` INT NOT NULL DEFAULT 0,
  `MemberCode` VARCHAR(50) NULL,
  `MemberPassword` VARCHAR(255) NULL,
  `MemberGender` INT NOT NULL DEFAULT 0,
  `MemberFirstName` VARCHAR(100) NULL,
  `MemberLastName` VARCHAR(100) NULL,
  `MemberAddress1` VARCHAR(255) NULL,
  `MemberAddress2` VARCHAR(255) NULL,
  `MemberCity` VARCHAR(100) NULL,
  `MemberProvince` INT NULL,
  `MemberZipCode` VARCHAR(20) NULL,
  `MemberTelephone` VARCHAR(50) NULL,
  `MemberMobile` VARCHAR(50) NULL,
  `MemberFax` VARCHAR(50) NULL,
  `MemberEmail` VARCHAR(100) NULL,
  `MemberAdditional` TEXT NULL,
  `MemberBirthday` DATE NULL,
  `MemberExpiration` DATE NULL,
  `Activated` TINYINT NOT NULL DEFAULT 0,
  `MemberStatus` INT NOT NULL DEFAULT 0,
  `InputBy` INT NOT NULL DEFAULT 0,
  `InputDate` DATETIME NULL,
  `UpdateBy` INT NOT NULL DEFAULT 0,
  `UpdateDate` DATETIME NULL,
  `Deleted` TINYINT NOT NULL DEFAULT 0,
  PRIMARY KEY (`MemberID`),
  KEY `ix_MemberCode` (`MemberCode`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `MemberGroup` (
  `MemberGroupID` INT NOT NULL,
  `MemberGroupCode` VARCHAR(50) NULL,
  `MemberGroupName` VARCHAR(255) NULL,
  `Deleted` TINYINT NOT NULL DEFAULT 0,
  PRIMARY KEY (`MemberGroupID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `RewardPointSummary` (
  `MemberID` INT NOT NULL,
  `TotalPoint` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `UpdateDate` DATETIME NULL,
  PRIMARY KEY (`MemberID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `FC_TransactionFront` (
  `TransactionID` INT NOT NULL,
  `ComputerID` INT NOT NULL,
  `TranStatus` INT NOT NULL DEFAULT 0,
  `SaleDate` DATE NULL,
  `TranUUID` VARCHAR(50) NULL,
  PRIMARY KEY (`TransactionID`, `ComputerID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `FC_TranDetailFront` (
  `TransactionID` INT NOT NULL,
  `ComputerID` INT NOT NULL,
  `CardNo` VARCHAR(50) NULL,
  KEY `ix_TransactionID_ComputerID` (`TransactionID`, `ComputerID`),
  KEY `ix_CardNo` (`CardNo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `FC_CardHistory` (
  `HistoryID` INT NOT NULL,
  `TranUUID` VARCHAR(50) NULL,
  `CardID` INT NOT NULL DEFAULT 0,
  `CardNo` VARCHAR(50) NULL,
  `TransactionID` INT NOT NULL DEFAULT 0,
  `ComputerID` INT NOT NULL DEFAULT 0,
  `ShopID` INT NOT NULL DEFAULT 0,
  `SaleDate` DATE NULL,
  `ReceiptNo` VARCHAR(50) NULL,
  `PreviousBalance` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `TranAmount` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `DocType` INT NOT NULL DEFAULT 0,
  `StaffID` INT NOT NULL DEFAULT 0,
  `InsertDate` DATETIME NULL,
  PRIMARY KEY (`HistoryID`),
  KEY `ix_TranUUID` (`TranUUID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `FC_CardInfo` (
  `CardID` INT NOT NULL,
  `CardNo` VARCHAR(50) NULL,
  PRIMARY KEY (`CardID`),
  KEY `ix_CardNo` (`CardNo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- also joined in the separate 'promiseregister' database
CREATE TABLE `Merchant_Profile` (
  `MerchantID` INT NOT NULL,
  `MerchantCode` VARCHAR(50) NULL,
  `MerchantName` VARCHAR(255) NULL,
  `Deleted` TINYINT NOT NULL DEFAULT 0,
  PRIMARY KEY (`MerchantID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- also joined in the separate 'promiseregister' database
CREATE TABLE `Brand_Profile` (
  `BrandID` INT NOT NULL,
  `MerchantID` INT NOT NULL DEFAULT 0,
  `BrandCode` VARCHAR(50) NULL,
  `BrandName` VARCHAR(255) NULL,
  `Deleted` TINYINT NOT NULL DEFAULT 0,
  PRIMARY KEY (`BrandID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `Profile_Device` (
  `DeviceUUID` VARCHAR(100) NOT NULL,
  `ShopID` INT NOT NULL DEFAULT 0,
  `CurrentSwVersion` VARCHAR(50) NULL,
  `CurrentDbVersion` VARCHAR(50) NULL,
  `LastConnection` DATETIME NULL,
  `SubscribeExpireDate` DATE NULL,
  `LockExpireDate` DATE NULL,
  `NewSwVersion` VARCHAR(50) NULL,
  `NewSwDownloadUrl` VARCHAR(255) NULL,
  PRIMARY KEY (`DeviceUUID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `Profile_Shop` (
  `ShopID` INT NOT NULL,
  `BrandID` INT NOT NULL DEFAULT 0,
  `ServerIP` VARCHAR(100) NULL,
  `ServerVirtualDir` VARCHAR(100) NULL,
  PRIMARY KEY (`ShopID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `Profile_Brand` (
  `BrandID` INT NOT NULL,
  PRIMARY KEY (`BrandID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `EDC_PaymentInfo` (
  `TransactionID` INT NOT NULL DEFAULT 0,
  `ComputerID` INT NOT NULL DEFAULT 0,
  `ShopID` INT NOT NULL DEFAULT 0,
  `PaymentAmount` VARCHAR(20) NULL,
  `EDC_MerchantName` VARCHAR(255) NULL,
  `EDC_TransactionDate` VARCHAR(6) NULL,
  `EDC_TransactionTime` VARCHAR(6) NULL,
  `EDC_ApprovalCode` VARCHAR(50) NULL,
  `EDC_InvoiceNo` VARCHAR(50) NULL,
  `EDC_TerminalID` VARCHAR(50) NULL,
  `EDC_CardIssueID` VARCHAR(50) NULL,
  `EDC_MerchantNo` VARCHAR(50) NULL,
  `EDC_CardIssueName` VARCHAR(100) NULL,
  `EDC_CreditCardNo` VARCHAR(50) NULL,
  `EDC_CardExpireDate` VARCHAR(10) NULL,
  `EDC_ReferenceNo` VARCHAR(50) NULL,
  `EDC_CardHolderName` VARCHAR(255) NULL,
  `EDC_ResponseText` VARCHAR(255) NULL,
  `UpdateDateTime` DATETIME NULL,
  KEY `ix_TransactionID_ComputerID` (`TransactionID`, `ComputerID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- only spelled in lower case; select * rows are passed through
CREATE TABLE `mykitchenconfig` (
  `ShopID` INT NOT NULL,
  `ComputerID` INT NOT NULL,
  PRIMARY KEY (`ShopID`, `ComputerID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- only spelled in lower case; no column named
CREATE TABLE `advertisement` (
  `AdvertisementID` INT NOT NULL,
  PRIMARY KEY (`AdvertisementID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;


-- Promotions that POSWebManageTransaction.ExportPromotionDataToDataSet exports for a shop and sale date
CREATE TABLE `PromotionPriceGroup` (
  `PriceGroupID` INT NOT NULL,
  `ProductLevelID` INT NOT NULL DEFAULT 0,
  `TypeID` INT NOT NULL DEFAULT 0,
  `PromotionCode` VARCHAR(50) NULL,
  `PromotionName` VARCHAR(255) NULL,
  `ButtonName` VARCHAR(255) NULL,
  `CouponHeader` VARCHAR(255) NULL,
  `PriceFromDate` DATETIME NULL,
  `PriceToDate` DATETIME NULL,
  `PriceFromTime` DATETIME NULL,
  `PriceToTime` DATETIME NULL,
  `WeeklyString` VARCHAR(50) NULL,
  `MonthlyString` VARCHAR(100) NULL,
  `AllowOtherPromo` INT NOT NULL DEFAULT 0,
  `VoucherAmount` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `OverPrice` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `AmountType` INT NOT NULL DEFAULT 0,
  `Activated` TINYINT NOT NULL DEFAULT 1,
  `Deleted` TINYINT NOT NULL DEFAULT 0,
  PRIMARY KEY (`PriceGroupID`),
  KEY `ix_ProductLevelID` (`ProductLevelID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `PromotionProductDiscount` (
  `PriceGroupID` INT NOT NULL,
  `ProductID` INT NOT NULL,
  `SaleMode` INT NOT NULL DEFAULT 0,
  `DiscountAmount` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `DiscountPercent` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `AmountOrPercent` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`PriceGroupID`, `ProductID`, `SaleMode`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Pairs of products that may not be on one bill (POSWebManageTransaction.CheckValidNotOrderTogether)
CREATE TABLE `ProductNotOrderTogether` (
  `ProductID` INT NOT NULL,
  `NotOrderWithProductID` INT NOT NULL,
  PRIMARY KEY (`ProductID`, `NotOrderWithProductID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Reasons given for a table move or a void (ClassLibTableTrans): one row a reason ID;
-- OrderDetailID 0 for a move of the whole bill
CREATE TABLE `OrderReasonFront` (
  `ReasonFrontID` INT NOT NULL AUTO_INCREMENT,
  `TransactionID` INT NOT NULL,
  `ComputerID` INT NOT NULL,
  `OrderDetailID` INT NOT NULL DEFAULT 0,
  `TableID` INT NOT NULL DEFAULT 0,
  `ReasonID` INT NOT NULL DEFAULT 0,
  `ReasonText` VARCHAR(255) NULL,
  `StaffID` INT NOT NULL DEFAULT 0,
  `InsertDateTime` DATETIME NULL,
  PRIMARY KEY (`ReasonFrontID`),
  KEY `ix_Transaction` (`TransactionID`, `ComputerID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- A device's cash drawn out or returned (POSConvertDataFromMPOS), with its lines
CREATE TABLE `CashInOutTransaction` (
  `TransactionID` INT NOT NULL,
  `ComputerID` INT NOT NULL,
  `ShopID` INT NOT NULL DEFAULT 0,
  `UDID` VARCHAR(100) NULL,
  `CashOutDate` DATE NULL,
  `StaffID` INT NOT NULL DEFAULT 0,
  `CashOutDateTime` DATETIME NULL,
  `DocType` INT NOT NULL DEFAULT 0,
  `ReceiptYear` INT NOT NULL DEFAULT 0,
  `ReceiptMonth` INT NOT NULL DEFAULT 0,
  `ReceiptID` INT NOT NULL DEFAULT 0,
  `ReceiptNo` VARCHAR(50) NULL,
  `SessionID` INT NOT NULL DEFAULT 0,
  `TotalPrice` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `StatusID` INT NOT NULL DEFAULT 0,
  `Movement` INT NOT NULL DEFAULT 0,
  `CashOutNote` VARCHAR(255) NULL,
  `VoidStaffID` INT NOT NULL DEFAULT 0,
  `VoidReason` VARCHAR(255) NULL,
  `VoidDateTime` DATETIME NULL,
  PRIMARY KEY (`TransactionID`, `ComputerID`),
  KEY `ix_ShopDate` (`ShopID`, `CashOutDate`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `CashInOutDetail` (
  `TransactionID` INT NOT NULL,
  `ComputerID` INT NOT NULL,
  `OrderID` INT NOT NULL DEFAULT 0,
  `ProductID` INT NOT NULL DEFAULT 0,
  `CashOutPrice` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `CashOutType` INT NOT NULL DEFAULT 0,
  `StatusID` INT NOT NULL DEFAULT 0,
  KEY `ix_Transaction` (`TransactionID`, `ComputerID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Stock documents a device sends (POSConvertDataFromMPOS), with their product lines
CREATE TABLE `InventoryDocument` (
  `DocumentID` INT NOT NULL,
  `ShopID` INT NOT NULL,
  `UDID` VARCHAR(100) NULL,
  `DocumentTypeID` INT NOT NULL DEFAULT 0,
  `DocumentYear` INT NOT NULL DEFAULT 0,
  `DocumentMonth` INT NOT NULL DEFAULT 0,
  `DocumentNo` INT NOT NULL DEFAULT 0,
  `DocumentDate` DATETIME NULL,
  `UpdateBy` INT NOT NULL DEFAULT 0,
  `UpdateDate` DATETIME NULL,
  `DocumentStatus` INT NOT NULL DEFAULT 0,
  `DocumentRemark` VARCHAR(255) NULL,
  PRIMARY KEY (`DocumentID`, `ShopID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `InventoryDocumentDetail` (
  `DocumentID` INT NOT NULL,
  `ShopID` INT NOT NULL,
  `LineNo` INT NOT NULL,
  `ProductID` INT NOT NULL DEFAULT 0,
  `ProductUnit` INT NOT NULL DEFAULT 0,
  `ProductAmount` DECIMAL(18,4) NOT NULL DEFAULT 0,
  PRIMARY KEY (`DocumentID`, `ShopID`, `LineNo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Order lines in an order summary that the tablet prints itself (POSWebManageTransaction.JobOrder_*):
-- a summary group a fetch, marked printed when the tablet reports it
CREATE TABLE `JobOrderSummary` (
  `TransactionID` INT NOT NULL,
  `ComputerID` INT NOT NULL,
  `GroupNo` INT NOT NULL,
  `OrderDetailID` INT NOT NULL,
  `IsPrinted` TINYINT NOT NULL DEFAULT 0,
  PRIMARY KEY (`TransactionID`, `ComputerID`, `GroupNo`, `OrderDetailID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- The barcodes printed on tables (POSWebManageTransaction.TableBarCode_*)
CREATE TABLE `TableBarCode` (
  `TableBarCodeID` INT NOT NULL,
  `BarCode` VARCHAR(100) NOT NULL,
  `TableID` INT NOT NULL DEFAULT 0,
  `ShopID` INT NOT NULL DEFAULT 0,
  `Deleted` TINYINT NOT NULL DEFAULT 0,
  PRIMARY KEY (`TableBarCodeID`),
  KEY `ix_BarCode` (`BarCode`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
