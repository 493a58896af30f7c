/*
 * Works on one database per hash, registered under its own key with the Database registry. Quotes
 * whose ImportStatus is non-empty are read out, and their Quotes and QuoteLines rows become header
 * and line objects by copying same-named columns into properties. Purchase orders and price
 * updates fetched through PCSoap are written back into the PurchaseOrders and QuoteLines tables.
 * mergePriceUpdates remembers the lines it creates per draft item, so updateLineNumberItems only
 * has something to send after it has run. Subclasses change the update type and the extra line
 * columns through createPriceUpdate and writeLineDetails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EVVOVANTools;
using EVVOVANDatabase;
using FennoTro;
using EvviLia;
using EvviLia.BrilavelService;
using PCGeneric.Quote;
using PCGeneric.QuotePackages.AQ;

namespace PCGeneric.QuotePackages
{
    /// <summary>
    /// The default quote package: sends the quotes that its database flags through their import
    /// status, writes purchase orders and price updates back into that database.
    /// </summary>
    class PPGProcessor : BaseQuotePackageProcessor
    {
        protected string database = "";
        /// <summary>
        /// Maps each draft item id to the line number mergePriceUpdates created for it. Nothing
        /// here removes entries, so each updateLineNumberItems call sends every mapping made so
        /// far, and a repeated id keeps only its latest number.
        /// </summary>
        protected Dictionary<string, string> newLineNumbers = new Dictionary<string, string>();

        public PPGProcessor(string hash, string databasePath, string imagesPath, int maxImages)
            : base(hash)
        {
            this.imagesPath = imagesPath;
            this.maxImages = maxImages;
            // For hash "abc" the key is "ppgabc". The db property looks the database up under this
            // key on every use.
            this.database = "ppg" + hash;

            Database.add(this.database, new MSAccessDatabase(databasePath));
        }

        protected IDatabase db
        {
            get { return Database.get(this.database); }
        }

        /// <summary>
        /// Sets each property of the target that a column of the row names.
        /// </summary>
        protected void copyColumns(Dictionary<string, string> row, object target)
        {
            foreach (PropertyInfo property in target.GetType().GetProperties())
            {
                // Names must match exactly and the string is set as it is, so each matched
                // property has to take a string. Columns with no property and properties with no
                // column are skipped.
                if (row.ContainsKey(property.Name)) property.SetValue(target, row[property.Name], null);
            }
        }

        public override List<BaseQuote> getQuotesToUpdate()
        {
            List<BaseQuote> quotes = new List<BaseQuote>();
            try
            {
                // The status read here is kept in the PPGQuote so clearQuoteToUpdate can compare
                // it later.
                foreach (Dictionary<string, string> row in db.select("SELECT QuoteNo, ImportStatus FROM Quotes WHERE ImportStatus <> ''"))
                    quotes.Add(new PPGQuote(row["QuoteNo"], row["ImportStatus"]));
            }
            catch (Exception e)
            {
                // The error is logged and the quotes gathered so far are returned, which is an
                // empty list when the query itself fails.
                Debug.writeLine("Getting Quotes To Update Failed: ", ErrorLevel.Error, e);
            }
            return quotes;
        }

        /// <summary>
        /// Clears a flag only where the quote still has the status it was read with, so a quote
        /// changed since then is sent again on the next run.
        /// </summary>
        public override void clearQuoteToUpdate(List<BaseQuote> quotesToUpdate)
        {
            // The cast throws for any quote that is not a PPGQuote.
            foreach (PPGQuote quote in quotesToUpdate)
                db.update("UPDATE Quotes SET ImportStatus = '' WHERE QuoteNo = ? AND ImportStatus = ?", quote.getQuoteNumber(), quote.getImportStatus());
        }

        public override bool isQuoteNumberValid(BaseQuote quote)
        {
            // Zero rows and duplicate quote numbers both count as invalid.
            return db.select("SELECT QuoteNo FROM Quotes WHERE QuoteNo = ?", quote.getQuoteNumber()).Count == 1;
        }

        public override HeaderLines getHeaderLine(BaseQuote quote)
        {
            HeaderLines header = new HeaderLines();
            // Indexing the first row throws when no Quotes row has this number.
            copyColumns(db.select("SELECT * FROM Quotes WHERE QuoteNo = ?", quote.getQuoteNumber())[0], header);
            header.localAppVersion = "PPG|v" + Config.getVersion();
            return header;
        }

        public override DataLines[] getDataLines(BaseQuote quote, string filterPattern)
        {
            List<DataLines> dataLines = new List<DataLines>();
            foreach (Dictionary<string, string> row in db.select("SELECT * FROM QuoteLines WHERE QuoteNo = ? ORDER BY LineNo", quote.getQuoteNumber()))
            {
                DataLines dataLine = new DataLines();
                copyColumns(row, dataLine);
                dataLines.Add(dataLine);
            }
            return dataLines.ToArray();
        }

        public override string getFileFilter(BaseQuote quote)
        {
            return quote.getQuoteNumber() + "_*";
        }

        /// <summary>
        /// The checks run in order and the first hit wins, so a credit header marks all of its
        /// lines "C" whatever their quantities.
        /// </summary>
        protected string getOrderState(PurchaseOrderHeader_V2 header, PurchaseOrderData_V2 dataLine)
        {
            if (header.isCredit == "1") return "C";
            // Received needs a date and at least as much supplied as ordered: "5" of "5" with a
            // date gives "R", while "3" of "5" falls through. Quantities are parsed only when a
            // date is set, and non-numeric ones throw.
            if (dataLine.dateReceived != "" && int.Parse(dataLine.qtySupplied) >= int.Parse(dataLine.qtyOrdered)) return "R";
            if (dataLine.qtySupplied == "-1") return "P";
            return "O";
        }

        protected void writePurchaseOrderHeader(PurchaseOrderHeader header)
        {
            PropertyInfo[] properties = typeof(PurchaseOrderHeader).GetProperties();
            // Names and placeholders come from one properties array, so columns and values line up
            // by position. PurchaseOrders needs a column for every property of
            // PurchaseOrderHeader.
            string sql = "INSERT INTO PurchaseOrders (" + String.Join(", ", properties.Select(p => p.Name).ToArray())
                + ") VALUES (" + String.Join(", ", properties.Select(p => "?").ToArray()) + ")";

            // Deleting first means a repeated sync replaces the stored order instead of adding a
            // second row.
            db.delete("DELETE FROM PurchaseOrders WHERE poId = ?", header.poId);
            db.insert(sql, properties.Select(p => p.GetValue(header, null)).ToArray());
        }

        public override void syncPurchaseOrders()
        {
            try
            {
                // One exception from PCSoap or the database ends the whole loop, and the remaining
                // quotes are skipped on this call.
                foreach (string quoteNumber in PCSoap.getWaitingPurchaseOrderList(hash))
                {
                    OrderData_V2 orderData = PCSoap.getPurchaseOrders(hash, quoteNumber);
                    foreach (PurchaseOrderHeader_V2 header in orderData.POHeaderLines_V2)
                    {
                        writePurchaseOrderHeader(new PurchaseOrderHeader(header));
                        foreach (PurchaseOrderData_V2 dataLine in orderData.PODataLines_V2.Where(line => line.poID == header.poID))
                            db.update("UPDATE QuoteLines SET OrderState = ? WHERE QuoteNo = ? AND LineNo = ?", getOrderState(header, dataLine), dataLine.quoteNr, dataLine.LineNo);

                        // Each header is reported only after its row and line states are written,
                        // so an order that failed before this point stays unreported.
                        PCSoap.purchaseOrderSynced(hash, header.quoteNr);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.writeLine("Fatal Error: ", ErrorLevel.Fatal, e);
            }
        }

        protected virtual AQPriceUpdate createPriceUpdate(PriceUpdate priceUpdate)
        {
            return new AQPriceUpdate(priceUpdate);
        }

        /// <summary>
        /// Writes what a package adds to a line that a price update changed or added.
        /// </summary>
        protected virtual void writeLineDetails(AQPriceUpdate priceUpdate, string lineNumber)
        {
        }

        public override void mergePriceUpdates()
        {
            foreach (PriceUpdate priceUpdateSoap in PCSoap.fetchAllPriceUpdates(hash))
            {
                AQPriceUpdate priceUpdate = createPriceUpdate(priceUpdateSoap);
                string lineNumber = priceUpdate.lineNumber;
                // A line number of -1 means a new line. int.Parse throws on a non-numeric one, and
                // nothing here catches it.
                if (int.Parse(lineNumber) == -1)
                {
                    // The id that db.insert returns becomes the line number for writeLineDetails
                    // and for updateLineNumberItems.
                    lineNumber = db.insert("INSERT INTO QuoteLines (LineQty, ItemType, Description, TradePrice, PartNR, Remarks, QuoteNo) VALUES (?, ?, ?, ?, ?, ?, ?)",
                        priceUpdate.quantityRequested, priceUpdate.itemType, priceUpdate.partDescription, priceUpdate.insurerListPrice,
                        priceUpdate.insurerPartNumber, priceUpdate.partRemarks, priceUpdate.quoteNumber).ToString();
                    newLineNumbers[priceUpdate.draftItemId] = lineNumber;
                }
                else
                {
                    // If no row has this quote number and line number, nothing changes, but
                    // writeLineDetails still runs.
                    db.update("UPDATE QuoteLines SET LineQty = ?, ItemType = ?, Description = ?, TradePrice = ?, PartNR = ?, Remarks = ? WHERE QuoteNo = ? AND LineNo = ?",
                        priceUpdate.quantityRequested, priceUpdate.itemType, priceUpdate.partDescription, priceUpdate.insurerListPrice,
                        priceUpdate.insurerPartNumber, priceUpdate.partRemarks, priceUpdate.quoteNumber, lineNumber);
                }
                writeLineDetails(priceUpdate, lineNumber);
            }
        }

        public override void updateLineNumberItems()
        {
            foreach (string draftItemId in newLineNumbers.Keys)
                PCSoap.updateNewItemLineNo(hash, draftItemId, newLineNumbers[draftItemId]);
        }
    }
}
