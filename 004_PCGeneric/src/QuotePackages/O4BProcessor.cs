/*
 * Connects a local quoting database, opened at a given path, to a remote service reached through
 * EvviLia.PCSoap, and moves data both ways. Outbound, it reads quote headers and part lines, keyed
 * by each part's PItemNo, and sends active suppliers as an accounts message. Inbound, it writes
 * remote price updates into [Quotation Parts] and turns remote purchase orders into [Purchase
 * Order] and [Indents] rows. The constructor registers the database and adds any missing PItemNo
 * and markup columns, so every later query can rely on them. New lines created from price updates
 * are remembered in newLineNumbers until updateLineNumberItems reports their local numbers back.
 */
namespace PCGeneric.QuotePackages
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using System.Linq;
    using EVVOVANTools;
    using EVVOVANDatabase;
    using FennoTro;


    /// <summary>
    /// Quote package processor for one database connection, named by the instance's hash, so
    /// several processors with different hashes can be registered side by side.
    /// </summary>
    class O4BProcessor : BaseQuotePackageProcessor
    {
        public const int id = 11;
        protected string database = "O4BDatabase";
        /// <summary>
        /// Maps a remote draft item id to the PItemNo given to the line inserted for it.
        /// writeRemotePriceUpdateNewLine fills it and updateLineNumberItems reads it.
        /// </summary>
        protected Dictionary<string, string> newLineNumbers = new Dictionary<string, string>();
        /// <summary>
        /// Written into both the Ship To and Bill To contact columns of every purchase order header
        /// this class inserts.
        /// </summary>
        protected string billTo = "";

        public O4BProcessor(string hash, string databasePath, string billTo, int maxImages)
            : base(hash)
        {
            this.billTo = billTo;
            this.maxImages = maxImages;
            // The suffix makes the registry key unique per hash, and it replaces the field
            // initializer's value before any query uses it.
            this.database = "O4BDatabase" + hash;

            Database.add(this.database, new MSAccessDatabase(databasePath));

            // Must run before any query touches PItemNo or the markup columns, because the schema
            // may not have them yet.
            this.addPItemNoColumn();
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal, for example it's
        /// becomes it''s. Null stays null.
        /// </summary>
        protected static string escapeSqlText(object value)
        {
            if (value == null)
                return null;
            return value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Turns a value into canonical invariant-culture decimal text for unquoted numeric SQL
        /// slots. Non-numeric input throws FormatException before any SQL runs.
        /// </summary>
        private static string sqlNumber(object value)
        {
            if (value == null)
                return null;
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            // Parsing as decimal means only number text reaches the SQL. For example "12.50" comes
            // back as "12.50", and "1E2" is accepted because NumberStyles.Float allows exponents.
            return decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Asks the remote service which quotes need sending and wraps each quote number in a
        /// BaseQuote. A null or empty reply, or any failure, gives an empty list, and failures are
        /// only logged.
        /// </summary>
        public override List<PCGeneric.Quote.BaseQuote> getQuotesToUpdate()
        {
            List<PCGeneric.Quote.BaseQuote> quotesToUpdate = new List<PCGeneric.Quote.BaseQuote>();
            try
            {
                string[] list = EvviLia.PCSoap.getList(this.hash);
                if (list == null || list.Length == 0)
                    return new List<PCGeneric.Quote.BaseQuote>();

                foreach (string quote in list)
                {
                    quotesToUpdate.Add(new PCGeneric.Quote.BaseQuote(quote));
                }
            }
            catch (Exception e)
            {
                Debug.writeLine("Getting Quotes To Update Failed: " + e.Message, ErrorLevel.Error, e);
                return new List<PCGeneric.Quote.BaseQuote>();
            }

            return quotesToUpdate.ToList<PCGeneric.Quote.BaseQuote>();
        }

        /// <summary>
        /// Tells the remote service to drop the given quotes from its waiting list. It does nothing
        /// for a null or empty list, and failures are logged rather than thrown.
        /// </summary>
        public override void clearQuoteToUpdate(List<PCGeneric.Quote.BaseQuote> quotesToUpdate)
        {
            if (quotesToUpdate == null || quotesToUpdate.Count == 0)
            {
                return;
            }

            try
            {
                List<string> quoteNumbers= new List<string>();
                foreach (PCGeneric.Quote.BaseQuote quote in quotesToUpdate)
                {
                    quoteNumbers.Add(quote.getQuoteNumber());
                }
                EvviLia.PCSoap.clearList(this.hash, quoteNumbers.ToArray());
            }
            catch (Exception e)
            {
                Debug.writeLine("Clearing list of quotes to update Failed: " + e.Message, ErrorLevel.Error, e);
                return;
            }
        }

        /// <summary>
        /// A quote counts as valid only when exactly one Quotations row has its number, so missing
        /// and duplicated numbers both return false.
        /// </summary>
        public override bool isQuoteNumberValid(PCGeneric.Quote.BaseQuote quote)
        {
            string sql = @"SELECT [Sales Order Number] from Quotations where [Sales Order Number] = '{0}'";
            List<Dictionary<string, string>> rows = Database.select(this.database, sql, escapeSqlText(quote.getQuoteNumber()));

            // If the quote number has one result, then it is a valid one
            return rows.Count == 1;
        }

        /// <summary>
        /// Builds the header record for the remote service from the single Quotations row of this
        /// quote. Any row count other than one throws, which stops the send for that quote.
        /// </summary>
        public override EvviLia.BrilavelService.HeaderLines getHeaderLine(PCGeneric.Quote.BaseQuote quote)
        {
            string sql = @"SELECT 
                                q.[Registration], 
                                q.[Make], 
                                q.[Model], 
                                q.[Body Type] as BodyType,
                                q.[Nb Doors] as BodyDoors,
                                q.[Colour], 
                                q.[VIN Number] as VIN, 
                                q.[MF Date] as makeMonthYear, 
                                q.[MF Year] as makeYear, 
                                q.[Transmission], 
                                q.[OwnersName],
                                q.[AssName] as EstimatorName,
                                q.[Claim No] as ClaimNo
                             FROM Quotations q
                             WHERE [Sales Order Number] = '{0}';";
            List<Dictionary<string, string>> rows = Database.select(this.database, sql, escapeSqlText(quote.getQuoteNumber()));

            if (rows.Count != 1)
            {
                Debug.writeLine("Duplicate quote number found for quote number '" + quote + "'", ErrorLevel.Critical);
                throw new Exception("Duplicate quote number found.");
            }

            Dictionary<string, string> headerRow = rows[0];

            EvviLia.BrilavelService.HeaderLines headerLine = new EvviLia.BrilavelService.HeaderLines();
            // Prefixes the version so the receiver can tell which package and build sent the
            // header.
            headerLine.localAppVersion = "O4B|v" + Config.getVersion();
            headerLine.QuoteNo = quote.getQuoteNumber();
            headerLine.VehColour = headerRow["Colour"];
            headerLine.VehTransmission = headerRow["Transmission"];
            headerLine.EstimatorName = headerRow["EstimatorName"];
            headerLine.ClaimNo = headerRow["ClaimNo"];
            headerLine.VehMake = headerRow["Make"];
            headerLine.VehModel = headerRow["Model"];
            headerLine.VehYear = headerRow["makeYear"];
            headerLine.VINNo = headerRow["VIN"];
            headerLine.CustName = headerRow["OwnersName"];
            headerLine.Rego = headerRow["Registration"];
            headerLine.VehBodyStyle = headerRow["BodyType"];
            // The month comes from the MF Date text, while the year comes from the separate MF
            // Year column.
            headerLine.VehMonth = this.getVehicleMonth(headerRow["makeMonthYear"]);

            // Not used/set by framework.
            headerLine.VehModelNo = "";
            headerLine.VehSeries = "";
            headerLine.VehModelNo = "";

            return headerLine;
        }

        /// <summary>
        /// Takes the part before a slash, so "03/2011" gives "03" and text with no slash is
        /// returned whole. Text with two or more slashes gives an empty string, and a null argument
        /// throws.
        /// </summary>
        protected string getVehicleMonth(string monthYear)
        {
            string[] splitResult = monthYear.Split('/');
            if (splitResult.Length == 2 || splitResult.Length == 1)
                return splitResult[0];
            else
                return "";
        }

        /// <summary>
        /// Returns the highest PItemNo across the whole table, not per quote, because PItemNo
        /// identifies a line in every quote. An empty table or an unexpected row count gives "0".
        /// </summary>
        protected string getMaxPItemNo()
        {
            string sql = @"SELECT 
iif(MAX(PItemNo) is null, 0,MAX(PItemNo))  AS maxPItemNo
FROM [Quotation Parts]
where 1;";

            List<Dictionary<string, string>> rows = Database.select(this.database, sql);
            if (rows.Count == 1)
                return rows[0]["maxPItemNo"];
            else
                return "0";
        }

        /// <summary>
        /// Returns the highest ItemNo within one quote, or "0" when the quote has no parts. It is
        /// used to number a new line after the existing ones.
        /// </summary>
        protected string getMaxItemNo(string quoteNumber)
        {
            string sql = @"SELECT 
iif(MAX(ItemNo) is null, 0,MAX(ItemNo))  AS maxItemNo
FROM [Quotation Parts]
where [Sales Order Number] = '{0}';";

            List<Dictionary<string, string>> rows = Database.select(this.database, sql, escapeSqlText(quoteNumber));
            if (rows.Count == 1)
                return rows[0]["maxItemNo"];
            else
                return "0";
        }

        /// <summary>
        /// Adds missing columns to the schema. Each check selects the columns, and an exception is
        /// taken to mean at least one of them does not exist yet.
        /// </summary>
        protected void addPItemNoColumn()
        {
            // Check: [Quotation Parts]{PItemNo,PTypeOfMarkup,PDoesListPriceIncludeMarkup,PMarkupPercentage}
            bool addColumn = false;
            try
            {
                string alterSql = @"select TOP 1 PItemNo, 
                                    PTypeOfMarkup, 
                                    PDoesListPriceIncludeMarkup, 
                                    PMarkupPercentage from [Quotation Parts]";
                Database.select(this.database, alterSql);
            }
            catch (Exception)
            {
                addColumn = true;
            }

            if (addColumn)
            {
                // Add new [Quotation Parts] to draft tables
                try
                {
                    // PItemNo is added as an auto-numbering COUNTER, so existing part lines get
                    // numbers without an explicit update.
                    string alterSql = "Alter TABLE [Quotation Parts] add PItemNo COUNTER";
                    // Each ALTER has its own empty catch so that a column already present does not
                    // stop the other columns from being added.
                    Database.select(this.database, alterSql);
                }
                catch (Exception)
                {
                }

                try
                {
                    string alterSql = @"Alter TABLE [Quotation Parts] add PTypeOfMarkup TEXT(50), 
                                                            PDoesListPriceIncludeMarkup TEXT(50), 
                                                            PMarkupPercentage TEXT(50);";
                    Database.select(this.database, alterSql);
                }
                catch (Exception)
                {
                }
            }

            // Check: [Purchase Order]{PItemNo}
            try
            {
                string alterSql = @"select TOP 1 PItemNo from [Purchase Order]";
                Database.select(this.database, alterSql);
            }
            catch(Exception)
            {
                // Here PItemNo is text because it holds the remote poID, and
                // PurchaseOrderHeaderExists compares it as a quoted string.
                string alterSql = "Alter TABLE [Purchase Order] add PItemNo TEXT(50);";
                Database.select(this.database, alterSql);
            }

            // Check: [Indents]{PItemNo}
            try
            {
                string alterSql = @"select TOP 1 PItemNo from [Indents]";
                Database.select(this.database, alterSql);
            }
            catch(Exception)
            {
                // Here PItemNo is an integer because it holds the quote line's PItemNo, which is
                // matched unquoted in purchaseOrderDataLineExists.
                string alterSql = "Alter TABLE [Indents] add PItemNo INTEGER;";
                // Unlike the [Quotation Parts] block, a failure here is not caught and escapes the
                // constructor.
                Database.select(this.database, alterSql);
            }
        }

        /// <summary>
        /// Sends only lines with a positive quantity, in ItemNo order. filterPattern is not
        /// consulted.
        /// </summary>
        public override EvviLia.BrilavelService.DataLines[] getDataLines(PCGeneric.Quote.BaseQuote quote, string filterPattern)
        {
            List<EvviLia.BrilavelService.DataLines> newRows = new List<EvviLia.BrilavelService.DataLines>();

            string sql = @"SELECT 
                                p.PItemNo,
                                p.Qty, 
                                p.PartType, 
                                p.Description, 
                                p.List, 
                                p.PartNo 
                            FROM [Quotation Parts] p
                            WHERE p.Qty > 0 and [Sales Order Number] = '{0}'
                            order by p.ItemNo asc;";
            List<Dictionary<string, string>> rows = Database.select(this.database, sql, escapeSqlText(quote.getQuoteNumber()));
            foreach (Dictionary<string, string> row in rows)
            {
                EvviLia.BrilavelService.DataLines newRow = new EvviLia.BrilavelService.DataLines();

                newRow.QuoteNo = quote.getQuoteNumber();
                // The line number sent out is PItemNo, so purchase order lines that come back
                // carry the same key. getO4BQuoteLine and calculateMarkUpToggle look lines up by
                // it.
                newRow.LineNo = row["PItemNo"].Trim();
                newRow.AddlQuoteNo = "0";
                newRow.LineQty = row["Qty"].Trim();
                newRow.ItemType = row["PartType"].Trim();
                newRow.Description = row["Description"].Trim();
                newRow.TradePrice = row["List"].Trim();
                newRow.PartNR = row["PartNo"].Trim();

                newRows.Add(newRow);
            }
            return newRows.ToArray();
        }

        public override string getFileFilter(PCGeneric.Quote.BaseQuote quote)
        {
            // Every file matches, whatever the quote.
            return "*.*";
        }

        /// <summary>
        /// For each quote with waiting purchase orders, it fetches the orders, groups their lines
        /// by poID and then writes each header and its lines locally. A quote is marked synced only
        /// when every one of its lines was written. Anything thrown outside the per-line catch is
        /// logged as fatal and ends the whole run.
        /// </summary>
        public override void syncPurchaseOrders()
        {
            try
            {
                // Declared outside the quote loop, so lines from earlier quotes stay in the map.
                // The map is keyed only by poID.
                Dictionary<string, List<EvviLia.BrilavelService.PurchaseOrderData_V2>> poDataLines = new Dictionary<string, List<EvviLia.BrilavelService.PurchaseOrderData_V2>>();

                // Get the list of PO numbers
                List<string> purchaseOrderList = EvviLia.PCSoap.getWaitingPurchaseOrderList(this.hash).ToList();
                foreach (string quoteNumber in purchaseOrderList)
                {
                    // Get the purchase orders
                    EvviLia.BrilavelService.OrderData_V2 orderData = EvviLia.PCSoap.getPurchaseOrders(this.hash, quoteNumber);

                    // Pivot order data to POID indexed
                    foreach (EvviLia.BrilavelService.PurchaseOrderData_V2 dataLine in orderData.PODataLines_V2)
                    {
                        // Groups lines by poID. Two lines with poID A and one with B give A mapped
                        // to two lines and B to one.
                        if (poDataLines.ContainsKey(dataLine.poID))
                        {
                            poDataLines[dataLine.poID].Add(dataLine);
                        }
                        else
                        {
                            List<EvviLia.BrilavelService.PurchaseOrderData_V2> dataLines = new List<EvviLia.BrilavelService.PurchaseOrderData_V2>();
                            dataLines.Add(dataLine);
                            poDataLines.Add(dataLine.poID, dataLines);
                        }
                    }
                    
                    // Create or Update existing Purchase Orders
                    foreach (EvviLia.BrilavelService.PurchaseOrderHeader_V2 header in orderData.POHeaderLines_V2)
                    {
                        // Every local write needs the job number. Without one, the purchase order
                        // is reported and skipped rather than written.
                        string jobId = getJobId(header.quoteNr);
                        if (jobId == null)
                        {
                            // Error: We should never get here, the fact that the PO was raised should mean there is a job
                            // Skip the PO and send a notice instead

                            Dictionary<string,string> message = new Dictionary<string,string>();
                            message.Add("hash", this.hash);
                            message.Add("action", "sendQuoteMessage");
                            message.Add("message", "noJob");
                            message.Add("quoteNumber", header.quoteNr);
                            message.Add("poId", header.poID);
                            string messageJSON = JSON.encode(message);

                            // The message goes through getWaitingPurchaseOrderList with a "JSON:"
                            // prefix in place of the hash.
                            EvviLia.PCSoap.getWaitingPurchaseOrderList("JSON:" + messageJSON);


                            Debug.writeLine("PO '" + header.quoteNr + "' '" + header.poID + "' Being Skipped for write because of missing Job Number",
                                ErrorLevel.Debug, ErrorType.Application);
                        }
                        else
                        {
                            // A header with no grouped lines makes this lookup throw
                            // KeyNotFoundException, which the outer catch turns into the end of
                            // the whole sync.
                            if (!this.PurchaseOrderHeaderExists(jobId, header, poDataLines[header.poID]))
                            {
                                writePurchaseOrderHeader(jobId, header, poDataLines[header.poID]);
                            }
                            else
                            {
                                writePurchaseOrderHeaderUpdate(jobId, header, poDataLines[header.poID]);
                            }

                            // Stays true only if no line throws. A failed line leaves the quote
                            // unsynced so the service offers it again next run.
                            bool linesWritten = true;
                            foreach (EvviLia.BrilavelService.PurchaseOrderData_V2 dataLine in poDataLines[header.poID])
                            {
                              // Each line has its own catch, so one bad line does not stop the
                              // rest of the purchase order.
                              try
                              {
                                if (!this.purchaseOrderDataLineExists(jobId, header, dataLine, poDataLines[header.poID]))
                                {
                                    writePurchaseOrderDataLine(jobId, header, dataLine, poDataLines[header.poID]);
                                }
                                else
                                {
                                    writePurchaseOrderDataLineUpdate(jobId, header, dataLine, poDataLines[header.poID]);
                                }
                              }
                              catch (Exception e)
                              {
                                  Debug.writeLine("Exception: " + e.ToString(), ErrorLevel.Error, ErrorType.Data, e);
                                  linesWritten = false;
                              }
                            }

                            // Mark as Write Complete, unless a line failed and must be written again
                            if (linesWritten) EvviLia.PCSoap.purchaseOrderSynced(this.hash, header.quoteNr);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.writeLine("Fatal Error: ", ErrorLevel.Fatal, e);
            }
        }

        /// <summary>
        /// Returns the highest job number linked to the quote. An empty jobNo or an unexpected row
        /// count gives null, which the caller treats as no job.
        /// </summary>
        private string getJobId(string quoteNumber)
        {
            string sql = @"Select MAX(j.jobNo) as jobNo
from [Quotations] q
inner join [Jobs] j on j.QuoteNo = q.[Sales Order Number]
where q.[Sales Order Number] = '{0}'";
            List<Dictionary<string, string>> rows = Database.select(this.database, sql, escapeSqlText(quoteNumber));
            if (rows.Count == 1 && rows[0]["jobNo"] != "")
                return rows[0]["jobNo"];
            else
                return null;
        }

        /// <summary>
        /// Looks up the local ItemNo and List of the quote line whose PItemNo matches the remote
        /// line number. With no match, rows[0] throws, and that failure is caught per line in
        /// syncPurchaseOrders.
        /// </summary>
        protected Dictionary<string, string> getO4BQuoteLine(string quoteNumber, string lineNumber)
        {
            string sql = @"select ItemNo, List
from [Quotation Parts] 
where [Sales Order Number] = '{0}' and PItemNo = {1};";
            List<Dictionary<string, string>> rows = Database.select(this.database, sql, escapeSqlText(quoteNumber), sqlNumber(lineNumber));
            return rows[0];
        }

        /// <summary>
        /// A header exists when [Purchase Order].PItemNo equals the remote poID. The purchase order
        /// number is not used for the match.
        /// </summary>
        protected bool PurchaseOrderHeaderExists(string jobId, EvviLia.BrilavelService.PurchaseOrderHeader_V2 header, List<EvviLia.BrilavelService.PurchaseOrderData_V2>  dataLines)
        {
            string sql = @"select PItemNo from [Purchase Order] where PItemNo = '{0}';";
            List<Dictionary<string, string>> rows = Database.select(this.database, sql, escapeSqlText(header.poID));
            return rows.Count() > 0;
        }

        /// <summary>
        /// Inserts a new purchase order row. The poID is stored in PItemNo so later runs find it
        /// and update instead of inserting again.
        /// </summary>
        protected void writePurchaseOrderHeader(string jobId, EvviLia.BrilavelService.PurchaseOrderHeader_V2 header, List<EvviLia.BrilavelService.PurchaseOrderData_V2> dataLines)
        {
            string sql = @"insert into [Purchase Order] 
([Purchase Order Number], [Purchase Type], [Job Number], [Supplier Number], [PO Date], 
[Inv Date], [Due Date], [Ship To Contact], [Bill To Contact], [Ordered By], 
Terms, FOB, [Ship Date], [Shipped Via], [Approved by], 
[Approved date], [Tax Rate Freight], [Tax Code Freight], [Tax Rate Other], [Tax Code Other], 
Freight, Other, GSTFreight, GSTOther, GSTTotal, 
Received, Paid, [Ship Customer Display], [Bill Customer Display], Comments, 
[Your Ref], [PItemNo])
                                values 
('{0}','Workshop','{1}','{2}','{3}',
null,null,'{4}','{4}','BrilaVel',
'See BrilaVel',null,null,null,null,
'{3}',0,null,0,null,
0,0,0,0,0,
false, false, 1, 1, null,
null, '{5}');";


            // The supplier comes from the first line's JSON partDescn, so at least one line is
            // required, and the first line's accountCode is taken for the whole order.
            EvviLia.BrilavelService.PurchaseOrderData_V2 dataLine = dataLines[0];
            Dictionary<string, string> partDescription = JSON.decode<Dictionary<string, string>>(dataLine.partDescn);
            
            // Format yyyy-mm-dd
            string poDate = header.poDate;
            // DateTime.Parse accepts any format the current culture can read, then the date is
            // rewritten as yyyy-MM-dd. The same value fills both PO Date and Approved date.
            poDate = DateTime.Parse(poDate).ToString("yyyy-MM-dd");

            Database.insert(this.database, sql
                , escapeSqlText(header.poNumber)
                , escapeSqlText(jobId)
                , escapeSqlText(partDescription["accountCode"])
                , poDate
                , escapeSqlText(this.billTo)
                , escapeSqlText(header.poID));
        }

        /// <summary>
        /// Recomputes only the Received flag of an existing purchase order, keyed by poID.
        /// </summary>
        protected void writePurchaseOrderHeaderUpdate(string jobId, EvviLia.BrilavelService.PurchaseOrderHeader_V2 header, List<EvviLia.BrilavelService.PurchaseOrderData_V2> dataLines)
        {
            string sql = @"update [Purchase Order] set [Received] = {1} where [PItemNo] = '{0}';";
            string receivedValue = "true";
            foreach (EvviLia.BrilavelService.PurchaseOrderData_V2 dataLine in dataLines)
            {
                // A line is fully received when ordered equals supplied plus credited, for example
                // 5 = 3 + 2. With 5 ordered and only 3 supplied, Received becomes false.
                if (Int32.Parse(dataLine.qtyOrdered) != Int32.Parse(dataLine.qtySupplied) + Int32.Parse(dataLine.qtyCredited))
                {
                    receivedValue = "false";
                    break;
                }
            }

            Database.update(this.database, sql, escapeSqlText(header.poID), receivedValue);
        }


        /// <summary>
        /// A line exists when an [Indents] row has this line's number as PItemNo, the key
        /// writePurchaseOrderDataLine stores.
        /// </summary>
        protected bool purchaseOrderDataLineExists(string jobId, EvviLia.BrilavelService.PurchaseOrderHeader_V2 header, EvviLia.BrilavelService.PurchaseOrderData_V2 dataLine, List<EvviLia.BrilavelService.PurchaseOrderData_V2> dataLines)
        {
            string sql = @"select PItemNo from [Indents] where PItemNo = {0};";
            List<Dictionary<string, string>> rows = Database.select(this.database, sql, sqlNumber(dataLine.LineNo));
            return rows.Count() > 0;
        }

        /// <summary>
        /// Maps the markup settings of the matching quote line to a toggle code. No single matching
        /// row gives "6", and anything not matched below gives "4".
        /// </summary>
        public string calculateMarkUpToggle(string jobId, EvviLia.BrilavelService.PurchaseOrderHeader_V2 header, EvviLia.BrilavelService.PurchaseOrderData_V2 dataLine, List<EvviLia.BrilavelService.PurchaseOrderData_V2> dataLines)
        {
            string sql = "select PTypeOfMarkup, PDoesListPriceIncludeMarkup, PMarkupPercentage from [Quotation Parts] WHERE [PItemNo] = {0};";
            List<Dictionary<string, string>> results = Database.select(this.database, sql, sqlNumber(dataLine.LineNo));
            if (results.Count != 1)
                return "6";
            else
            {
                Dictionary<string, string> quotationPartItem = results[0];
                string typeOfMarkup = quotationPartItem["PTypeOfMarkup"];
                string markupPercentage = quotationPartItem["PMarkupPercentage"];

                switch (typeOfMarkup)
                {
                    case "ListEqualsDealerList":
                        return "1";
                    case "ListEqualsCostPlusPercentage":
                        // The percentage is truncated to a whole number first, so "10.7" gives 10
                        // and returns "2", and "20" returns "3". Text that is not a number makes
                        // float.Parse throw.
                        switch (((int)float.Parse(markupPercentage)).ToString())
                        {
                            case "10":
                                return "2";
                            case "20":
                                return "3";
                        }
                        // Other percentages fall through to the shared "4".
                        break;
                }
                return "4";
            }
        }

        /// <summary>
        /// Computes (list - cost) / cost from the extended prices in the line's JSON, rounded to
        /// two places. For example, list 120 and cost 100 give 0.2. A zero cost returns "0" rather
        /// than dividing.
        /// </summary>
        public string calculateMarkUpRate(string jobId, EvviLia.BrilavelService.PurchaseOrderHeader_V2 header, EvviLia.BrilavelService.PurchaseOrderData_V2 dataLine, List<EvviLia.BrilavelService.PurchaseOrderData_V2> dataLines)
        {
            Dictionary<string, string> partDescription = JSON.decode<Dictionary<string, string>>(dataLine.partDescn);
            double ListPriceExtendedByQty = double.Parse(partDescription["listPriceExtendedByQty"]);
            double CostPriceExtendedByQty = double.Parse(partDescription["costPriceExtendedByQty"]);
            if (CostPriceExtendedByQty == 0) return "0";
            string output = Math.Round((ListPriceExtendedByQty - CostPriceExtendedByQty) / CostPriceExtendedByQty,2).ToString();
            return output;
        }

        /// <summary>
        /// Updates an existing [Indents] row from a remote purchase order line, with the row found
        /// by the line's number in PItemNo.
        /// </summary>
        protected void writePurchaseOrderDataLineUpdate(string jobId, EvviLia.BrilavelService.PurchaseOrderHeader_V2 header, EvviLia.BrilavelService.PurchaseOrderData_V2 dataLine, List<EvviLia.BrilavelService.PurchaseOrderData_V2> dataLines)
        {
            string ordered = "false";
            // Ordered and Supplied are stored as flags: any positive quantity is true. The SQL
            // gets bare true or false.
            if (Int32.Parse(dataLine.qtyOrdered) > 0)
                ordered = "true";
            string supplied = "false";
            if (Int32.Parse(dataLine.qtySupplied) > 0)
                supplied = "true";

            // Expected format: 2011-01-25 
            string poDate = header.poDate;
            Debug.writeLine("PODate Date is '" + poDate + "'", ErrorLevel.Lowest, ErrorType.Application);
            // Unlike the insert path, this requires exactly yyyy-MM-dd and throws FormatException
            // on any other format.
            poDate = DateTime.ParseExact(poDate, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture).ToString("yyyy-MM-dd");


            string invoiceDate = dataLine.dateReceived; // Tax Invoice Date of the Supplier
            Debug.writeLine("Invoice Date is '" + invoiceDate + "'", ErrorLevel.Lowest, ErrorType.Application);
            // The supplier invoice date arrives as dd/MM/yyyy. Empty means no date, which is
            // stored as an unquoted NULL.
            if (invoiceDate != "")
                invoiceDate = "'" + DateTime.ParseExact(invoiceDate, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture).ToString("yyyy-MM-dd") + "'";
            else
                invoiceDate = "NULL";

            string markupToggle = calculateMarkUpToggle(jobId, header, dataLine, dataLines);
            string markupRate = calculateMarkUpRate(jobId, header, dataLine, dataLines);

            Dictionary<string, string> partDescription = JSON.decode<Dictionary<string, string>>(dataLine.partDescn);

            // The invoice date is joined into the SQL before formatting, so it can be either a
            // quoted date or a bare NULL.
            string sql = @"update [Indents] set 
                                [Cost] = {1},
                                [List] = {2},
                                [Description] = '{3}',
                                [PartNo] = '{4}',
                                [Ordered] = {5}, 
                                [Supplied] = {6},
                                [OrderDate] = '{7}',
                                [InvoiceDate] = " + invoiceDate + @",
                                [MarkUpToggle] = {9}, 
                                [MarkUpRate] = {10},
                                [InvoiceNo] = '{11}'
                                
                                where PItemNo = {0};";

            string description = partDescription["partDescn"];
            // Cuts the description to its first 50 characters before it is written.
            if (description.Length > 50)
                description = description.Substring(0, 50);

            string invoiceNo = dataLine.supplierInvNr;

            Database.update(this.database, sql
                                , sqlNumber(dataLine.LineNo)
                                , sqlNumber(dataLine.partCost)
                                , sqlNumber(dataLine.partRetail)
                                , escapeSqlText(description)
                                , escapeSqlText(dataLine.partNr)
                                , ordered
                                , supplied
                                , poDate
                                , invoiceDate
                                , markupToggle
                                , markupRate
                                , escapeSqlText(invoiceNo)
                                );
        }

        /// <summary>
        /// Inserts a new [Indents] row for a remote purchase order line. It takes ItemNo and List
        /// from the matching local quote line and stores the remote line number in PItemNo, so
        /// later runs update the row instead.
        /// </summary>
        private void writePurchaseOrderDataLine(string jobId, EvviLia.BrilavelService.PurchaseOrderHeader_V2 header, EvviLia.BrilavelService.PurchaseOrderData_V2 dataLine, List<EvviLia.BrilavelService.PurchaseOrderData_V2> dataLines)
        {
            Dictionary<string, string> o4bData = this.getO4BQuoteLine(header.quoteNr, dataLine.LineNo);
            Dictionary<string, string> partDescription = JSON.decode<Dictionary<string, string>>(dataLine.partDescn);

            string invoiceDate = dataLine.dateReceived;

            // The placeholder is quoted only when there is a date, so an empty date becomes a bare
            // NULL in the SQL.
            string invoiceDateField = "{16}";
            if (invoiceDate != "")
            {
                invoiceDateField = "'{16}'";
                // Expected format: 2011-01-25 
                invoiceDate = DateTime.ParseExact(invoiceDate, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture).ToString("yyyy-MM-dd");
            }
            else
                invoiceDate = "NULL";
            
            // Some placeholders are used twice. {8} fills both OrigCost and Cost, {3} fills ItemNo
            // and ParentItemNo, and the List and Retail slots get the same quote-line List value.
            string sql = @"insert into Indents
(
[JobNo], [OrderDate], [OrderNo], [ItemNo], [Qty], 
[Description], [Supplier],  [PartNo], [OrigCost], [Cost],
[List], [Retail], [Ordered], [Supplied], [Sales Order Number],

[MarkUpToggle], [MarkUpRate], [MarkUpAmt], [Discount], [Tag],
[ParentItemNo], [InvoiceNo], [InvoiceDate], [TaxRate], [TaxCode],
[Processed], [GSTSelector], [GSTRate], [Reason for Credit], [Excl from Invoice],
[AcctOwner],[PItemNo]
)
values  
(
'{0}','{1}','{2}',{3},{4},
'{5}','{6}','{7}',{8},{8},
{9},{10},{11},{12},'{13}',

{17}, {18}, 0, 0, false,
{3}, '{15}', " + invoiceDateField + @", 0.1, 'NCG',
true, 0, 0.1, null, false,
false,{14});";

            string ordered = "false";
            if (Int32.Parse(dataLine.qtyOrdered) > 0)
                ordered = "true";
            string supplied = "false";
            if (Int32.Parse(dataLine.qtySupplied) > 0)
                supplied = "true";
            
            // Expected format: 2011-01-25 
            string poDate = header.poDate;
            // Here DateTime.Parse accepts any culture-readable date, unlike the exact format
            // required by writePurchaseOrderDataLineUpdate.
            poDate = DateTime.Parse(poDate).ToString("yyyy-MM-dd");
            string markupToggle = this.calculateMarkUpToggle(jobId, header, dataLine, dataLines);
            string markupRate = this.calculateMarkUpRate(jobId, header, dataLine, dataLines);

            Database.insert(this.database, sql
                                , escapeSqlText(jobId)
                                , poDate
                                , escapeSqlText(header.poNumber)
                                , o4bData["ItemNo"]
                                , sqlNumber(dataLine.qtyOrdered)
                                , escapeSqlText(maxLengthString(partDescription["partDescn"], 50))
                                , escapeSqlText(maxLengthString(partDescription["supplierName"], 50))
                                , escapeSqlText(dataLine.partNr)
                                , sqlNumber(dataLine.partCost)
                                , o4bData["List"]
                                , o4bData["List"]
                                , ordered
                                , supplied
                                , escapeSqlText(dataLine.quoteNr)
                                , sqlNumber(dataLine.LineNo)
                                , escapeSqlText(dataLine.supplierInvNr)
                                , invoiceDate
                                , markupToggle
                                , markupRate
                                );
        }

        /// <summary>
        /// Reports each draft item id with the PItemNo of the line created for it, so the remote
        /// side can match its draft to the local line.
        /// </summary>
        public override void updateLineNumberItems()
        {
            foreach (string plicensorItemId in this.newLineNumbers.Keys)
            {
                string o4bItemId = this.newLineNumbers[plicensorItemId];
                EvviLia.PCSoap.updateNewItemLineNo(this.hash, plicensorItemId, o4bItemId);
            }
        }

        /// <summary>
        /// The first argument is checked first and wins. For example "Parallel" gives "NG" whatever
        /// the item type. Otherwise the item type is mapped, such as "AftM" to "AM", and anything
        /// else defaults to "OEM".
        /// </summary>
        protected string translateBrilaVelItemType(string partNumber, string brilavelItemType)
        {
            switch(partNumber)
            {
                case "Used": return "U";
                case "Parallel": return "NG";
                case "Reconditioned": return "RCD";
                case "Genuine": return "OEM";
                case "Exchange": return "EX";
                case "Second Hand": return "SH";
            }
            
            switch (brilavelItemType)
            {
                case "Used": return "U";
                case "AftM": return "AM";
                case "Reco": return "RCD";
            }

            return "OEM";
        }
        
        /// <summary>
        /// Inserts a quote line that exists only remotely, numbering it after the current maximums.
        /// It records the draft id mapped to the new PItemNo for updateLineNumberItems.
        /// </summary>
        protected void writeRemotePriceUpdateNewLine(PCGeneric.QuotePackages.O4B.O4BPriceUpdate priceUpdate)
        {
            string sql = @"insert into [Quotation Parts] 
([Sales Order Number], ItemNo, Qty, PartType, 
Description, [Assessor Note], RollFwd, PartNo, 
Cost, List, [Orig List], TaxRate, 
TaxCode, Tag, AItemNo, Category,
PTypeOfMarkup, PDoesListPriceIncludeMarkup, PMarkupPercentage,
[PItemNo])
values
('{0}','{1}',{2},'{3}',
'{4}',null,false,'{5}',
{6},{7},{7},0.1,
'GST',false,0,null,
'{8}','{9}','{10}',
'{11}')";

            string maxItemNoRows = this.getMaxItemNo(priceUpdate.quoteNumber);
            string maxPItemNoRows = this.getMaxPItemNo();

            // If the quote's highest ItemNo is 7 and the table's highest PItemNo is 120, the new
            // line gets ItemNo 8 and PItemNo 121.
            int newPItemNo = Int32.Parse(maxPItemNoRows) + 1;
            int newItemNo = Int32.Parse(maxItemNoRows) + 1;

            int result = Database.insert(this.database, sql, 
                escapeSqlText(priceUpdate.quoteNumber),
                newItemNo.ToString(),
                sqlNumber(priceUpdate.quantityRequested),
                escapeSqlText(translateBrilaVelItemType(priceUpdate.insurerPartNumber, priceUpdate.itemType)),
                escapeSqlText(priceUpdate.partDescription),
                escapeSqlText(priceUpdate.insurerPartNumber),
                sqlNumber(priceUpdate.costPrice),
                sqlNumber(priceUpdate.insurerListPrice),
                escapeSqlText(priceUpdate.typeOfMarkup),
                escapeSqlText(priceUpdate.doesListPriceIncludeMarkup),
                escapeSqlText(priceUpdate.markupPercentage),
newPItemNo);

            // Dictionary.Add throws if the same draft id is written twice within this instance.
            this.newLineNumbers.Add(priceUpdate.draftItemId, newPItemNo.ToString());
        }

        /// <summary>
        /// Overwrites an existing quote line with remote values. The row is matched by both PItemNo
        /// and quote number, so a mismatched pair changes no rows.
        /// </summary>
        protected void writeRemotePriceUpdates(PCGeneric.QuotePackages.O4B.O4BPriceUpdate priceUpdate)
        {
            string sql = @"UPDATE [Quotation Parts]
                                SET
                                    Qty = {1},
                                    PartType = '{2}',
                                    [Description] = '{3}',
                                    PartNo = '{4}',
                                    List = {5},
                                    [Orig List] = List,
                                    Cost = {6},
                                    PTypeOfMarkup = '{7}', 
                                    PDoesListPriceIncludeMarkup = '{8}', 
                                    PMarkupPercentage = '{9}'                         
                            WHERE [PItemNo] = {0} and [Sales Order Number] = '{10}';";

            int result = Database.update(this.database, sql, 
                sqlNumber(priceUpdate.lineNumber),
                sqlNumber(priceUpdate.quantityRequested),
                escapeSqlText(translateBrilaVelItemType(priceUpdate.insurerPartNumber, priceUpdate.itemType)),
                escapeSqlText(priceUpdate.partDescription),
                escapeSqlText(priceUpdate.insurerPartNumber),
                sqlNumber(priceUpdate.insurerListPrice),
                sqlNumber(priceUpdate.costPrice),
                escapeSqlText(priceUpdate.typeOfMarkup),
                escapeSqlText(priceUpdate.doesListPriceIncludeMarkup),
                escapeSqlText(priceUpdate.markupPercentage),
                escapeSqlText(priceUpdate.quoteNumber));

        }

        /// <summary>
        /// Sends every active supplier, by name and number, to the remote service as an
        /// accountsList message. It uses the same "JSON:"-prefixed call as the missing-job notice.
        /// </summary>
        public override void sendAccountsList()
        {
            string sql = @"SELECT [Supplier Number] as supplierNumber, [Supplier Name] as supplierName FROM Suppliers WHERE Active = true;";
            List<Dictionary<string, string>> rows = Database.select(this.database, sql);

            List<Dictionary<string, string>> accounts = new List<Dictionary<string,string>>();

            foreach (Dictionary<string, string> row in rows)
            {
                Debug.writeLine("Found company, name: " + row["supplierName"] + " code: " + row["supplierNumber"],
                    ErrorLevel.Normal, ErrorType.Application);
                Dictionary<string, string> account = new Dictionary<string, string>();

                // Removes every run of non-ASCII characters, so "Café Parts" becomes "Caf Parts".
                // Supplier numbers are treated the same way.
                string name = Regex.Replace(row["supplierName"], @"[^\u0000-\u007F]+", string.Empty);
                account.Add("name", name);
                
                string creditorCode = Regex.Replace(row["supplierNumber"], @"[^\u0000-\u007F]+", string.Empty);
                account.Add("creditorCode", creditorCode);

                accounts.Add(account);
            }

            Dictionary<string,object>  message = new Dictionary<string,object>();
            message.Add("hash", this.hash);
            message.Add("action", "accountsList");
            message.Add("companies", accounts);
            string messageJSON = JSON.encode(message);

            EvviLia.PCSoap.getWaitingPurchaseOrderList("JSON:" + messageJSON);
        }
        
        /// <summary>
        /// Applies every pending remote price update. A line number of -1 creates a new quote line,
        /// and any other number updates the line with that PItemNo.
        /// </summary>
        public override void mergePriceUpdates()
        {
            List<EvviLia.BrilavelService.PriceUpdate> priceUpdatesSoap = EvviLia.PCSoap.fetchAllPriceUpdates(this.hash).ToList();
            if (priceUpdatesSoap.Count == 0)
                return;

            foreach(EvviLia.BrilavelService.PriceUpdate priceUpdateSoap in priceUpdatesSoap)
            {
                PCGeneric.QuotePackages.O4B.O4BPriceUpdate priceUpdate = new PCGeneric.QuotePackages.O4B.O4BPriceUpdate(priceUpdateSoap);
                // A LineNo that is not an integer throws here and stops the remaining updates.
                if (Int32.Parse(priceUpdateSoap.LineNo) == -1)
                    writeRemotePriceUpdateNewLine(priceUpdate);
                else
                    writeRemotePriceUpdates(priceUpdate);
            }
        }
    }
}
