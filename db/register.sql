-- The register database (promiseregister) that ClassLibPOS.GetCallenorDbConnection opens for
-- WSiOrder_JSON_GetRegisterLicense: device licences with the job, merchant, brand and shop they
-- belong to.
SET NAMES utf8mb4;

CREATE TABLE `Job_Module_License_List` (
  `JobModuleID` INT NOT NULL,
  `DeviceUUID` VARCHAR(100) NULL,
  `LicenseCode` VARCHAR(255) NULL,
  `DeviceKeyCode` VARCHAR(255) NULL,
  `RegisterCode` VARCHAR(255) NULL,
  KEY `ix_DeviceUUID` (`DeviceUUID`),
  KEY `ix_JobModuleID` (`JobModuleID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `Job_Module_List` (
  `JobModuleID` INT NOT NULL,
  `JobID` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`JobModuleID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `Job_Info` (
  `JobID` INT NOT NULL,
  `MerchantID` INT NOT NULL DEFAULT 0,
  `BrandID` INT NOT NULL DEFAULT 0,
  `ProductLevelID` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`JobID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `Merchant_Profile` (
  `MerchantID` INT NOT NULL,
  `MerchantName` VARCHAR(255) NULL,
  PRIMARY KEY (`MerchantID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `Brand_Profile` (
  `BrandID` INT NOT NULL,
  `BrandName` VARCHAR(255) NULL,
  PRIMARY KEY (`BrandID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `ProductLevel` (
  `ProductLevelID` INT NOT NULL,
  `ProductLevelName` VARCHAR(255) NULL,
  PRIMARY KEY (`ProductLevelID`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
