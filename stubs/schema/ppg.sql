-- Plain schema of the quote package database that PPGProcessor and its subclasses (QP, VQSIGEN, CQ)
-- open through the Access stand-in: just the tables and columns that they read and write.
-- Quotes.ImportStatus flags a quote to send; its columns carry the HeaderLines names.
CREATE TABLE Quotes (
    QuoteNo TEXT PRIMARY KEY, ImportStatus TEXT,
    ClaimNo TEXT, CustName TEXT, EstimatorName TEXT, Rego TEXT, VINNo TEXT,
    VehMake TEXT, VehModel TEXT, VehModelNo TEXT, VehSeries TEXT, VehBodyStyle TEXT,
    VehColour TEXT, VehTransmission TEXT, VehMonth TEXT, VehYear TEXT
);
-- QuoteLines carry the DataLines names, and what orders and price updates write back.
CREATE TABLE QuoteLines (
    LineNo INTEGER PRIMARY KEY AUTOINCREMENT, QuoteNo TEXT,
    AddlQuoteNo TEXT, LineQty TEXT, ItemType TEXT, Description TEXT, TradePrice TEXT, PartNR TEXT,
    Remarks TEXT, OrderState TEXT, RateAmount TEXT, PartType TEXT
);
-- PurchaseOrders carry the names of PCGeneric.PurchaseOrderHeader.
CREATE TABLE PurchaseOrders (
    poId TEXT PRIMARY KEY, purchaseOrderNumber TEXT, purchaseOrderDate TEXT, purchaseOrderStatus TEXT,
    quoteNumber TEXT, isCredit TEXT, CostTotalValue TEXT, saleTotalValue TEXT,
    supplierId TEXT, supplierName TEXT, supplierABN TEXT, supplierAddress TEXT, supplierSuburb TEXT,
    supplierPostcode TEXT, supplierState TEXT, supplierCountry TEXT, supplierPhone TEXT,
    supplierFax TEXT, supplierEmail TEXT
);
