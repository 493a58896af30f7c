/*
 * Connects a remote service, reached through PCSoap, to a group of local .mdb databases keyed by
 * estimate number. Purchase-order sync pulls waiting orders and writes each line's order status,
 * price and invoice reference into qtet. It also rolls received lines into JobPart invoices, keeps
 * per-order PartLog rows and refreshes the ovd parts summary. Price-update merging writes remote
 * prices into existing or new qtet lines, then recomputes QteTotal and the ovd totals. Both flows
 * queue per-line status flags in statusUpdates and must finish with sendQuotePackageStatusValues
 * so the queue is sent and cleared. Every lookup first passes the remote quote number through
 * getEstNo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVVOVANTools;
using PCGeneric.Quote;
using EvviLia.BrilavelService;
using EVVOVANDatabase;
using FennoTro;
using EvviLia;

namespace PCGeneric.QuotePackages
{
	/// <summary>
	/// Each database is registered under a name ending in the instance hash. The name fields below
	/// are the keys passed to Database.select, insert and update, while the path fields only record
	/// which file was opened.
	/// </summary>
	class AQProcessor : BaseQuotePackageProcessor
	{
		public const int id = 2;

		public String AQQTEDatabase = "";
		public String AQQTEDatabasePath = "";

		public String AQQTETDatabase = "";
		public String AQQTETDatabasePath = "";

		public String PartLogDatabase = "";
		public String PartLogDatabasePath = "";

		public String AQESTTOTDatabase = "";
		public String AQESTTOTDatabasePath = "";

		public String InvoiceDatabase = "";
		public String InvoiceDatabasePath = "";

		public String AQCreditorsDatabase = "";
		public String AQCreditorsDatabasePath = "";

		/// <summary>
		/// poId and draftId identify the batch that statusUpdates belongs to.
		/// addQuotePackageStatusFlag sends the batch when either one changes, and
		/// sendQuotePackageStatusValues resets both to null after a send.
		/// </summary>
		protected String poId = null;
		protected String draftId = null;
		/// <summary>
		/// Each entry holds draftItemId, newStatusFlag and oldStatusFlag. addQuotePackageStatusFlag
		/// keeps at most one entry per draftItemId.
		/// </summary>
		protected List<Dictionary<String, String>> statusUpdates = new List<Dictionary<String, String>>();

		public AQProcessor(String hash, String databasePath, String imagesPath, int maxImages)
			: base(hash)
		{
			this.imagesPath = imagesPath;
			this.maxImages = maxImages;


			// Only the directory of databasePath is used, never its file name. For example,
			// "C:\data\main.mdb" leads to "C:\data\aqqte.mdb", "C:\data\aqqtet.mdb" and so on, so
			// all six files must sit beside it.
			String additionalPath = Path.GetDirectoryName(databasePath);

			//AQQTE
			AQQTEDatabase = "aqqte" + hash;
			AQQTEDatabasePath = additionalPath + Path.DirectorySeparatorChar + "aqqte.mdb";
			Database.add(
				AQQTEDatabase,
				new MSAccessDatabase(AQQTEDatabasePath)
			);


			//AQQTET
			AQQTETDatabase = "aqqtet" + hash;
			AQQTETDatabasePath = additionalPath + Path.DirectorySeparatorChar + "aqqtet.mdb";
			Database.add(
				AQQTETDatabase,
				new MSAccessDatabase(AQQTETDatabasePath)
			);

			//ParLog
			PartLogDatabase = "partLog" + hash;
			PartLogDatabasePath = additionalPath + Path.DirectorySeparatorChar + "AQPartLog.mdb";
			Database.add(
				PartLogDatabase,
				new MSAccessDatabase(PartLogDatabasePath)
			);


			//AQESTTOTDatabase
			AQESTTOTDatabase = "aqesttot" + hash;
			AQESTTOTDatabasePath = additionalPath + Path.DirectorySeparatorChar + "aqesttot.mdb";
			Database.add(
				AQESTTOTDatabase,
				new MSAccessDatabase(AQESTTOTDatabasePath)
			);

			//Invoice
			InvoiceDatabase = "aqjobet2" + hash;
			InvoiceDatabasePath = additionalPath + Path.DirectorySeparatorChar + "aqjobet2.mdb";
			Database.add(
				InvoiceDatabase,
				new MSAccessDatabase(InvoiceDatabasePath)
			);

			//Creditors
			AQCreditorsDatabase = "aqcred" + hash;
			AQCreditorsDatabasePath = additionalPath + Path.DirectorySeparatorChar + "aqcred.mdb";
			Database.add(
				AQCreditorsDatabase,
				new MSAccessDatabase(AQCreditorsDatabasePath)
			);
		}

		/// <summary>
		/// Reads every CompanyDetails row from the creditors database and renames its columns to
		/// name, creditorCode and glCode. The list is sent with the hash and the action
		/// "accountsList" as a "JSON:"-prefixed string, through the same PCSoap call that
		/// sendQuotePackageStatusValues uses.
		/// </summary>
		public override void sendAccountsList()
		{
			String sql = @"Select CompanyCode, CompanyName, GLCode from CompanyDetails";
			List<Dictionary<String, String>> selectResult = Database.select(AQCreditorsDatabase, sql);

			List<Dictionary<String, String>> companies = new List<Dictionary<String, String>>();

			foreach (Dictionary<String, String> row in selectResult)
			{
				Debug.writeLine(@"Found company, name: " + row["CompanyName"] + @" code: " + row["CompanyCode"] + @" GLCode: " + row["GLCode"], ErrorLevel.Debug, ErrorType.Message);

				Dictionary<String, String> company = new Dictionary<String, String>();
				company.Add("name", row["CompanyName"]);
				company.Add("creditorCode", row["CompanyCode"]);
				company.Add("glCode", row["GLCode"]);
				companies.Add(company);
			}

			Dictionary<String, Object> message = new Dictionary<String, Object>();
			message.Add("hash", hash);
			message.Add("action", "accountsList");
			message.Add("companies", companies);
			EvviLia.PCSoap.getWaitingPurchaseOrderList("JSON:" + JSON.encode(message));
		}

		/// <summary>
		/// The number is valid when it maps to an estimate and ovd holds a row for it. Any
		/// exception from getEstNo, including a Job_no with no match or several matches, gives
		/// false instead of propagating.
		/// </summary>
		public override bool isQuoteNumberValid(BaseQuote quote)
		{
			String sql = @"SELECT 
                                ovd.Est_no
                            FROM ovd
                            WHERE ovd.Est_no={0};";

			String estNo;
			try { estNo = getEstNo(quote.getQuoteNumber()); } catch (Exception) { return false; }

			List<Dictionary<String, String>> result = Database.select(
				AQQTEDatabase,
				sql,
				estNo
			);

			// Several rows also count as valid here, while getHeaderLine requires exactly one.
			return result.Count != 0;
		}

		/// <summary>
		/// Splits the ovd Year text on '/'. "03/2015" gives month "03", year "2015" and VehModelNo
		/// "2015", and "03" gives the month only. A null Year (Split throws and the exception is
		/// caught) or three or more parts leave all three fields empty.
		/// </summary>
		protected HeaderLines parseHeaderDateDetails(HeaderLines header, Dictionary<String, String> row)
		{
			String year = row["Year"];

			List<String> modelParts;
			try
			{
				modelParts = year.Split(new char[] { '/' }).ToList();
			}
			catch (Exception)
			{
				modelParts = new List<String>();
			}

			if (modelParts.Count == 2)
			{
				header.VehMonth = modelParts[0].Trim();
				header.VehYear = modelParts[1].Trim();
				header.VehModelNo = header.VehYear;
			}
			else if (modelParts.Count == 1)
			{
				header.VehMonth = modelParts[0].Trim();
				header.VehYear = "";
				header.VehModelNo = "";
			}
			else
			{
				header.VehMonth = "";
				header.VehYear = "";
				header.VehModelNo = "";
			}

			return header;
		}

		/// <summary>
		/// Splits Vehicle on spaces and drops empty pieces, so repeated spaces do not create extra
		/// words. A null Vehicle makes Split throw, the exception is caught, and the empty list
		/// falls into case 0.
		/// </summary>
		protected HeaderLines parseHeaderVehicleDetails(HeaderLines header, Dictionary<String, String> row)
		{
			String make = row["Vehicle"];

			List<String> makeParts;
			try
			{
				makeParts = make.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
			}
			catch (Exception)
			{
				makeParts = new List<String>();
			}

			// One word sets the make, with the model taken from the Model column. Two words set
			// make and model. Three or four words use the third as body style and ignore a fourth.
			// Five or more use the third as series and the fourth as body style. For example,
			// "MAKE MODEL SERIES BODY" sets body style SERIES.
			switch (makeParts.Count)
			{
				case 0:
					header.VehMake = "";
					header.VehModel = "";
					header.VehSeries = "";
					header.VehBodyStyle = "";
					break;

				case 1:
					header.VehMake = makeParts[0].Trim();
					header.VehModel = row["Model"];
					header.VehSeries = "";
					header.VehBodyStyle = "";
					break;

				case 2:
					header.VehMake = makeParts[0].Trim();
					header.VehModel = makeParts[1].Trim();
					header.VehSeries = "";
					header.VehBodyStyle = "";
					break;

				case 3:
					header.VehMake = makeParts[0].Trim();
					header.VehModel = makeParts[1].Trim();
					header.VehSeries = "";
					header.VehBodyStyle = makeParts[2].Trim();
					break;


				case 4:
					header.VehMake = makeParts[0].Trim();
					header.VehModel = makeParts[1].Trim();
					header.VehSeries = "";
					header.VehBodyStyle = makeParts[2].Trim();
					break;

				default:
					header.VehMake = makeParts[0].Trim();
					header.VehModel = makeParts[1].Trim();
					header.VehSeries = makeParts[2].Trim();
					header.VehBodyStyle = makeParts[3].Trim();
					break;
			}
			

			return header;
		}

		/**
		 * Quote Number stored in brilavel.  10837
		 * 
		 * Quote Number in Advanced Quoter = 027838
		 */
		public String getEstNo(String brilavelNumber)
		{
			// With aqUseJobNumber off (the default is false) the remote number is used as Est_no
			// unchanged.
			if (!Config.get("Application", "aqUseJobNumber", false))
			{
				return brilavelNumber;
			}

			// When the option is on, the remote number is looked up as ovd.Job_no and the matching
			// row supplies the Est_no.
			String sql = @"SELECT
                                ovd.Est_no, ovd.Job_no
                            FROM ovd
                            WHERE ovd.Job_no={0};";

			List<Dictionary<String, String>> result = Database.select(
				AQQTEDatabase,
				sql,
				brilavelNumber
			);

			// Exactly one row is required. Zero rows and several rows both reach the throw below,
			// which aborts every caller that looks up an unknown job number.
			if (result.Count == 1)
			{
				return result[0]["Est_no"];
			}

			Debug.writeLine("Duplicate quote number found for quote number '" + brilavelNumber + "'", ErrorLevel.Error);

			throw new Exception("Duplicate quote number found.");
		}

		/// <summary>
		/// Turns a comma-separated filter list into one alternation regex. Each part loses its
		/// surrounding double quotes, '.' is escaped, '%' becomes '.*', and the part is wrapped in
		/// a group. For example, "\"%.JPG\",AB%" becomes "(.*\.JPG)|(AB.*)".
		/// </summary>
		private String convertFilterToRegex(String filterString)
		{
			String[] parts = filterString.Split(new String[] { "," }, StringSplitOptions.RemoveEmptyEntries);

			String regex = "";

			List<String> regexs = new List<String>();

			foreach (String part in parts)
			{
				String str = part.Trim(new char[] { '"' });

				// Escape Full Stop
				str = str.Replace(".", "\\.");

				// Add wild card chars
				str = str.Replace("%", ".*");

				regexs.Add("(" + str + ")");
			}

			regex = String.Join("|", regexs.ToArray());

			return regex;
		}

		/// <summary>
		/// Fetches the single ovd row for the estimate and maps its columns onto HeaderLines.
		/// QuoteNo keeps the remote number rather than the Est_no.
		/// </summary>
		public override HeaderLines getHeaderLine(BaseQuote quote)
		{
			String sql = @"SELECT
                                ovd.Est_no, ovd.Job_no, ovd.Year, ovd.Vehicle,
                                ovd.Model, ovd.Transmission, ovd.Color, ovd.Vin,
                                ovd.Claim_no, ovd.Est_by, ovd.Owner, ovd.Rego
                            FROM ovd
                            WHERE ovd.Est_no={0};";

			List<Dictionary<String, String>> result = Database.select(
				AQQTEDatabase,
				sql,
				getEstNo(quote.getQuoteNumber())
			);

			// Zero or several rows both throw, so a quote with no ovd row fails here.
			if (result.Count != 1)
			{
				Debug.writeLine("Duplicate quote number found for quote number '" + quote + "'", ErrorLevel.Error);
				throw new Exception("Duplicate quote number found.");
			}

			Dictionary<String, String> row = result[0];

			HeaderLines header = new HeaderLines();
			header.localAppVersion = "AQ|v" + Config.getVersion();
			header.QuoteNo = quote.getQuoteNumber();
			parseHeaderDateDetails(header, row);
			parseHeaderVehicleDetails(header, row);
			header.VehTransmission = row["Transmission"];
			// This runs after parseHeaderDateDetails and overwrites the VehModelNo that the Year
			// split set, so the Model column always wins.
			header.VehModelNo = row["Model"];
			header.VehColour = row["Color"];
			header.VINNo = row["Vin"];
			header.ClaimNo = row["Claim_no"];
			header.EstimatorName = row["Est_by"];
			header.CustName = row["Owner"];
			header.Rego = row["Rego"];

			return header;
		}

		/// <summary>
		/// Returns only billed qtet lines (Part_cc = 'Y') of the estimate, one DataLines per row.
		/// Part_cc_ln is delivered as ItemType and Part_list as TradePrice.
		/// </summary>
		public override DataLines[] getDataLines(BaseQuote quote, String filterPattern)
		{
			List<DataLines> dataLines = new List<DataLines>();

			String sql = @"SELECT 
qtet.LnSeq, 
qtet.Supp_no, 
qtet.Part_Qty, 
qtet.Part_cc_ln AS ItemType, 
qtet.Desp, 
qtet.Part_list, 
qtet.Part_no 
FROM qtet 
WHERE Est_no = {0} AND Part_cc = 'Y';";

			List<Dictionary<String, String>> results = Database.select(
				AQQTETDatabase,
				sql,
				getEstNo(quote.getQuoteNumber())
			);

			foreach (Dictionary<String, String> result in results)
			{
				DataLines dataLine = new DataLines();
				dataLine.QuoteNo = quote.getQuoteNumber();
				dataLine.AddlQuoteNo = "";

				dataLine.LineNo = cleanString(result["LnSeq"]);
				// This overwrites the blank set above with the row's Supp_no.
				dataLine.AddlQuoteNo = cleanString(result["Supp_no"]);
				dataLine.LineQty = cleanString(result["Part_Qty"]);
				dataLine.ItemType = cleanString(result["ItemType"]);
				dataLine.Description = cleanString(result["Desp"]);
				dataLine.TradePrice = cleanString(result["Part_list"]);
				dataLine.PartNR = cleanString(result["Part_no"]);


				dataLines.Add(dataLine);
			}

			return dataLines.ToArray();
		}

		/// <summary>
		/// Null or empty input gives "". Otherwise each pair of backslashes (the verbatim "\\")
		/// becomes "//" and whitespace is trimmed; a single backslash is left as it is. For
		/// example, "A\\B " becomes "A//B".
		/// </summary>
		private String cleanString(String trimStr)
		{
			if (trimStr == "" || trimStr == null) return "";

			trimStr = trimStr.Replace(@"\\", @"//");
			return trimStr.Trim();
		}

		/// <summary>
		/// An estimate 1234 gives the pattern "1234.*".
		/// </summary>
		public override String getFileFilter(BaseQuote quote)
		{
			return getEstNo(quote.getQuoteNumber()) + ".*";
		}

		/// <summary>
		/// Derives the order number that PartLog.OrderNo stores from poNumber. For a credit it
		/// takes the text from the last "(CR" with "(CR" and ")" removed: "PO77(CR2)" gives 2,
		/// while "PO77(CR)" or no "(CR" gives 0. Otherwise poNumber must split on '-' into exactly
		/// two parts: "1234-3" gives 3, while "1234" or "1-2-3" give 0. int.Parse throws
		/// FormatException when the extracted text is not an integer, such as "1234-A".
		/// </summary>
		protected int getVersion(EvviLia.BrilavelService.PurchaseOrderHeader_V2 header)
		{
			String version = "0";

			if (header.isCredit == "1")
			{
				int pos = header.poNumber.LastIndexOf("(CR");

				if (pos != -1)
				{
					String versionStr = header.poNumber.Substring(pos);
					versionStr = versionStr.Replace("(CR", "");
					versionStr = versionStr.Replace(")", "");

					if (versionStr != "") version = versionStr;
				}
			}
			else
			{
				List<String> versionStrs = header.poNumber.Split(new char[] { '-' }).ToList();

				if (versionStrs.Count == 2)
				{
					try
					{
						version = versionStrs[1];
					}
					catch (Exception) { }
				}
			}
			return int.Parse(version);
		}

		/// <summary>
		/// True when PartLog has any row for this estimate, order number and transaction type (ORD,
		/// REC or RTN). processPartLog uses it to choose between update and insert.
		/// </summary>
		protected bool partLogExists(EvviLia.BrilavelService.PurchaseOrderHeader_V2 header, string orderNumber, string transactionType)
		{
			String sql = @"SELECT * FROM PartLog where Est_no = {0} and OrderNo = {1} and TransType = '{2}'";

			List<Dictionary<String, String>> result = Database.select(
				PartLogDatabase,
				sql,
				getEstNo(header.quoteNr),
				orderNumber,
				transactionType);

			return result.Count > 0;
		}

		/// <summary>
		/// Inserts one PartLog row with OrdType always "PAR". Text values have their quotes
		/// doubled, while the order number, quantity and total go in as bare numbers, so they must
		/// already be numeric strings.
		/// </summary>
		protected void createPartLog(EvviLia.BrilavelService.PurchaseOrderHeader_V2 header, string orderNumber, string accountCode, string supplierName, string poDate, string transactionType, string purchaseOrderLineCount, string totalCost, string supplierInvoiceNumberListString)
		{
			String sql = @"INSERT INTO PartLog 
(Est_No, OrderNo,CompanyCode,CompanyName,
OrderDate,OrdType,TransType,OrdQty,
InvTot,sInvNum) 
VALUES 
({0},{1},'{2}','{3}',
'{4}','{5}','{6}',{7},
{8},'{9}');";

			Database.insert(
				PartLogDatabase,
				sql,
				getEstNo(header.quoteNr),
				orderNumber,
				escapeLiteral(accountCode),
				escapeLiteral(supplierName),
				escapeLiteral(poDate),
				"PAR",
				transactionType,
				purchaseOrderLineCount,
				totalCost,
				escapeLiteral(supplierInvoiceNumberListString)
			);
		}

		/// <summary>
		/// Rewrites the PartLog row matched by estimate, order number and transaction type. {4}
		/// appears both in SET and in WHERE, so the row's TransType never changes.
		/// </summary>
		protected void updatePartLog(EvviLia.BrilavelService.PurchaseOrderHeader_V2 header, string orderNumber, string accountCode, string supplierName, string poDate, string transactionType, string purchaseOrderLineCount, string totalCost, string supplierInvoiceNumberListString)
		{
			String sql = @"UPDATE PartLog SET
CompanyCode = '{0}',
CompanyName = '{1}',
OrderDate = '{2}',
OrdType = '{3}',
TransType = '{4}',
OrdQty = {5},
InvTot = {6},
sInvNum = '{7}'
WHERE Est_No = {8} and OrderNo = {9} and TransType = '{4}' ";

			Database.insert(
				PartLogDatabase,
				sql,
				escapeLiteral(accountCode),
				escapeLiteral(supplierName),
				escapeLiteral(poDate),
				"PAR",
				transactionType,
				purchaseOrderLineCount.ToString(),
				totalCost,
				escapeLiteral(supplierInvoiceNumberListString),
				getEstNo(header.quoteNr),
				orderNumber
			);
		}

		/// <summary>
		/// Rebuilds the ovd parts summary from PartLog and qtet. The first query returns one row
		/// per TransType, with the summed OrdQty and the latest OrderDate for this estimate.
		/// </summary>
		protected void updateOVD(EvviLia.BrilavelService.PurchaseOrderHeader_V2 header, String poDate, String supplierName)
		{
			String sql = @"SELECT 
p.TransType,            
SUM(p.OrdQty) as cntItems,
dd.myDate
FROM Partlog p 
INNER JOIN      
(
SELECT 
p2.TransType, 
MAX(p2.OrderDate) as myDate
FROM PartLog p2 
WHERE p2.Est_no = {0}  
GROUP BY p2.TransType
) dd ON dd.TransType = p.TransType 
WHERE Est_no = {0}
GROUP BY p.TransType, dd.myDate ";

			List<Dictionary<String, String>> saveResults = Database.select(
				PartLogDatabase,
				sql,
				getEstNo(header.quoteNr)
			);

			int countPARORD = 0;
			int countPARRCV = 0;
			int countRTN = 0;

			// "NULL" is a text marker. The final UPDATE's IIF turns a literal 'NULL' into a real
			// NULL when PartLog has no rows of that type.
			String datePARORD = "NULL";
			String dateRCV = "NULL";
			String dateRTN = "NULL";

			foreach (Dictionary<String, String> saveResult in saveResults)
			{
				// REC quantities count toward both the ordered total and the received total,
				// because processPartLog keeps only still-pending lines in the ORD row. For
				// example, ORD 2 and REC 1 give an ordered count of 3 and a received count of 1.
				// RTN is counted separately.
				if (saveResult["TransType"] == "ORD")
				{
					countPARORD = countPARORD + int.Parse(saveResult["cntItems"]);
					// clean strips single quotes so the date can sit inside the quoted IIF literal
					// in the UPDATE.
					datePARORD = clean(saveResult["myDate"]);
				}
				else if (saveResult["TransType"] == "REC")
				{
					countPARORD = countPARORD + int.Parse(saveResult["cntItems"]);
					countPARRCV = countPARRCV + int.Parse(saveResult["cntItems"]);
					dateRCV = clean(saveResult["myDate"]);
				}
				else if (saveResult["TransType"] == "RTN")
				{
					countRTN = countRTN + int.Parse(saveResult["cntItems"]);
					dateRTN = clean(saveResult["myDate"]);
				}
			}

			sql = @"Select 
                                count(*) as cnt 
                            from qtet 
                            where Est_no = {0} and Part_ord_status = 'R';";

			List<Dictionary<String, String>> results = Database.select(
				AQQTETDatabase,
				sql,
				getEstNo(header.quoteNr)
			);

			// toCome is the number of the estimate's qtet lines whose Part_ord_status is 'R'. It
			// stays 0 when the count query does not return exactly one row.
			int toCome = 0;
			if (results.Count == 1)
			{
				toCome = int.Parse(results[0]["cnt"]);
			}

			// The placeholders are not in order: {5} is the ordered count, {6} the returned count,
			// {3} the received date and {7} the return date. Part_ord_date takes poDate rather
			// than a PartLog date, and the supplier name is cut to 30 characters.
			sql = @"UPDATE ovd SET 
                        Part_ord_date = IIF('{0}' = 'NULL', NULL, '{0}'),
                        Part_ord_no = '{5}',
                        Part_sup = '{1}',
                        Part_to_come = {2}, 
                        Part_to_come_date = IIF('{3}' = 'NULL', NULL, '{3}'),
                        Part_return_no = {6},
                        Part_return_date = IIF('{7}' = 'NULL', NULL, '{7}')
                    where Est_no = {4}";

			Database.update(
				AQQTEDatabase,
				sql,
				escapeLiteral(poDate),
				escapeLiteral(maxLengthString(supplierName, 30)),
				toCome.ToString(),
				dateRCV,
				getEstNo(header.quoteNr),
				countPARORD.ToString(),
				countRTN.ToString(),
				dateRTN
			);
		}

		/// <summary>
		/// Summarises one purchase order. Received lines are grouped into supplier invoices in
		/// JobPart, PartLog is written through processPartLog, and then ovd is refreshed.
		/// syncPurchaseOrders runs writePurchaseOrderDataLine on every line first, so the 'R' count
		/// in updateOVD sees the statuses just written.
		/// </summary>
		private void writePurchaseOrderHeader(EvviLia.BrilavelService.PurchaseOrderHeader_V2 header, List<PurchaseOrderData_V2> dataLines)
		{
			String orderNumber = getVersion(header).ToString();
			int purchaseOrderLineCount = 0;
			int purchaseOrderReceivedLineCount = 0;
			int purchaseOrderInvoiceCount = 0;
			int purchaseOrderReceivedInvoiceCount = 0;
			double totalCost = 0;
			double totalCostReceived = 0;

			List<String> supplierInvoiceNumberList = new List<String>();

			Dictionary<String, Dictionary<String, String>> invoices = new Dictionary<string, Dictionary<string, string>>();

			String accountCode = "";
			String supplierName = "";
			if (dataLines.Count > 0)
			{
				// The account code and supplier name come only from the JSON in the first line's
				// partDescn, cut to 8 and 40 characters. With no lines both stay empty.
				Dictionary<String, String> detail = JSON.decode<Dictionary<String, String>>(dataLines[0].partDescn);
				accountCode = maxLengthString(detail["accountCode"], 8) ?? "";
				supplierName = maxLengthString(detail["supplierName"], 40) ?? "";
			}

			String transactionType;

			// Its a credit note
			if (header.isCredit == "1")
			{
				transactionType = "RTN";

				// For a credit, each line adds 1 to the invoice count and cost × ordered quantity
				// to totalCost. invoices stays empty, so no JobPart rows are written. Each credit
				// number is collected once.
				foreach (PurchaseOrderData_V2 dataLine in dataLines)
				{
					purchaseOrderInvoiceCount += 1;
					purchaseOrderLineCount += int.Parse(dataLine.qtyOrdered);
					totalCost += double.Parse(dataLine.partCost) * int.Parse(dataLine.qtyOrdered);

					if (!supplierInvoiceNumberList.Contains(dataLine.supplierCreditNr)) supplierInvoiceNumberList.Add(dataLine.supplierCreditNr);
				}
			}
			else
			{
				// Only Process Invoice items for invoices and orders,
				// Credit notes should not do this.

				Debug.writeLine("Processing for invoices");
				foreach (PurchaseOrderData_V2 dataLine in dataLines)
				{
					try
					{
						// Only lines with something supplied feed an invoice, and their amounts
						// use qtySupplied. A line with cost 10, retail 15 and 2 supplied adds buy
						// 20 and list 30. invoiceTotal is always recomputed as buy × 1.1, so a
						// second line adding buy 5 to the same invoice gives buy 25 and total
						// 27.5.
						if (int.Parse(dataLine.qtySupplied) > 0)
						{
							String invoiceNumber = dataLine.supplierInvNr;
							double itemsReceived = int.Parse(dataLine.qtySupplied);

							double listPrice = double.Parse(dataLine.partRetail) * itemsReceived;
							double buyPrice = double.Parse(dataLine.partCost) * itemsReceived;

							if (invoices.ContainsKey(invoiceNumber))
							{
								Debug.writeLine("Adding line to invoice: " + invoiceNumber);

								double currentListPrice = double.Parse(invoices[invoiceNumber]["listPrice"]);
								double tListPrice = currentListPrice + listPrice;
								invoices[invoiceNumber]["listPrice"] = tListPrice.ToString();

								double currentBuyPrice = double.Parse(invoices[invoiceNumber]["buyPrice"]);
								double tBuyPrice = currentBuyPrice + buyPrice;
								invoices[invoiceNumber]["buyPrice"] = tBuyPrice.ToString();

								double tInvoiceTotal = tBuyPrice * 1.1;
								invoices[invoiceNumber]["invoiceTotal"] = tInvoiceTotal.ToString();
							}
							else
							{
								Debug.writeLine("Creating invoice: " + invoiceNumber);

								Dictionary<String, String> invoice = new Dictionary<String, String>();
								invoice["listPrice"] = listPrice.ToString();
								invoice["buyPrice"] = buyPrice.ToString();
								invoice["invoiceTotal"] = (buyPrice * 1.1).ToString();
								invoice["companyName"] = supplierName;
								invoice["quoteNumber"] = header.quoteNr;
								invoice["poNumber"] = dataLine.poNumber;
								invoice["reciptDate"] = dataLine.dateReceived;

								invoices.Add(invoiceNumber, invoice);
							}
						}
					}
					catch (Exception e)
					{
						// A parse failure inside the block is only logged. The same line still
						// goes through the counting below, where int.Parse can throw again and end
						// the whole sync in syncPurchaseOrders.
						Debug.writeLine("Unknown error: ", ErrorLevel.Fatal, e);
					}

					// Every line adds 1 to purchaseOrderInvoiceCount. A line counts as received
					// only when supplied covers ordered, and then its full ordered cost moves to
					// totalCostReceived. For example, ordered 3 and supplied 2 leaves all 3 × cost
					// pending.
					purchaseOrderInvoiceCount += 1;
					purchaseOrderLineCount += int.Parse(dataLine.qtyOrdered);
					purchaseOrderReceivedLineCount += int.Parse(dataLine.qtySupplied);

					double lineCost = double.Parse(dataLine.partCost) * int.Parse(dataLine.qtyOrdered);
					if (int.Parse(dataLine.qtyOrdered) <= int.Parse(dataLine.qtySupplied))
					{
						purchaseOrderReceivedInvoiceCount += 1;
						totalCostReceived += lineCost;
					}

					totalCost += lineCost;

					if (!supplierInvoiceNumberList.Contains(dataLine.supplierInvNr)) supplierInvoiceNumberList.Add(dataLine.supplierInvNr);
				}

				transactionType = "ORD";
			}

			// Each grouped invoice is updated when JobPart already holds it for this estimate, and
			// inserted otherwise.
			foreach (String sInvoiceNumber in invoices.Keys)
			{
				if (invoiceExists(
					invoices[sInvoiceNumber]["quoteNumber"],
					sInvoiceNumber,
					invoices[sInvoiceNumber]["poNumber"]
				))
				{
					updateInvoice(
						invoices[sInvoiceNumber]["quoteNumber"],
						sInvoiceNumber,
						invoices[sInvoiceNumber]["listPrice"],
						invoices[sInvoiceNumber]["buyPrice"],
						invoices[sInvoiceNumber]["invoiceTotal"],
						invoices[sInvoiceNumber]["reciptDate"]
					);
				}
				else
				{
					insertInvoice(
						invoices[sInvoiceNumber]["quoteNumber"],
						invoices[sInvoiceNumber]["companyName"],
						invoices[sInvoiceNumber]["listPrice"],
						invoices[sInvoiceNumber]["buyPrice"],
						sInvoiceNumber,
						invoices[sInvoiceNumber]["invoiceTotal"],
						invoices[sInvoiceNumber]["reciptDate"]
					);
				}
			}


			/**
			 * Save to PartLog
			 * poDate
			 */

			String poDate = DateTime.Parse(header.poDate).ToString("yyyy-MM-dd");

			// The per-line counts (purchaseOrderInvoiceCount and
			// purchaseOrderReceivedInvoiceCount) are passed as the line counts, so PartLog.OrdQty
			// counts lines, not units.
			processPartLog(
				header,
				orderNumber,
				poDate,
				supplierName,
				accountCode,
				transactionType,
				supplierInvoiceNumberList,
				purchaseOrderInvoiceCount,
				purchaseOrderReceivedInvoiceCount,
				totalCost,
				totalCostReceived
			);


			// This runs last so the ovd summary reads the PartLog rows written just above.
			updateOVD(header, poDate, supplierName);
		}

		/// <summary>
		/// RTN keeps one PartLog row per order holding the full credit. Any other order is split
		/// into an ORD row for what is still pending and a REC row for what has been received. For
		/// example, 3 lines costing 50 in all, with one fully received line costing 20, give ORD
		/// OrdQty 2, InvTot 30 and REC OrdQty 1, InvTot 20.
		/// </summary>
		private void processPartLog(EvviLia.BrilavelService.PurchaseOrderHeader_V2 header, String orderNumber, String poDate, String supplierName, String accountCode, String transactionType, List<String> supplierInvoiceNumberList, int purchaseOrderLineCount, int purchaseOrderReceivedLineCount, double totalCost, double totalCostReceived)
		{
			// The joined invoice numbers are cut to 12 characters, so "INV001,INV002" (13
			// characters) is stored as "INV001,INV00".
			String supplierInvoiceNumberListString = maxLengthString(String.Join(",", supplierInvoiceNumberList.ToArray()), 12);

			if (transactionType == "RTN")
			{
				if (partLogExists(header, orderNumber, transactionType))
					updatePartLog(
						header,
						orderNumber,
						accountCode,
						supplierName,
						poDate,
						transactionType,
						purchaseOrderLineCount.ToString(),
						totalCost.ToString(),
						supplierInvoiceNumberListString
					);
				else
					createPartLog(
						header,
						orderNumber,
						accountCode,
						supplierName,
						poDate, transactionType,
						purchaseOrderLineCount.ToString(),
						totalCost.ToString(),
						supplierInvoiceNumberListString
					);
			}
			else
			{
				int purchaseOrderPendingLineCount = purchaseOrderLineCount - purchaseOrderReceivedLineCount;
				int purchaseOrderReceivedLineCountT = purchaseOrderReceivedLineCount;

				double totalCostPending = totalCost - totalCostReceived;

				// Pending and received totals are rounded to 2 places. The RTN total above is
				// passed unrounded.
				String totalCostString = Math.Round(totalCostPending, 2).ToString();
				String totalCostReceivedString = Math.Round(totalCostReceived, 2).ToString();

				//ORD
				if (partLogExists(header, orderNumber, "ORD"))
					updatePartLog(
						header, orderNumber,
						accountCode,
						supplierName,
						poDate,
						"ORD",
						purchaseOrderPendingLineCount.ToString(),
						totalCostString,
						supplierInvoiceNumberListString
					);
				else
					createPartLog(
						header, orderNumber,
						accountCode,
						supplierName,
						poDate,
						"ORD",
						purchaseOrderPendingLineCount.ToString(),
						totalCostString,
						supplierInvoiceNumberListString
					);

				//REC
				if (partLogExists(header, orderNumber, "REC"))
					updatePartLog(
						header,
						orderNumber,
						accountCode,
						supplierName,
						poDate,
						"REC",
						purchaseOrderReceivedLineCountT.ToString(),
						totalCostReceivedString,
						supplierInvoiceNumberListString
					);
				else
					if (purchaseOrderReceivedLineCountT > 0)
					{
						// A REC row is created only once something has been received, but an
						// existing REC row is always updated, even down to 0.
						createPartLog(
							header,
							orderNumber,
							accountCode,
							supplierName,
							poDate,
							"REC",
							purchaseOrderReceivedLineCountT.ToString(),
							totalCostReceivedString,
							supplierInvoiceNumberListString
						);
					}
			}
		}

		/// <summary>
		/// Looks for the invoice under the plain supplier number or under the composite
		/// "number/poNumber" cut to 12 characters. For example, "INV123" with "PO45678" also
		/// matches "INV123/PO456".
		/// </summary>
		private bool invoiceExists(String quoteNumber, String supplierInvoiceNumber, String poNumber)
		{

			Debug.writeLine("Supplier Invoice Number: '" + supplierInvoiceNumber + "', poNumber: '" + poNumber + @"'", ErrorLevel.Info);
			String invoiceNumberT = supplierInvoiceNumber + "/" + poNumber;

			if (invoiceNumberT.Length > 12) invoiceNumberT = invoiceNumberT.Substring(0, 12);

			String sql = @"SELECT Est_no FROM JobPart 
                                where Est_no = {0} and (invc_no = '{1}' or invc_no = '{2}');";

			List<Dictionary<String, String>> result = Database.select(
				InvoiceDatabase,
				sql,
				getEstNo(quoteNumber),
				escapeLiteral(supplierInvoiceNumber),
				escapeLiteral(invoiceNumberT)
			);

			return result.Count > 0;
		}

		private void insertInvoice(String quoteNumber, String companyName, String listPrice, String buyPrice, String supplierInvoiceNumber, String invoiceTotal, String invoiceDate)
		{
			String sql = @"SELECT Job_no FROM ovd where Est_no = {0};";

			List<Dictionary<String, String>> results = Database.select(
				AQQTEDatabase,
				sql,
				getEstNo(quoteNumber)
			);

			// Returns without inserting unless exactly one ovd row exists for the estimate.
			if (results.Count != 1) return;

			String jobNumber = results[0]["Job_no"];

			// An empty Job_no is stored as 0 so the unquoted numeric slot in the INSERT stays
			// valid.
			if (jobNumber == "") jobNumber = "0";

			sql = @"INSERT INTO JobPart 
(Est_no, Job_no, iType, CompanyName, 
Buy, Sell, Invc_no, Invd_d, 
InvTot)
VALUES
({0},{1},7,'{2}',
{3},{4},'{5}','{6}',
{7});";


			// The invoice number is cut to 12 characters, the same form that updateInvoice matches
			// on. Buy takes the buy price and Sell the list price.
			if (supplierInvoiceNumber.Length > 12) supplierInvoiceNumber = supplierInvoiceNumber.Substring(0, 12);


			Database.insert(
				InvoiceDatabase,
				sql,
				getEstNo(quoteNumber),
				jobNumber,
				escapeLiteral(companyName),
				buyPrice,
				listPrice,
				escapeLiteral(supplierInvoiceNumber),
				escapeLiteral(invoiceDate),
				invoiceTotal
			);
		}

		private void updateInvoice(String quoteNumber, String supplierInvoiceNumber, String listPrice, String buyPrice, String invoiceTotal, String invoiceDate)
		{
			// Matches JobPart on the estimate and the plain invoice number cut to 12 characters,
			// and rewrites its amounts and receipt date.
			if (supplierInvoiceNumber.Length > 12) supplierInvoiceNumber = supplierInvoiceNumber.Substring(0, 12);

			String sql = @"update JobPart set Buy = {0}, 
                                                Sell = {1}, 
                                                InvTot = {2}, 
                                                Invd_d = '{5}' 
                                    where Est_no = {3} and Invc_no = '{4}';";

			Database.update(
				InvoiceDatabase,
				sql,
				buyPrice,
				listPrice,
				invoiceTotal,
				getEstNo(quoteNumber),
				escapeLiteral(supplierInvoiceNumber),
				escapeLiteral(invoiceDate)
			);
		}

		/// <summary>
		/// Queues a status change for a draft item. When poId or draftId differs from the current
		/// batch, the pending batch is sent first and the new pair is adopted. Price updates pass a
		/// null poId and purchase-order lines pass a null draftId, so moving between the two flows
		/// also flushes the batch.
		/// </summary>
		protected void addQuotePackageStatusFlag(String poId, String draftId, String draftItemId, String status, String oldStatus)
		{
			if (this.poId != poId || this.draftId != draftId)
			{
				sendQuotePackageStatusValues();

				this.poId = poId;
				this.draftId = draftId;
			}

			bool found = false;

			// A repeat for the same item moves its previous new flag into old and stores the new
			// one. For example, queuing O then R for one item leaves old O and new R, and the
			// original old flag is lost.
			for (int i = 0; i < statusUpdates.Count; i++)
			{
				if (statusUpdates[i]["draftItemId"] == draftItemId)
				{
					statusUpdates[i]["oldStatusFlag"] = statusUpdates[i]["newStatusFlag"];
					statusUpdates[i]["newStatusFlag"] = status;
					return;
				}
			}

			if (!found)
			{
				Dictionary<String, String> tArray = new Dictionary<String, String>();
				tArray.Add("draftItemId", draftItemId);
				tArray.Add("newStatusFlag", status);
				tArray.Add("oldStatusFlag", oldStatus);
				statusUpdates.Add(tArray);
			}
		}

		/// <summary>
		/// Drops entries whose flag did not change, empties the queue, and sends the rest together
		/// with the current poId and draftId through PCSoap.
		/// </summary>
		protected void sendQuotePackageStatusValues()
		{
			if (statusUpdates.Count == 0) return;

			List<Dictionary<String, String>> filteredStatusUpdates = new List<Dictionary<String, String>>();

			int row = 1;
			foreach (Dictionary<String, String> status in statusUpdates)
			{
				if (status["newStatusFlag"] == status["oldStatusFlag"])
				{
					continue;
				}

				Debug.writeLine("Row: " + row.ToString(), ErrorLevel.Debug);
				Debug.writeLine("DraftItemId: " + status["draftItemId"], ErrorLevel.Debug);
				Debug.writeLine("newStatusFlag: " + status["newStatusFlag"], ErrorLevel.Debug);
				Debug.writeLine("oldStatusFlag: " + status["oldStatusFlag"], ErrorLevel.Debug);
				row += 1;

				filteredStatusUpdates.Add(status);
			}
			// The queue is cleared even when every entry was filtered out.
			statusUpdates.Clear();

			if (filteredStatusUpdates.Count == 0) return;

			Debug.writeLine(@"Sending Status Values ('" + poId + "', '" + draftId + @"'): ", ErrorLevel.Debug);

			Dictionary<String, Object> message = new Dictionary<String, Object>();
			message.Add("hash", hash);
			message.Add("action", "setQuotePackageStatusFlag");
			message.Add("poID", poId);
			message.Add("draftID", draftId);
			message.Add("statusAry", filteredStatusUpdates);
			EvviLia.PCSoap.getWaitingPurchaseOrderList("JSON:" + JSON.encode(message));

			// The batch identity is cleared only after a message was actually sent.
			poId = null;
			draftId = null;
		}

		public String getLineStatus(PurchaseOrderData_V2 dataLine)
		{
			return getLineStatus(dataLine.quoteNr, dataLine.LineNo);
		}

		public String getLineStatus(AQ.AQPriceUpdate priceUpdate)
		{
			return getLineStatus(priceUpdate.quoteNumber, priceUpdate.lineNumber);
		}

		/// <summary>
		/// Reads Part_ord_status for one qtet line. The result is null unless exactly one row
		/// matches.
		/// </summary>
		public String getLineStatus(String quoteNumber, String lineNumber)
		{
			String sql = @"SELECT 
                                Part_ord_status 
                            FROM qtet 
                            WHERE Est_no = {0} and LnSeq = {1}";

			List<Dictionary<String, String>> rows = Database.select(
				AQQTETDatabase,
				sql,
				getEstNo(quoteNumber),
				lineNumber
			);

			String status = null;
			if (rows.Count == 1) status = rows[0]["Part_ord_status"];

			Debug.writeLine(@"Found line status '" + status + "'", ErrorLevel.Verbose, ErrorType.Message);

			return status;
		}

		/// <summary>
		/// Returns the queued entry for the item. For items not queued yet it returns a placeholder
		/// whose flags hold "WILL NEVER MATCH", so the queued-flag comparisons in hasOldLineStatus
		/// fail.
		/// </summary>
		protected Dictionary<String, String> getStoredLineStatus(String draftItemId)
		{
			foreach (Dictionary<String, String> statusUpdate in statusUpdates)
			{
				if (statusUpdate["draftItemId"] == draftItemId) return statusUpdate;
			}

			Dictionary<String, String> temp = new Dictionary<String, String>();
			temp.Add("draftItemId", draftItemId);
			temp.Add("newStatusFlag", "WILL NEVER MATCH");
			temp.Add("oldStatusFlag", "WILL NEVER MATCH");
			return temp;
		}

		protected bool hasOldLineStatus(AQ.AQPriceUpdate priceUpdate)
		{
			return hasOldLineStatus(priceUpdate.lastQuotePackageStatusFlag, priceUpdate.draftItemId, priceUpdate.quoteNumber, priceUpdate.lineNumber);
		}

		protected bool hasOldLineStatus(PurchaseOrderData_V2 dataLine)
		{
			// The draft item id and the last remote flag come from the JSON in partDescn. Both
			// keys must be present, or the indexer throws.
			Dictionary<String, String> tempDataPartDescn = JSON.decode<Dictionary<String, String>>(dataLine.partDescn);
			return hasOldLineStatus(tempDataPartDescn["lastQuotePackageStatusFlag"], tempDataPartDescn["draftItemID"], dataLine.quoteNr, dataLine.LineNo);
		}

		/// <summary>
		/// True when the local qtet line may be overwritten. That is the case when the remote
		/// status is null, when the local status equals the remote flag, or when it equals the
		/// queued old or new flag. For example, remote "O" with local "O" gives true, while remote
		/// "O" with local "R" and nothing queued gives false, and the callers then report
		/// "USER_MODIFIED" instead of writing.
		/// </summary>
		protected bool hasOldLineStatus(String remoteStatus, String draftItemId, String quoteNumber, String lineNumber)
		{
			Dictionary<String, String> storedLineStatus = getStoredLineStatus(draftItemId);

			String localLineStatus = getLineStatus(quoteNumber, lineNumber);

			Debug.writeLine("Has Old Line Status '" + draftItemId + "' == '" + remoteStatus + "' '" + localLineStatus + "' '" + storedLineStatus["oldStatusFlag"] + "' '" + storedLineStatus["newStatusFlag"] + "'", ErrorLevel.Verbose, ErrorType.Message);


			return !(remoteStatus != null && localLineStatus != remoteStatus && localLineStatus != storedLineStatus["oldStatusFlag"]) || localLineStatus == storedLineStatus["newStatusFlag"];
		}

		/// <summary>
		/// Writes one purchase-order line into qtet when the line is unchanged locally, then queues
		/// the resulting status flag.
		/// </summary>
		private void writePurchaseOrderDataLine(EvviLia.BrilavelService.PurchaseOrderHeader_V2 header, EvviLia.BrilavelService.PurchaseOrderData_V2 dataLine, List<EvviLia.BrilavelService.PurchaseOrderData_V2> dataLines)
		{
			String poDate = header.poDate;
			int purchaseOrderPendingLineCount = 0;

			// Fetch our account code etc
			Dictionary<String, String> partDetails = JSON.decode<Dictionary<String, String>>(dataLine.partDescn);

			// Only a null value is replaced. A missing key still throws at the indexer.
			if (partDetails["accountCode"] == null) partDetails["accountCode"] = "";

			// Has something already been shipped
			try
			{
				// Exceptions from int.Parse are swallowed here, so a bad qtySupplied on any line
				// only stops this count.
				foreach (EvviLia.BrilavelService.PurchaseOrderData_V2 item in dataLines)
				{
					if (int.Parse(item.qtySupplied) > 0) purchaseOrderPendingLineCount += 1;
				}
			}
			catch (Exception) { }

			String ordStatus = "";

			// Any credit gets C. A line gets R once a received date is set and supplied is at
			// least ordered, P when supplied is "-1", and O otherwise. For example, ordered 2 and
			// supplied 2 with a date gives R, while supplied 1 gives O.
			if (header.isCredit == "1")
			{
				ordStatus = "C";
			}
			else
			{
				if (dataLine.dateReceived != "" && int.Parse(dataLine.qtySupplied) >= int.Parse(dataLine.qtyOrdered))
					ordStatus = "R";
				else if (dataLine.qtySupplied == "-1")
					ordStatus = "P";
				else
					ordStatus = "O";
			}

			if (hasOldLineStatus(dataLine))
			{
				DateTime date = DateTime.Parse(poDate);
				// Remarks gets the supplier invoice number padded to 12 characters, followed by
				// the PO date as ddMMyyyy, cut to 29 characters. A short number therefore yields
				// 20 characters.
				String invoiceNumber = maxLengthString(dataLine.supplierInvNr.PadRight(12) + date.ToString("ddMMyyyy"), 29);

				bool supressCredits = Config.get("Application", "aqSupressCredits", false);
				String supressCreditOverride = "C";

				// By default the IIF keeps a line already marked C. With aqSupressCredits the
				// condition compares the line against the new status itself, so the new status is
				// always written.
				if (supressCredits)
				{
					//If we are supressing credits then we want to let this pass
					supressCreditOverride = "{3}";
				}

				// {6} fills Remarks with the invoice text, {7} fills Part_ord_cred with the
				// account code, and Part_trade and Part_rec_qty take the cost and the supplied
				// quantity.
				String sql = @"UPDATE qtet SET 
Remarks = '{6}',
Part_ord_status = IIF(Part_ord_status = '" + supressCreditOverride + @"',Part_ord_status,'{3}'),
Part_ord_date = '{2}', 
Part_trade = {4}, 
Part_rec_qty = {5},
Part_ord_cred = '{7}'
WHERE Est_no = {0} and LnSeq = {1}";

				Database.update(
					AQQTETDatabase,
					sql,
					getEstNo(dataLine.quoteNr),
					dataLine.LineNo,
					escapeLiteral(poDate),
					ordStatus,
					dataLine.partCost,
					dataLine.qtySupplied,
					escapeLiteral(invoiceNumber),
					escapeLiteral(partDetails["accountCode"])
				);

				// The status is read back after the update so the queued flag matches what qtet
				// now holds, including a C that the IIF kept.
				addQuotePackageStatusFlag(dataLine.poID, null, partDetails["draftItemID"], getLineStatus(dataLine), partDetails["lastQuotePackageStatusFlag"]);
			}
			else
			{
				addQuotePackageStatusFlag(dataLine.poID, null, partDetails["draftItemID"], "USER_MODIFIED", partDetails["lastQuotePackageStatusFlag"]);
			}
		}

		/*
		 * Where a billed line has Part_cc_ln == 0, shift the
		 * Part_cc_ln of all billed lines of the quote up by one
		 */
		private void updateZeroValuePartCCLnValues(String quoteNumber)
		{
			String sql = @"SELECT
Est_no, 
Part_cc_ln, 
Part_cc
    FROM qtet
    WHERE Est_no = {0} AND Part_cc_ln = 0 AND Part_cc = 'Y'";

			List<Dictionary<String, String>> saveResult = Database.select(
				AQQTETDatabase,
				sql,
				getEstNo(quoteNumber)
			);

			// For example, billed lines numbered 0, 1 and 2 become 1, 2 and 3. When no line is 0,
			// nothing changes.
			if (saveResult.Count == 0) return;

			// If any exist, do the update of the rows
			sql = @"update qtet 
                        set Part_cc_ln = Part_cc_ln + 1 
                        where Est_no = {0} AND Part_cc = 'Y'";

			Database.update(
				AQQTETDatabase,
				sql,
				getEstNo(quoteNumber)
			);
		}

		/// <summary>
		/// Uses the same status rules as writePurchaseOrderDataLine but sets only Part_ord_status.
		/// It writes no prices or remarks and queues no status flag.
		/// </summary>
		protected void markLineAsOrdered(EvviLia.BrilavelService.PurchaseOrderHeader_V2 header, EvviLia.BrilavelService.PurchaseOrderData_V2 dataLine)
		{
			Debug.writeLine("Marking line status.", EVVOVANTools.ErrorLevel.Info, ErrorType.Trace);

			String ordStatus = "";
			if (header.isCredit == "1")
			{
				ordStatus = "C";
			}
			else
			{
				if (dataLine.dateReceived != "" && int.Parse(dataLine.qtySupplied) >= int.Parse(dataLine.qtyOrdered))
					ordStatus = "R";
				else if (dataLine.qtySupplied == "-1")
					ordStatus = "P";
				else
					ordStatus = "O";
			}

			bool supressCredits = Config.get("Application", "aqSupressCredits", false);
			String supressCreditOverride = "C";

			if (supressCredits)
			{
				//If we are supressing credits then we want to let this pass
				supressCreditOverride = "{2}";
			}

			String sql = @"UPDATE qtet SET 
Part_ord_status = IIF(Part_ord_status = '" + supressCreditOverride + @"',Part_ord_status,'{2}')
WHERE Est_no = {0} and LnSeq = {1}";

			Database.update(
				AQQTETDatabase,
				sql,
				getEstNo(dataLine.quoteNr),
				dataLine.LineNo,
				ordStatus
			);
		}

		/// <summary>
		/// For each waiting order id, fetches its lines and headers, applies them locally according
		/// to the config options, and acknowledges each header with purchaseOrderSynced.
		/// </summary>
		public override void syncPurchaseOrders()
		{
			try
			{
				// Declared outside the loop, so lines collect across all order ids, keyed by poID.
				// A header whose poID has no lines throws KeyNotFoundException at the lookups
				// below.
				Dictionary<String, List<PurchaseOrderData_V2>> purchaseOrderLines = new Dictionary<string, List<EvviLia.BrilavelService.PurchaseOrderData_V2>>();

				foreach (String poId in PCSoap.getWaitingPurchaseOrderList(hash).ToList())
				{
					OrderData_V2 tempDataDs = PCSoap.getPurchaseOrders(hash, poId);

					foreach (PurchaseOrderData_V2 tempData in tempDataDs.PODataLines_V2)
					{
						if (purchaseOrderLines.ContainsKey(tempData.poID))
						{
							purchaseOrderLines[tempData.poID].Add(tempData);
						}
						else
						{
							List<PurchaseOrderData_V2> temp = new List<PurchaseOrderData_V2>();
							temp.Add(tempData);
							purchaseOrderLines.Add(tempData.poID, temp);
						}
					}

					bool supressCredits = Config.get("Application", "aqSupressCredits", false);

					foreach (PurchaseOrderHeader_V2 header in tempDataDs.POHeaderLines_V2)
					{
						// A suppressed credit is acknowledged without touching any local data.
						if (supressCredits && header.isCredit == "1")
						{
							//We are supressing credits so don't even bother sync this.
							PCSoap.purchaseOrderSynced(hash, header.quoteNr);
						}
						else if (Config.get("Application", "doNotTouchListPrice", false) || Config.get("Application", "justMarkAsO", false))
						{
							Debug.writeLine("Not touching list price.", ErrorLevel.Info, ErrorType.Trace);
							// Just mark the items as ordered
							foreach (PurchaseOrderData_V2 purchaseOrderLine in purchaseOrderLines[header.poID])
							{
								markLineAsOrdered(header, purchaseOrderLine);
							}

							//Send Confirmation
							PCSoap.purchaseOrderSynced(hash, header.quoteNr);
						}
						else
						{
							// Fix up billing lines etc
							updateZeroValuePartCCLnValues(header.quoteNr);

							foreach (EvviLia.BrilavelService.PurchaseOrderData_V2 purchaseOrderLine in purchaseOrderLines[header.poID])
							{
								writePurchaseOrderDataLine(header, purchaseOrderLine, purchaseOrderLines[header.poID]);
							}

							writePurchaseOrderHeader(header, purchaseOrderLines[header.poID]);

							PCSoap.purchaseOrderSynced(hash, header.quoteNr);
						}
					}

					// Queued status flags are flushed after every order id.
					sendQuotePackageStatusValues();
				}
			}
			catch (Exception e)
			{
				// Any exception ends the whole run. Orders acknowledged earlier in the run stay
				// acknowledged.
				Debug.writeLine("Fatal Error: ", EVVOVANTools.ErrorLevel.Fatal, e);
			}
		}

		protected String roundCurrency(double number)
		{
			// Rounds to cents with midpoints away from zero: 1.125 becomes 112.5, then 113, then
			// 1.13. Default rounding would give 1.12.
			return (Math.Round(number * 100, MidpointRounding.AwayFromZero) / 100.0d).ToString();
		}

		/// <summary>
		/// Recomputes the estimate's parts and grand totals in QteTotal and ovd from the billed
		/// qtet lines. mergePriceUpdates calls it once per changed quote.
		/// </summary>
		protected void updatePriceRollupsInAQ(String quoteNumber)
		{
			// Sums list and adjusted amounts over billed lines, skipping those whose description
			// contains ".C".
			String sql = @"select 
sum(Part_list) as eTotal,         
sum(Adj_part_amt) as aTotal
from qtet where Part_CC = 'Y' and Est_no = {0} and Desp not like '%.C%'; ";

			List<Dictionary<String, String>> parts = Database.select(
				AQQTETDatabase,
				sql,
				getEstNo(quoteNumber)
			);

			// Leaves the totals untouched when either query does not return exactly one row.
			if (parts.Count != 1) return;

			String partsEstimate = parts[0]["eTotal"];
			String partsAdjusted = parts[0]["aTotal"];

			/* QteTotal */
			sql = @"select
(EAmt_Lbr + EAmt_FG + EAmt_Sub + EAmt_PM + EAmt_BM) as eSubTotal, 
(AAmt_Lbr + AAmt_FG + AAmt_Sub + AAmt_PM + AAmt_BM) as aSubTotal
FROM QteTotal 
WHERE EstNo = {0}";

			List<Dictionary<String, String>> totals = Database.select(
				AQESTTOTDatabase,
				sql,
				getEstNo(quoteNumber)
			);

			if (totals.Count != 1) return;

			String eSubTotal = totals[0]["eSubTotal"];
			String aSubTotal = totals[0]["aSubTotal"];

			sql = @"update QteTotal set   EAmt_Parts = {0},
            EAmt_Tax1 = {1},
            EAmt_Tax2 = {2},
            EAmt_Total = {3},

            AAmt_Parts = {4},
            AAmt_Tax1 = {5},
            AAmt_Tax2 = {6},
            AAmt_Total = {7}
WHERE EstNo = {8}";


			// For example, parts 100 and other subtotals 200 give Parts 100, Tax1 300, Tax2 30 and
			// Total 330. The adjusted amounts follow the same pattern.
			double ePartsAndSubTotal = double.Parse(partsEstimate) + double.Parse(eSubTotal);
			double aPartsAndSubTotal = double.Parse(partsAdjusted) + double.Parse(aSubTotal);

			Database.update(
				AQESTTOTDatabase,
				sql,
				roundCurrency(double.Parse(partsEstimate)),
				roundCurrency(ePartsAndSubTotal),
				roundCurrency(ePartsAndSubTotal * 0.1),
				roundCurrency(ePartsAndSubTotal * 0.1 + ePartsAndSubTotal),

				roundCurrency(double.Parse(partsAdjusted)),
				roundCurrency(aPartsAndSubTotal),
				roundCurrency(aPartsAndSubTotal * 0.1),
				roundCurrency(aPartsAndSubTotal * 0.1 + aPartsAndSubTotal),

				getEstNo(quoteNumber)
			);


			/* OVD */
			sql = @"update ovd set 
Est_amt = {0}, 
Est_total = {0} 
where Est_no = {1}";


			// Est_amt and Est_total both take the estimated grand total, 330 in the example above.
			Database.update(
				AQQTEDatabase,
				sql,

				roundCurrency(ePartsAndSubTotal * 0.1 + ePartsAndSubTotal),
				getEstNo(quoteNumber)
			);
		}

		protected void writeRemotePriceUpdates(PCGeneric.QuotePackages.AQ.AQPriceUpdate priceUpdate)
		{
			//If we have an old line status then we need to update 
			//part list and all the rest since mark up and stuff has changed
			//However if the user has changed anything we only change the
			//Part_ord_status
			if (hasOldLineStatus(priceUpdate))
			{
				/**
				 * Part_list
				 * Adj_part_amt
				 * Part_no
				 */
				String markUp = "0";
				String partList;
				String adjPartAmt;
				String partUnitList;

				// With insurerMarkUp "0" the line is flagged L and priced from the list: list 50 ×
				// qty 2 gives Part_list 100 and a unit list of 50. Any other markup flags T, so
				// cost 40 × 2 gives Part_list 80, and with markup 20 the unit list becomes 50 ×
				// 1.2 = 60.
				if (priceUpdate.insurerMarkUp == "0")
				{
					markUp = "L";
					partList = (double.Parse(priceUpdate.insurerListPrice) * int.Parse(priceUpdate.quantityRequested)).ToString();
					adjPartAmt = partList;
					partUnitList = priceUpdate.insurerListPrice;
				}
				else
				{
					markUp = "T";
					partList = (double.Parse(priceUpdate.costPrice) * int.Parse(priceUpdate.quantityRequested)).ToString();
					adjPartAmt = partList;
					partUnitList = (double.Parse(priceUpdate.insurerListPrice) * (1 + (double.Parse(priceUpdate.insurerMarkUp) / 100))).ToString();
				}

				String partsListString = "Part_list = {2}, ";
				String partUnitListString = "part_unit_list = {4}, ";
				String partAdjAmountString = "Adj_part_amt = {3},";
				String partNoString = "Part_no = '{0}', ";

				//Do this incase they have always been wrong and we now want to correct them
				//Howere if the user has changed anything don't change it, the user has
				//done that on purpose and we don't want to undo it
				if (Config.get("Application", "doNotTouchListPrice", false))
				{
					partsListString = "Part_list = IIF(Part_list = 0 or Part_list is null,{2}, Part_list), ";
					partUnitListString = "part_unit_list = IIF(part_unit_list = 0 or part_unit_list is null,{4}, part_unit_list), ";
					partAdjAmountString = "Adj_part_amt = IIF(Adj_part_amt = 0 or Adj_part_amt is null,{3}, Adj_part_amt), ";
					partNoString = "Part_no = IIF(Part_no is null or Part_no = '','{0}', Part_no), ";
				}

				//Check the option for adjust amount
				if (Config.get("Application", "doNotTouchAdjustedAmount", false))
				{
					partAdjAmountString = "Adj_part_amt = IIF(Adj_part_amt = 0 or Adj_part_amt is null,{3},Adj_part_amt),";
				}


				// Part_ord_status becomes P only when it is empty. Part_tax_PC keeps its value for
				// L lines and takes the markup for T lines. {8} writes the cost price to
				// Part_trade.
				String sql = "UPDATE qtet SET \r\n    " +
					partNoString + "\r\n    Part_Qty = {1}, \r\n    " +
					partsListString + "\r\n    " +
					partAdjAmountString + "\r\n    " +
					partUnitListString + "\r\n    Part_trade = {8},\r\n    Part_Remarks = '{9}', \r\n    Part_ord_status = IIF(Part_ord_status IS NULL OR Part_ord_status='','P', Part_ord_status),\r\n    Part_tax_PC = IIF('{11}'='L',Part_tax_PC,{10}),\r\n    Tax_code = '{11}'\r\nwhere Est_no = {5} and LnSeq = {6}";

				Database.update(
					AQQTETDatabase,
					sql,
					escapeLiteral(maxLengthString(priceUpdate.insurerPartNumber, 20)),
					priceUpdate.quantityRequested,
					partList,
					adjPartAmt,
					partUnitList,
					getEstNo(priceUpdate.quoteNumber),
					priceUpdate.lineNumber,
					maxLengthString(priceUpdate.partDescription, 50),
					priceUpdate.costPrice,
					escapeLiteral(priceUpdate.partRemarks),
					priceUpdate.insurerMarkUp,
					markUp
				);

				// The status is read back after the write so the queued flag reflects the stored
				// state.
				addQuotePackageStatusFlag(null, priceUpdate.draftId, priceUpdate.draftItemId, getLineStatus(priceUpdate), priceUpdate.lastQuotePackageStatusFlag);
			}
			else
			{
				addQuotePackageStatusFlag(null, priceUpdate.draftId, priceUpdate.draftItemId, "USER_MODIFIED", priceUpdate.lastQuotePackageStatusFlag);
			}
		}

		protected void writeRemotePriceUpdateNewLine(PCGeneric.QuotePackages.AQ.AQPriceUpdate priceUpdate)
		{
			// The new billing number is one past the highest billed Part_cc_ln of the estimate. A
			// blank result, when there are no billed lines, falls back to 1.
			String partCCLn = "SELECT MAX(Part_cc_ln) + 1 as partCCLn from qtet where Part_CC = 'Y' and Est_no = {0}";

			partCCLn = Database.select(
				AQQTETDatabase,
				partCCLn,
				getEstNo(priceUpdate.quoteNumber)
			)[0]["partCCLn"];

			if (partCCLn.Trim() == "") partCCLn = "1";

			String markUp;
			String partList;
			String adjPartAmt;
			String partUnitList;

			// If there is no markup then we need to change the tax rate to L 
			// otherwise T.
			if (priceUpdate.insurerMarkUp == "0")
			{
				markUp = "L";
				partList = (double.Parse(priceUpdate.insurerListPrice) * int.Parse(priceUpdate.quantityRequested)).ToString();
				adjPartAmt = partList;
				partUnitList = priceUpdate.insurerListPrice;
			}
			else
			{
				markUp = "T";
				partList = (double.Parse(priceUpdate.costPrice) * int.Parse(priceUpdate.quantityRequested)).ToString();
				adjPartAmt = partList;
				partUnitList = (double.Parse(priceUpdate.insurerListPrice) * (1 + (double.Parse(priceUpdate.insurerMarkUp) / 100))).ToString();
			}

			String partCost = priceUpdate.costPrice;

			String billingType = "P";
			String quantityRequested = priceUpdate.quantityRequested;

			// A negative quantity makes a C line with the cost and unit list negated and the
			// quantity made positive. For example, qty -2 with cost 15 stores qty 2, cost -15 and
			// type C. Part_list was computed before this step, so it keeps the negative sign.
			if (int.Parse(priceUpdate.quantityRequested) < 0)
			{
				billingType = "C";
				partCost = (float.Parse(partCost) * -1).ToString();
				partUnitList = (float.Parse(partUnitList) * -1).ToString();
				quantityRequested = Math.Abs(int.Parse(quantityRequested)).ToString();
			}

			// Part_ord_Status receives the billing type, P or C. Supp_no is 0 and Part_ass is 'Y'.
			String sql = @"INSERT INTO qtet 
(Part_CC,   Supp_no,  Tax_code,     Part_ord_Status,    Part_ass,
    Est_no,     Desp,       Part_no,
    Part_Qty,   Part_list,  Adj_part_amt, 
    part_unit_list,     Part_cc_ln,     Part_ord_cred, 
    Part_trade, Part_tax_PC) 
VALUES 
('Y',0,'{10}','{12}','Y',
    {0},'{1}','{2}',
    {3}, {4}, {5},
    {6}, {7}, '{8}',
    {9},{11})";

			Database.insert(
				AQQTETDatabase,
				sql,
				getEstNo(priceUpdate.quoteNumber),
				escapeLiteral(maxLengthString(priceUpdate.partDescription, 50)),
				escapeLiteral(maxLengthString(priceUpdate.insurerPartNumber, 20)),
				quantityRequested,
				partList,
				adjPartAmt,

				partUnitList,
				partCCLn,
				escapeLiteral(priceUpdate.accountCode),
				partCost,
				markUp,
				priceUpdate.insurerMarkUp,
				billingType
			);

			//Find the line we just inserted
			String sql2 = "SELECT LnSeq from qtet where Part_cc_ln = {0} and Est_no = {1}";

			// The inserted line is found by its new Part_cc_ln. res[0] throws if no row matches.
			List<Dictionary<String, String>> res = Database.select(
				AQQTETDatabase,
				sql2,
				partCCLn,
				getEstNo(priceUpdate.quoteNumber)
			);

			// The server is told the local LnSeq, so later updates for this draft item arrive as
			// existing lines.
			PCSoap.updateNewItemLineNo(hash, priceUpdate.draftItemId, res[0]["LnSeq"]);
			addQuotePackageStatusFlag(null, priceUpdate.draftId, priceUpdate.draftItemId, getLineStatus(priceUpdate.quoteNumber, res[0]["LnSeq"]), priceUpdate.lastQuotePackageStatusFlag);
		}

		/// <summary>
		/// Applies every pending remote price update and then recomputes totals once per touched
		/// quote.
		/// </summary>
		public override void mergePriceUpdates()
		{
			List<PriceUpdate> priceUpdates = PCSoap.fetchAllPriceUpdates(hash).ToList();

			if (priceUpdates.Count == 0) return;

			List<String> updatedQuotes = new List<String>();
			//Write to AQ
			foreach (PriceUpdate priceUpdate in priceUpdates)
			{
				AQ.AQPriceUpdate aQPriceUpdate = new AQ.AQPriceUpdate(priceUpdate);

				// A LineNo of -1 marks a line that does not yet exist locally.
				if (int.Parse(priceUpdate.LineNo) == -1) writeRemotePriceUpdateNewLine(aQPriceUpdate);
				else writeRemotePriceUpdates(aQPriceUpdate);

				if (!updatedQuotes.Contains(priceUpdate.quoteNr)) updatedQuotes.Add(priceUpdate.quoteNr);
			}


			// Flags are sent before the rollups, so a failure in updatePriceRollupsInAQ does not
			// lose them.
			sendQuotePackageStatusValues();

			foreach (String quoteNumber in updatedQuotes)
				updatePriceRollupsInAQ(quoteNumber);
		}

		protected String clean(String value)
		{
			// Removes single quotes entirely, unlike escapeLiteral, which doubles them.
			return value.Replace("'", "");
		}

		private String escapeLiteral(String value)
		{
			// Doubles single quotes for use inside quoted SQL literals; null passes through as
			// null.
			return value == null ? null : value.Replace("'", "''");
		}
	}
}
