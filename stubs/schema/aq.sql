-- Plain schema of the Advanced Quoter files that AQProcessor opens through the Access stand-in
-- (aqqte, aqqtet, AQPartLog, aqesttot, aqjobet2 and aqcred .mdb, beside its databasePath): just
-- the tables and columns that its SQL names. The same schema serves each of the six files.
CREATE TABLE ovd (
    Est_no INTEGER, Job_no INTEGER, Year TEXT, Vehicle TEXT, Model TEXT, Transmission TEXT,
    Color TEXT, Vin TEXT, Claim_no TEXT, Est_by TEXT, Owner TEXT, Rego TEXT,
    Part_ord_date TEXT, Part_ord_no TEXT, Part_sup TEXT, Part_to_come INTEGER, Part_to_come_date TEXT,
    Part_return_no INTEGER, Part_return_date TEXT, Est_amt REAL, Est_total REAL
);
CREATE TABLE qtet (
    LnSeq INTEGER PRIMARY KEY AUTOINCREMENT, Est_no INTEGER, Supp_no TEXT, Part_Qty INTEGER,
    Part_cc TEXT, Part_cc_ln INTEGER, Desp TEXT, Part_no TEXT, Part_list REAL, Adj_part_amt REAL,
    part_unit_list REAL, Part_trade REAL, Part_ord_status TEXT, Part_ord_date TEXT, Part_rec_qty INTEGER,
    Part_ord_cred TEXT, Remarks TEXT, Part_Remarks TEXT, Part_tax_PC REAL, Tax_code TEXT, Part_ass TEXT
);
CREATE TABLE PartLog (
    Est_No INTEGER, OrderNo INTEGER, CompanyCode TEXT, CompanyName TEXT, OrderDate TEXT,
    OrdType TEXT, TransType TEXT, OrdQty INTEGER, InvTot REAL, sInvNum TEXT
);
CREATE TABLE QteTotal (
    EstNo INTEGER,
    EAmt_Lbr REAL, EAmt_FG REAL, EAmt_Sub REAL, EAmt_PM REAL, EAmt_BM REAL,
    EAmt_Parts REAL, EAmt_Tax1 REAL, EAmt_Tax2 REAL, EAmt_Total REAL,
    AAmt_Lbr REAL, AAmt_FG REAL, AAmt_Sub REAL, AAmt_PM REAL, AAmt_BM REAL,
    AAmt_Parts REAL, AAmt_Tax1 REAL, AAmt_Tax2 REAL, AAmt_Total REAL
);
CREATE TABLE JobPart (
    Est_no INTEGER, Job_no INTEGER, iType INTEGER, CompanyName TEXT, Buy REAL, Sell REAL,
    Invc_no TEXT, Invd_d TEXT, InvTot REAL
);
CREATE TABLE CompanyDetails (CompanyCode TEXT, CompanyName TEXT, GLCode TEXT);
