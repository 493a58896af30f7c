/*
 * Runs the quote packages end to end against Access databases and recorded service calls, and
 * checks single rules through small subclasses. Each end-to-end test seeds a folder of databases
 * or files and registers clients with Env.client. It then runs them through PCGenericTests.run and
 * reads back both the databases and the call record that Env.record returns per client. The AQ,
 * O4B and XML tests cover sending quotes and accounts, writing received orders and applying price
 * updates. The rules tests call protected members directly through AQRules and the price-update
 * classes. aqFiles is shared by the AQ end-to-end and rules tests, so both see quote 5001 with job
 * 7001.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVVOVANDatabase;
using EvviLia.BrilavelService;
using PCGeneric.QuotePackages;
using PCGeneric.QuotePackages.AQ;
using PCGeneric.QuotePackages.CQ;
using PCGeneric.QuotePackages.QP;
using PCGeneric.QuotePackages.VQSIGEN;
using Xunit;

namespace Tests
{
    public class PackageTests
    {
        /// <summary>
        /// Exposes protected AQProcessor members as public wrappers with fixed arguments, so the
        /// rules test can call them on the quote that aqFiles seeds.
        /// </summary>
        class AQRules : AQProcessor
        {
            public AQRules(string path) : base("AQRULES", path, "", 0) { }
            /// <summary>
            /// The header is built with only poNumber and isCredit set, so the version found
            /// depends on those two fields alone.
            /// </summary>
            public int version(string poNumber, string isCredit) { return getVersion(new PurchaseOrderHeader_V2 { poNumber = poNumber, isCredit = isCredit }); }
            public HeaderLines vehicle(string year, string vehicle)
            {
                Dictionary<string, string> row = new Dictionary<string, string> { { "Year", year }, { "Vehicle", vehicle }, { "Model", "MODEL" } };
                // The date details are parsed first and their result is passed into the vehicle
                // parse, so one HeaderLines holds both the month and year and the make and model
                // fields. Model is fixed so the one-word case shows where it is taken from.
                return parseHeaderVehicleDetails(parseHeaderDateDetails(new HeaderLines(), row), row);
            }
            /// <summary>
            /// Always checks against quote 5001, the quote aqFiles seeds, so the draft item
            /// statuses come from its qtet lines.
            /// </summary>
            public bool oldStatus(string remote, string draftItemId) { return hasOldLineStatus(remote, draftItemId, "5001", "1"); }
            /// <summary>
            /// Records a flag on PO1; the oldStatus calls that follow show its effect on the stored
            /// status.
            /// </summary>
            public void flag(string draftItemId, string status, string old) { addQuotePackageStatusFlag("PO1", null, draftItemId, status, old); }
        }

        /// <summary>
        /// Lets JSON be written with single quotes inside C# strings: a plain ' becomes " and an
        /// escaped \' becomes \", so a field such as partDescn can carry a nested JSON text. For
        /// example {'a':'{\'b\':\'1\'}'} becomes {"a":"{\"b\":\"1\"}"}.
        /// </summary>
        static string json(string value)
        {
            return value.Replace("\\'", "\u0001").Replace("'", "\"").Replace("\u0001", "\\\"");
        }

        /// <summary>
        /// Single throws unless the query returns exactly one row, so every lookup through this
        /// helper also asserts that the row is unique.
        /// </summary>
        static Dictionary<string, string> row(MSAccessDatabase database, string sql)
        {
            return database.select(sql).Single();
        }

        /// <summary>
        /// The six Advanced Quoter files beside aqqte.mdb, with quote 5001 (job 7001) and two lines.
        /// </summary>
        static string aqFiles(string folder)
        {
            // All six databases are created from the same aq.sql script. Only four get rows below,
            // so aqjobet2 and AQPartLog start empty and anything found there later was written by
            // the run.
            foreach (string name in new[] { "aqqte", "aqqtet", "AQPartLog", "aqesttot", "aqjobet2", "aqcred" })
                Env.database(folder + name + ".mdb", "aq.sql");
            new MSAccessDatabase(folder + "aqqte.mdb").insert("INSERT INTO ovd (Est_no, Job_no, Year, Vehicle, Model, Transmission, Color, Vin, Claim_no, Est_by, Owner, Rego) VALUES (5001, 7001, '05/2019', 'TOYOTA COROLLA SEDAN', 'ZRE182', 'AUTO', 'RED', 'VIN1', 'CL1', 'EST', 'OWNER', 'AQ001')");
            new MSAccessDatabase(folder + "aqqtet.mdb").insert("INSERT INTO qtet (Est_no, Part_cc, Part_cc_ln, Desp, Part_list, Adj_part_amt, Part_no, Part_Qty, Supp_no, Part_ord_status) VALUES "
                + "(5001, 'Y', 1, 'BUMPER', 400, 400, 'B1', 1, '0', ''), (5001, 'Y', 2, 'GRILLE', 80, 80, 'G1', 1, '0', 'P')");
            // The labour estimate is 100.3; the AQ test later expects EAmt_Tax1 of 602.3, which is
            // this plus the 502 of parts.
            new MSAccessDatabase(folder + "aqesttot.mdb").insert("INSERT INTO QteTotal (EstNo, EAmt_Lbr, EAmt_FG, EAmt_Sub, EAmt_PM, EAmt_BM, AAmt_Lbr, AAmt_FG, AAmt_Sub, AAmt_PM, AAmt_BM) VALUES (5001, 100.3, 0, 0, 0, 0, 100, 0, 0, 0, 0)");
            new MSAccessDatabase(folder + "aqcred.mdb").insert("INSERT INTO CompanyDetails (CompanyCode, CompanyName, GLCode) VALUES ('AC1', 'Parts Co', 'GL1')");
            // The aqqte.mdb path is what the AQ configs and AQRules are given.
            return folder + "aqqte.mdb";
        }

        [Fact]
        public void AQSendsQuotesAndAccountsAndWritesOrdersAndPriceUpdates()
        {
            string folder = Env.folder("aq");
            // The image is named after quote 5001 and placed in the folder passed as
            // ReserveSetting2; the test expects exactly one UploadImage call.
            Env.jpg(folder + "5001.jpg", 40, 30);
            Env.client("AQ1", PCGenericTests.config("2", aqFiles(folder), "\"ReserveSetting2\":\"" + folder + "\","), "5001\nSENDACCOUNTS\n",
                json("{'5001':{'POHeaderLines_V2':[{'poID':'P1','poNumber':'PO100-2','poDate':'2026-12-01','quoteNr':'5001','isCredit':'0'}],"
                + "'PODataLines_V2':[{'poID':'P1','poNumber':'PO100-2','quoteNr':'5001','LineNo':'1','qtyOrdered':'1','qtySupplied':'1','dateReceived':'02/12/2026',"
                + "'partCost':'250','partRetail':'400','supplierInvNr':'INV9','partDescn':'{\\'accountCode\\':\\'AC1\\',\\'supplierName\\':\\'Parts Co\\',\\'draftItemID\\':\\'D1\\',\\'lastQuotePackageStatusFlag\\':\\'\\'}'}]}}"),
                json("[{'quoteNr':'5001','LineNo':'2','draftID_fPK':'DR1','draftItemID_fPK':'D2','insPartNr':'G1-NEW','insListPrice':'90','insMarkup':'0','QtyRequested':'1',"
                + "'partDescn':'{\\'accountCode\\':\\'AC1\\',\\'supplierQuoteNr\\':\\'SQ1\\',\\'itemType\\':\\'OEM\\',\\'partDescn\\':\\'GRILLE NEW\\',\\'costPrice\\':\\'70\\',\\'lastQuotePackageStatusFlag\\':\\'P\\'}'},"
                + "{'quoteNr':'5001','LineNo':'-1','draftID_fPK':'DR1','draftItemID_fPK':'D3','insPartNr':'CLIP','insListPrice':'5','insMarkup':'10','QtyRequested':'4',"
                + "'partDescn':'{\\'accountCode\\':\\'AC1\\',\\'supplierQuoteNr\\':\\'SQ1\\',\\'itemType\\':\\'OEM\\',\\'partDescn\\':\\'CLIP\\',\\'costPrice\\':\\'3\\',\\'lastQuotePackageStatusFlag\\':\\'\\'}'}]"));
            // A second AQ client, whose order has a part-received line of two before a received one.
            string orderLine = "'quoteNr':'5001','dateReceived':'02/12/2026','supplierInvNr':'INV7','partRetail':'50','partDescn':'{\\'accountCode\\':\\'AC1\\',\\'supplierName\\':\\'Parts Co\\',\\'lastQuotePackageStatusFlag\\':\\'\\'";
            Env.client("AQ2", PCGenericTests.config("2", aqFiles(Env.folder("aq2"))), null, json("{'5001':{'POHeaderLines_V2':[{'poID':'P2','poNumber':'PO200-1','poDate':'2026-12-01','quoteNr':'5001','isCredit':'0'}],"
                + "'PODataLines_V2':[{'poID':'P2','LineNo':'1','qtyOrdered':'2','qtySupplied':'1','partCost':'10'," + orderLine + ",\\'draftItemID\\':\\'E1\\'}'},"
                + "{'poID':'P2','LineNo':'2','qtyOrdered':'1','qtySupplied':'1','partCost':'20'," + orderLine + ",\\'draftItemID\\':\\'E2\\'}'}]}}"));
            // AQ1 and AQ2 run in the same call, each against its own folder.
            PCGenericTests.run("", "AQ1", "AQ2");
            MSAccessDatabase partLog = new MSAccessDatabase(Env.dir + "aq2/AQPartLog.mdb");
            Assert.Equal("20", row(partLog, "SELECT InvTot FROM PartLog WHERE TransType = 'ORD'")["InvTot"]);
            Assert.Equal(new[] { "1", "20" }, row(partLog, "SELECT * FROM PartLog WHERE TransType = 'REC'").Where(column => column.Key == "OrdQty" || column.Key == "InvTot").Select(column => column.Value));

            List<string> record = Env.record("AQ1");
            string send = record.Single(line => line.Contains("SendData"));
            // The body style comes from the vehicle text seeded in ovd, split the way the rules
            // test shows.
            Assert.Contains("\"VehBodyStyle\":\"SEDAN\"", send);
            Assert.Contains("\"PartNR\":\"G1\"", send);
            Assert.Single(record, line => line.Contains("UploadImage"));
            Assert.Contains(record, line => line.Contains("accountsList") && line.Contains("GL1"));
            Assert.Contains(record, line => line.Contains("ClearList [\"AQ1\",[\"5001\",\"SENDACCOUNTS\"]]"));

            MSAccessDatabase qtet = new MSAccessDatabase(folder + "aqqtet.mdb");
            // LnSeq 1 is the line received with qtySupplied 1; its status goes from empty to R.
            Assert.Equal("R", row(qtet, "SELECT Part_ord_status FROM qtet WHERE LnSeq = 1")["Part_ord_status"]);
            // OrderNo 2 matches the version that rules.version reads from a PO number ending in
            // -2.
            Assert.Equal(2, new MSAccessDatabase(folder + "AQPartLog.mdb").select("SELECT * FROM PartLog WHERE OrderNo = 2").Count);
            // The invoice number comes from the order line's supplierInvNr, and the supplier name
            // below comes from its partDescn JSON.
            Assert.Equal("INV9", row(new MSAccessDatabase(folder + "aqjobet2.mdb"), "SELECT Invc_no FROM JobPart WHERE Est_no = 5001")["Invc_no"]);
            Assert.Equal("Parts Co", row(new MSAccessDatabase(folder + "aqqte.mdb"), "SELECT Part_sup FROM ovd")["Part_sup"]);
            Assert.Contains(record, line => line.Contains("PurchaseOrderSynced [\"AQ1\",\"5001\"]"));

            Assert.Equal("G1-NEW", row(qtet, "SELECT Part_no FROM qtet WHERE LnSeq = 2")["Part_no"]);
            // The LineNo -1 update is appended as LnSeq 3 after the two seeded lines, and that new
            // line number is sent back for draft item D3.
            Assert.Equal("CLIP", row(qtet, "SELECT Desp FROM qtet WHERE LnSeq = 3")["Desp"]);
            Assert.Contains(record, line => line.Contains("updateNewItemLineNo [\"AQ1\",\"D3\",\"3\"]"));
            Dictionary<string, string> totals = row(new MSAccessDatabase(folder + "aqesttot.mdb"), "SELECT EAmt_Parts, EAmt_Tax1 FROM QteTotal");
            // 602.3 is the 502 of parts plus the 100.3 labour seeded by aqFiles.
            Assert.Equal(new[] { "502", "602.3" }, new[] { totals["EAmt_Parts"], totals["EAmt_Tax1"] });
            // One flag call is made for PO P1, and one sets D3 to P although its
            // lastQuotePackageStatusFlag was empty.
            Assert.Contains(record, line => line.Contains("setQuotePackageStatusFlag") && line.Contains("\\\"poID\\\":\\\"P1\\\""));
            Assert.Contains(record, line => line.Contains("setQuotePackageStatusFlag") && line.Contains("\\\"draftItemId\\\":\\\"D3\\\",\\\"newStatusFlag\\\":\\\"P\\\""));
            // No recorded call pairs draft DR1 with D1, the draft item of the received order line.
            Assert.DoesNotContain(record, line => line.Contains("\\\"draftID\\\":\\\"DR1\\\"") && line.Contains("\\\"D1\\\""));
        }

        [Fact]
        public void O4BSendsQuotesAndAccountsAndWritesOrdersAndPriceUpdates()
        {
            string folder = Env.folder("o4b");
            // Seeds quote SO1 with two parts, job 9001, and one active and one inactive supplier.
            MSAccessDatabase database = Env.database(folder + "o4b.mdb", "o4b.sql");
            database.insert("INSERT INTO Quotations ([Sales Order Number], Registration, Make, Model, [Body Type], Colour, [VIN Number], [MF Date], [MF Year], Transmission, OwnersName, AssName, [Claim No]) "
                + "VALUES ('SO1', 'O4B1', 'MAZDA', '3', 'HATCH', 'BLUE', 'VIN2', '05/2018', '2018', 'MAN', 'OWN', 'ASS', 'CL2')");
            database.insert("INSERT INTO [Quotation Parts] ([Sales Order Number], ItemNo, Qty, PartType, Description, List, PartNo, PTypeOfMarkup, PMarkupPercentage) VALUES "
                + "('SO1', 1, 1, 'OEM', 'DOOR', 500, 'D1', 'ListEqualsCostPlusPercentage', '10'), ('SO1', 2, 1, 'OEM', 'MIRROR', 123456.78, 'M1', '', '')");
            database.insert("INSERT INTO Jobs (jobNo, QuoteNo) VALUES (9001, 'SO1')");
            // Active 0 keeps SUP2 out of the accounts list checked below.
            database.insert("INSERT INTO Suppliers ([Supplier Number], [Supplier Name], Active) VALUES ('SUP1', 'Supplier One', 1), ('SUP2', 'Old Supplier', 0)");
            // These partDescn fields are shared by both price updates, so both have itemType AftM.
            string markup = "\\'typeOfMarkup\\':\\'ListEqualsDealerList\\',\\'doesListPriceIncludeMarkup\\':\\'1\\',\\'markupPercentage\\':\\'0\\',\\'itemType\\':\\'AftM\\'";
            Env.client("O4B1", PCGenericTests.config("11", folder + "o4b.mdb", "\"ReserveSetting1\":\"Workshop\","), "SO1\nSENDACCOUNTS\n",
                json("{'SO1':{'POHeaderLines_V2':[{'poID':'P9','poNumber':'PO-9','poDate':'2026-12-01','quoteNr':'SO1','isCredit':'0'}],"
                + "'PODataLines_V2':[{'poID':'P9','quoteNr':'SO1','LineNo':'1','qtyOrdered':'1','qtySupplied':'1','qtyCredited':'0','dateReceived':'02/12/2026',"
                + "'partCost':'400','partRetail':'500','partNr':'D1','supplierInvNr':'INV1','partDescn':'{\\'accountCode\\':\\'SUP1\\',\\'supplierName\\':\\'Supplier One\\',\\'partDescn\\':\\'DOOR\\',\\'listPriceExtendedByQty\\':\\'500\\',\\'costPriceExtendedByQty\\':\\'400\\'}'}]}}"),
                json("[{'quoteNr':'SO1','LineNo':'2','draftItemID_fPK':'OD2','insPartNr':'M1-NEW','insListPrice':'130','insMarkup':'0','QtyRequested':'1','partDescn':'{" + markup + ",\\'partDescn\\':\\'MIRROR NEW\\',\\'costPrice\\':\\'100\\'}'},"
                + "{'quoteNr':'SO1','LineNo':'-1','draftItemID_fPK':'OD3','insPartNr':'Genuine','insListPrice':'5','insMarkup':'0','QtyRequested':'4','partDescn':'{" + markup + ",\\'partDescn\\':\\'CLIP\\',\\'costPrice\\':\\'3\\'}'}]"));
            // A second O4B client: an order for a quote with no job, and one whose line can't be written.
            string other = Env.folder("o4b2");
            MSAccessDatabase otherDatabase = Env.database(other + "o4b.mdb", "o4b.sql");
            // SO2 gets no Jobs row, while SO3 has job 9003 but no quote parts.
            otherDatabase.insert("INSERT INTO Quotations ([Sales Order Number]) VALUES ('SO2'), ('SO3')");
            otherDatabase.insert("INSERT INTO Jobs (jobNo, QuoteNo) VALUES (9003, 'SO3')");
            Env.client("O4B2", PCGenericTests.config("11", other + "o4b.mdb"), null, json("{'SO2':{'POHeaderLines_V2':[{'poID':'P8','poNumber':'PO-8','quoteNr':'SO2','isCredit':'0'}],'PODataLines_V2':[]},"
                + "'SO3':{'POHeaderLines_V2':[{'poID':'P7','poNumber':'PO-7','poDate':'2026-12-01','quoteNr':'SO3','isCredit':'0'}],'PODataLines_V2':[{'poID':'P7','quoteNr':'SO3','LineNo':'9','qtyOrdered':'1','qtySupplied':'0','partCost':'1','partDescn':'{\\'accountCode\\':\\'SUP1\\'}'}]}}"));
            PCGenericTests.run("", "O4B1", "O4B2");
            // Only SO2, whose quote has no job, can produce the noJob message, and neither order
            // ends in PurchaseOrderSynced.
            Assert.Contains(Env.record("O4B2"), line => line.Contains("\\\"message\\\":\\\"noJob\\\""));
            Assert.DoesNotContain(Env.record("O4B2"), line => line.Contains("PurchaseOrderSynced"));

            List<string> record = Env.record("O4B1");
            string send = record.Single(line => line.Contains("SendData"));
            // VehMonth is the month part of MF Date.
            Assert.Contains("\"VehMonth\":\"05\"", send);
            Assert.Contains("\"Description\":\"MIRROR\",\"TradePrice\":\"123456.78\"", send);
            Assert.Contains(record, line => line.Contains("accountsList") && line.Contains("SUP1") && !line.Contains("SUP2"));

            // The purchase order row's PItemNo holds the order's poID, P9.
            Assert.Equal("P9", row(database, "SELECT PItemNo FROM [Purchase Order] WHERE [Purchase Order Number] = 'PO-9'")["PItemNo"]);
            Dictionary<string, string> indent = row(database, "SELECT * FROM Indents WHERE PItemNo = 1");
            // dateReceived is given day first and stored year first.
            Assert.Equal("2026-12-02", indent["InvoiceDate"]);
            Assert.Equal("2", indent["MarkUpToggle"]);
            // 0.25 is the markup on cost: (500 retail − 400 cost) / 400.
            Assert.Equal("0.25", indent["MarkUpRate"]);
            Assert.Contains(record, line => line.Contains("PurchaseOrderSynced [\"O4B1\",\"SO1\"]"));

            // The update for LineNo 2 overwrites part M1 in place.
            Assert.Equal("M1-NEW", row(database, "SELECT PartNo FROM [Quotation Parts] WHERE PItemNo = 2")["PartNo"]);
            Dictionary<string, string> added = row(database, "SELECT * FROM [Quotation Parts] WHERE PItemNo = 3");
            // The LineNo -1 update is appended as item 3 and stored as OEM, although its itemType
            // is AftM.
            Assert.Equal("3", added["ItemNo"]);
            Assert.Equal("OEM", added["PartType"]);
            Assert.Contains(record, line => line.Contains("updateNewItemLineNo [\"O4B1\",\"OD3\",\"3\"]"));
        }

        /// <summary>
        /// Builds a minimal assessment with one part, where only the assessment number varies;
        /// Model and Part carry xsi:type attributes.
        /// </summary>
        static string xml(string quoteNumber)
        {
            return "<Assessment xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><AssessmentNumber>" + quoteNumber + "</AssessmentNumber>"
                + "<Model xsi:type=\"FullModelType\"><ManufacturerName>SUBARU</ManufacturerName><vehRegNo>X1</vehRegNo></Model>"
                + "<Part xsi:type=\"ValidPartType\"><DescriptionText>WING</DescriptionText><PartNumber>W1</PartNumber><Amount>99</Amount></Part></Assessment>";
        }

        [Fact]
        public void XMLSendsItsFilesAndArchivesThemWithoutOrderSteps()
        {
            // A fresh folder without autosave and archive, then a second file of the same name.
            string folder = Env.folder("xml");
            File.WriteAllText(folder + "a.xml", xml("X100"));
            // broken.xml is unclosed XML; the test expects it to stay in place rather than be
            // archived.
            File.WriteAllText(folder + "broken.xml", "<Assessment>");
            // The folder is configured without its trailing slash.
            Env.client("XML1", PCGenericTests.config("9", folder.TrimEnd('/')));
            PCGenericTests.run("", "XML1");
            // The first run moves a.xml into archive.
            Assert.True(File.Exists(folder + "archive/a.xml"));
            File.WriteAllText(folder + "a.xml", xml("X101"));
            // File.WriteAllText does not create directories, so this only works because the first
            // run created autosave.
            File.WriteAllText(folder + "autosave/b.xml", xml("X200"));
            PCGenericTests.run("", "XML1");

            List<string> record = Env.record("XML1");
            Assert.Contains(record, line => line.Contains("SendData") && line.Contains("\"QuoteNo\":\"X100\"") && line.Contains("\"VehMake\":\"SUBARU\"") && line.Contains("\"PartNR\":\"W1\""));
            Assert.Contains(record, line => line.Contains("SendData") && line.Contains("\"QuoteNo\":\"X200\""));
            // No price-update fetch is made for this package type.
            Assert.DoesNotContain(record, line => line.Contains("fetchAllPriceUpdates"));
            // The archived a.xml is replaced by the second file of that name, the X101 one.
            Assert.Contains("X101", File.ReadAllText(folder + "archive/a.xml"));
            Assert.True(File.Exists(folder + "archive/b.xml") && !File.Exists(folder + "a.xml"));
            Assert.True(File.Exists(folder + "broken.xml"));
        }

        [Fact]
        public void AQRulesForOrderVersionsVehiclesLineStatusAndJobNumbers()
        {
            string path = aqFiles(Env.folder("aqrules"));
            // An empty ini makes the first getEstNo call below run without aqUseJobNumber.
            Env.config("");
            AQRules rules = new AQRules(path);
            // PO100-2 gives 2, a bare PO100 gives 0, and the credit form PO100(CR3) gives 3.
            Assert.Equal(2, rules.version("PO100-2", "0"));
            Assert.Equal(0, rules.version("PO100", "0"));
            Assert.Equal(3, rules.version("PO100(CR3)", "1"));

            // 05/2019 splits into month and year. Three words fill make, model and body style and
            // leave the series empty.
            HeaderLines header = rules.vehicle("05/2019", "TOYOTA COROLLA SEDAN");
            Assert.Equal(new[] { "05", "2019", "TOYOTA", "COROLLA", "", "SEDAN" }, new[] { header.VehMonth, header.VehYear, header.VehMake, header.VehModel, header.VehSeries, header.VehBodyStyle });
            header = rules.vehicle("2019", "FORD");
            Assert.Equal(new[] { "2019", "", "FORD", "MODEL" }, new[] { header.VehMonth, header.VehYear, header.VehMake, header.VehModel });
            // With five words, the series is the third word and the body style the fourth.
            header = rules.vehicle("", "A B C D E");
            Assert.Equal(new[] { "C", "D" }, new[] { header.VehSeries, header.VehBodyStyle });

            // Line 1 is stored with an empty status.
            Assert.True(rules.oldStatus(null, "D1"));
            Assert.True(rules.oldStatus("", "D1"));
            Assert.False(rules.oldStatus("O", "D1"));
            rules.flag("D1", "", "O");
            Assert.True(rules.oldStatus("O", "D1"));

            // Without aqUseJobNumber, getEstNo returns its argument unchanged.
            Assert.Equal("7001", rules.getEstNo("7001"));
            Env.config("[Application]\naqUseJobNumber=true\n");
            // With the setting, job 7001 is looked up to estimate 5001 in the ovd row; 5001 is not
            // a job number, so the lookup throws.
            Assert.Equal("5001", rules.getEstNo("7001"));
            Assert.Throws<Exception>(() => rules.getEstNo("5001"));
            // Quote-number validity follows the same setting: 7001 is valid and 5001 is not.
            Assert.True(rules.isQuoteNumberValid(new PCGeneric.Quote.BaseQuote("7001")));
            Assert.False(rules.isQuoteNumberValid(new PCGeneric.Quote.BaseQuote("5001")));
        }

        /// <summary>
        /// Every update has list price 120.50, markup 15 and quantity 2; only the part number and
        /// partDescn's account code, supplier quote and itemType vary.
        /// </summary>
        static PriceUpdate priceUpdate(string accountCode, string supplierQuoteNumber, string partNumber, string itemType)
        {
            return new PriceUpdate
            {
                insPartNr = partNumber, insListPrice = "120.50", insMarkup = "15", QtyRequested = "2",
                partDescn = "{\"accountCode\":\"" + accountCode + "\",\"supplierQuoteNr\":\"" + supplierQuoteNumber + "\",\"itemType\":\"" + itemType + "\"}"
            };
        }

        [Fact]
        public void PriceUpdateRulesForRemarksPartTypesAndRates()
        {
            // The date is read once here and compared with the date inside each remark.
            string date = DateTime.Now.ToString("dd/MM/yyyy");
            // The three expected remarks are 30, 27 and 30 characters long. Short codes keep the
            // long P/Check form with dd/MM/yyyy, longer codes switch to PC: with ddMMyy, and the
            // longest drop the date and cut SUPPLIERQUOTE99 to its first 13 characters.
            Assert.Equal(".C P/Check: AC1 SQ1 " + date, new AQPriceUpdate(priceUpdate("AC1", "SQ1", "", "")).partRemarks);
            Assert.Equal(".C PC:ACCT12 SQ12345 " + DateTime.Now.ToString("ddMMyy"), new AQPriceUpdate(priceUpdate("ACCT12", "SQ12345", "", "")).partRemarks);
            Assert.Equal(".C PC:ACCOUNT123 SUPPLIERQUOTE", new AQPriceUpdate(priceUpdate("ACCOUNT123", "SUPPLIERQUOTE99", "", "")).partRemarks);
            // VQSIGEN uses the long form without the .C prefix.
            Assert.Equal("P/Check: AC1 SQ1 " + date, new VQSIGENPriceUpdate(priceUpdate("AC1", "SQ1", "", "")).partRemarks);

            // The part number Reconditioned gives 1 even with itemType Used. Otherwise Used and
            // ASoHd give 2, AftM gives 0 and any other itemType gives 3.
            Assert.Equal("1", new CQPriceUpdate(priceUpdate("", "", "Reconditioned", "Used")).getPartType());
            Assert.Equal("2", new CQPriceUpdate(priceUpdate("", "", "W123", "Used")).getPartType());
            Assert.Equal("2", new CQPriceUpdate(priceUpdate("", "", "W123", "ASoHd")).getPartType());
            Assert.Equal("0", new CQPriceUpdate(priceUpdate("", "", "W123", "AftM")).getPartType());
            Assert.Equal("3", new CQPriceUpdate(priceUpdate("", "", "W123", "other")).getPartType());

            // 15% of 120.50 is 18.075, which is returned rounded to 18.08.
            Assert.Equal("18.08", new QPPriceUpdate(priceUpdate("", "", "", "")).getRateAmount());
            PriceUpdate noMarkup = priceUpdate("", "", "", "");
            noMarkup.insMarkup = "0";
            // A zero markup gives "0", not 0.00.
            Assert.Equal("0", new QPPriceUpdate(noMarkup).getRateAmount());
        }
    }
}
