-- Plain schema of the database that O4BProcessor opens through the Access stand-in: the tables
-- and columns that its SQL names, so that its constructor's column checks pass.
CREATE TABLE Quotations (
    [Sales Order Number] TEXT, Registration TEXT, Make TEXT, Model TEXT, [Body Type] TEXT,
    [Nb Doors] TEXT, Colour TEXT, [VIN Number] TEXT, [MF Date] TEXT, [MF Year] TEXT,
    Transmission TEXT, OwnersName TEXT, AssName TEXT, [Claim No] TEXT
);
CREATE TABLE [Quotation Parts] (
    PItemNo INTEGER PRIMARY KEY AUTOINCREMENT, [Sales Order Number] TEXT, ItemNo INTEGER, Qty REAL,
    PartType TEXT, Description TEXT, [Assessor Note] TEXT, RollFwd INTEGER, PartNo TEXT, Cost REAL,
    List REAL, [Orig List] REAL, TaxRate REAL, TaxCode TEXT, Tag INTEGER, AItemNo INTEGER, Category TEXT,
    PTypeOfMarkup TEXT, PDoesListPriceIncludeMarkup TEXT, PMarkupPercentage TEXT
);
CREATE TABLE [Purchase Order] (
    [Purchase Order Number] TEXT, [Purchase Type] TEXT, [Job Number] TEXT, [Supplier Number] TEXT,
    [PO Date] TEXT, [Inv Date] TEXT, [Due Date] TEXT, [Ship To Contact] TEXT, [Bill To Contact] TEXT,
    [Ordered By] TEXT, Terms TEXT, FOB TEXT, [Ship Date] TEXT, [Shipped Via] TEXT, [Approved by] TEXT,
    [Approved date] TEXT, [Tax Rate Freight] REAL, [Tax Code Freight] TEXT, [Tax Rate Other] REAL,
    [Tax Code Other] TEXT, Freight REAL, Other REAL, GSTFreight REAL, GSTOther REAL, GSTTotal REAL,
    Received INTEGER, Paid INTEGER, [Ship Customer Display] INTEGER, [Bill Customer Display] INTEGER,
    Comments TEXT, [Your Ref] TEXT, PItemNo TEXT
);
CREATE TABLE Indents (
    JobNo TEXT, OrderDate TEXT, OrderNo TEXT, ItemNo INTEGER, Qty REAL, Description TEXT, Supplier TEXT,
    PartNo TEXT, OrigCost REAL, Cost REAL, List REAL, Retail REAL, Ordered INTEGER, Supplied INTEGER,
    [Sales Order Number] TEXT, MarkUpToggle INTEGER, MarkUpRate REAL, MarkUpAmt REAL, Discount REAL,
    Tag INTEGER, ParentItemNo INTEGER, InvoiceNo TEXT, InvoiceDate TEXT, TaxRate REAL, TaxCode TEXT,
    Processed INTEGER, GSTSelector INTEGER, GSTRate REAL, [Reason for Credit] TEXT,
    [Excl from Invoice] INTEGER, AcctOwner INTEGER, PItemNo INTEGER
);
CREATE TABLE Jobs (jobNo INTEGER, QuoteNo TEXT);
CREATE TABLE Suppliers ([Supplier Number] TEXT, [Supplier Name] TEXT, Active INTEGER);
