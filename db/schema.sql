-- The tables and columns that the price group page reads and writes, and its one setting.
CREATE TABLE IF NOT EXISTS ProgramPropertyValue (
    ProgramTypeID INT NOT NULL,
    PropertyID INT NOT NULL,
    KeyID INT NOT NULL,
    PropertyValue VARCHAR(255) NOT NULL,
    PRIMARY KEY (ProgramTypeID, PropertyID, KeyID)
);

CREATE TABLE IF NOT EXISTS salemode (
    SaleModeID INT NOT NULL PRIMARY KEY,
    Deleted TINYINT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS products (
    ProductID INT NOT NULL PRIMARY KEY,
    Deleted TINYINT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS productprice (
    ProductPriceID INT NOT NULL PRIMARY KEY,
    ProductID INT NOT NULL,
    ProductPrice DECIMAL(18,2),
    MainPrice TINYINT,
    SaleMode INT NOT NULL,
    PriceRemark VARCHAR(255),
    PrepaidPrice DECIMAL(18,2),
    AddingFromBranch INT NOT NULL DEFAULT 0,
    FromDate DATE NOT NULL,
    ToDate DATE NOT NULL
);

CREATE TABLE IF NOT EXISTS productpricegroup (
    PriceGroupID INT NOT NULL PRIMARY KEY,
    PriceGroupName VARCHAR(255) NOT NULL,
    Deleted TINYINT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS productpricegroupdate (
    PriceGroupDateID INT NOT NULL,
    PriceGroupID INT NOT NULL,
    FromDate DATE NOT NULL,
    ToDate DATE NOT NULL,
    Deleted TINYINT NOT NULL DEFAULT 0,
    PRIMARY KEY (PriceGroupDateID, PriceGroupID)
);

CREATE TABLE IF NOT EXISTS productpricegroupdata (
    PriceGroupDateID INT NOT NULL,
    PriceGroupID INT NOT NULL,
    ProductPriceID INT NOT NULL PRIMARY KEY,
    ProductID INT NOT NULL,
    ProductPrice DECIMAL(18,2),
    MainPrice TINYINT,
    SaleMode INT NOT NULL,
    PriceRemark VARCHAR(255),
    PrepaidPrice DECIMAL(18,2),
    AddingFromBranch INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS productpricegroupshop (
    PriceGroupID INT NOT NULL
);

INSERT IGNORE INTO ProgramPropertyValue (ProgramTypeID, PropertyID, KeyID, PropertyValue) VALUES (2, 14, 1, '2');
