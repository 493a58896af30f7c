/*
 * Wraps the generated SOAP client in static helpers that log each remote call and its arguments,
 * and log again when the call fails. Every public method reaches the service through the use
 * property, which builds one shared client with createEvviLia on demand and replaces it once its
 * channel has faulted. The endpoint URL and the client instance live in static fields shared by
 * all callers and threads. convertArgs turns call arguments into readable log text, expanding
 * string arrays, header objects and data line arrays field by field. Failures are logged with the
 * exception attached and then thrown again to the caller.
 */
namespace EvviLia {
    using EvviLia.BrilavelService;
    using EVVOVANTools;
    using System;
    using System.ServiceModel;
    using System.Net;	
    
    
    /// <summary>
    /// All members are static, so every caller in the process shares the one endpoint URL in
    /// evviLiaUrl and the one client held in soap.
    /// </summary>
    public class PCSoap {
        /// <summary>
        /// Builds a basic HTTP SOAP client. The endpoint URL is read from the "Brilavel"/"soapUrl"
        /// config entry, and the built-in URL is the fallback. The result is stored in the static
        /// field for reuse.
        /// </summary>
        protected static brilavelPortTypeClient createEvviLia() {
			
			// Turning off Expect100Continue makes HTTP requests send their body at once instead of
			// first waiting for a 100-continue reply from the server; this is a process-wide
			// ServicePointManager setting, not one limited to this client.
			ServicePointManager.Expect100Continue = false;
			// The current field value is passed as the third argument and the result is written
			// back to the field, so a later rebuild passes the previously read URL in that
			// position.
			evviLiaUrl = Config.get("Brilavel", "soapUrl", evviLiaUrl);
			// An https address takes transport security; the binding refuses it otherwise.
			BasicHttpBinding binding = new BasicHttpBinding(evviLiaUrl.StartsWith("https:", StringComparison.OrdinalIgnoreCase) ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
			
			// 33554432 bytes is 32 MiB (32 × 1024 × 1024). The three limits are kept equal
			// because, with the default buffered transfer mode, WCF requires MaxBufferSize to
			// match MaxReceivedMessageSize; a reply larger than this makes the call throw.
			binding.MaxBufferPoolSize = 33554432;
			
			binding.MaxBufferSize = 33554432; 
			
			binding.MaxReceivedMessageSize = 33554432;
			EndpointAddress endpoint = new EndpointAddress(evviLiaUrl);
			// The new client is stored in the static field before it is returned; ClientBase opens
			// its channel on the first operation call rather than here.
			soap = new brilavelPortTypeClient(binding, endpoint);
			return soap;
        }
        
		/// <summary>
		/// Builds one log string by appending each argument after a leading space. For example
		/// convertArgs("C1", 5, 7) gives " C1 5 7", and a string array {"A", "B"} adds " 0:A 1:B".
		/// With no arguments the result is the empty string.
		/// </summary>
		protected static  string convertArgs(params object[] args){
			string retVal = "";
			foreach(object argument in args){
				
				
				
				// Dispatch is on the runtime type's full name. Renaming or moving these types to
				// another namespace silently drops them to the default ToString() branch. A null
				// argument goes to the default branch and is logged as empty.
				switch(argument == null ? "" : argument.GetType().ToString()){
					case "System.String[]":
						string[] passStrings = (string[])argument;
						for (int i = 0; i < passStrings.Length; i++){
							retVal = retVal + " " + i + ":" + passStrings[i];
						}
						break;
					// Header fields are written each on its own line in a fixed order, then two
					// blank lines; a field appears in the log only if it has a line here.
					case "EvviLia.BrilavelService.HeaderLines":
						HeaderLines passHeaderLines = (HeaderLines)argument;
						retVal = retVal + " HeaderLines Values:\n";
						retVal = retVal + " ClaimNo:" + passHeaderLines.ClaimNo + "\n";
						retVal = retVal + " CustName:" + passHeaderLines.CustName + "\n";
						retVal = retVal + " EstimatorName:" + passHeaderLines.EstimatorName + "\n";
						retVal = retVal + " localAppVersion:" + passHeaderLines.localAppVersion + "\n";
						retVal = retVal + " QuoteNo:" + passHeaderLines.QuoteNo + "\n";
						retVal = retVal + " Rego:" + passHeaderLines.Rego + "\n";
						retVal = retVal + " VehBodyStyle:" + passHeaderLines.VehBodyStyle + "\n";
						retVal = retVal + " VehColour:" + passHeaderLines.VehColour + "\n";
						retVal = retVal + " VehMake:" + passHeaderLines.VehMake + "\n";
						retVal = retVal + " VehModel:" + passHeaderLines.VehModel + "\n";
						retVal = retVal + " VehModelNo:" + passHeaderLines.VehModelNo + "\n";
						retVal = retVal + " VehMonth:" + passHeaderLines.VehMonth + "\n";
						retVal = retVal + " VehSeries:" + passHeaderLines.VehSeries + "\n";
						retVal = retVal + " VehTransmission:" + passHeaderLines.VehTransmission + "\n";
						retVal = retVal + " VehYear:" + passHeaderLines.VehYear + "\n";
						retVal = retVal + " VINNo:" + passHeaderLines.VINNo + "\n";
						retVal = retVal + "\n\n";
						break;
					// Each element gets its index in the heading, such as " Dataline Values:0".
					// Elements are read without a null check, so a null element throws
					// NullReferenceException from inside the caller's try block, and the catch
					// then calls convertArgs again with the same arguments.
					case "EvviLia.BrilavelService.DataLines[]":
						DataLines[] passDataLines = (DataLines[])argument;
						for (int i = 0; i < passDataLines.Length; i++){
							DataLines passDataLine = (DataLines)passDataLines[i];
							retVal = retVal + " Dataline Values:" + i + "\n";
							retVal = retVal + " AddlQuoteNo:" + passDataLine.AddlQuoteNo + "\n";
							retVal = retVal + " Description:" + passDataLine.Description + "\n";
							retVal = retVal + " ItemType:" + passDataLine.ItemType + "\n";
							retVal = retVal + " LineNo:" + passDataLine.LineNo + "\n";
							retVal = retVal + " LineQty:" + passDataLine.LineQty + "\n";
							retVal = retVal + " PartNR:" + passDataLine.PartNR + "\n";
							retVal = retVal + " QuoteNo:" + passDataLine.QuoteNo + "\n";
							retVal = retVal + " TradePrice:" + passDataLine.TradePrice + "\n";
							retVal = retVal + "\n\n";
							
						}
						break;
						// Integers, null and any other type go through string concatenation, which
						// uses ToString() and adds nothing after the space for null.
						default:
							retVal = retVal + " " + argument;
						break;
				}
			}
			return retVal;
		}
        
        /// <summary>
        /// Each wrapper below has the same shape: log the call at ALERT level, forward it to the
        /// shared client through use, and on any exception log at ERROR level with the exception
        /// attached and throw it again, so callers still see the failure.
        /// </summary>
        public static bool verifyPartsUpdate(string clientId, int draftId, int draftItemId) {
            try {
				
				Debug.writeLine("Calling verifyPartsUpdate "  + convertArgs(clientId, draftId, draftItemId), ErrorLevel.ALERT, ErrorType.BRILAVEL);
                return use.verifyPartsUpdate(clientId, draftId, draftItemId);
            }
            catch(Exception e) {
				Debug.writeLine("Failed calling verifyPartsUpdate "  + convertArgs(clientId, draftId, draftItemId) + " ", ErrorLevel.ERROR, ErrorType.BRILAVEL, e);
				
				throw e;
            }
        }
        
        public static bool updateNewItemLineNo(string clientId, string draftItemId, string newLineNumber) {
            try {
				Debug.writeLine("Calling updateNewItemLineNo "  + convertArgs(clientId, draftItemId, newLineNumber) , ErrorLevel.ALERT, ErrorType.BRILAVEL);
                return use.updateNewItemLineNo(clientId, draftItemId, newLineNumber);
            }
            catch(Exception e) {
				Debug.writeLine("Failed calling updateNewItemLineNo "  + convertArgs(clientId, draftItemId, newLineNumber) + " ", ErrorLevel.ERROR, ErrorType.BRILAVEL, e);
				
				throw e;
            }
        }
        
        /// <summary>
        /// imageContent goes through convertArgs unchanged, so both the call line and the failure
        /// line carry the whole image string.
        /// </summary>
        public static bool uploadImage(string clientId, int importId, string imageContent) {
            try {
                
				Debug.writeLine("Calling UploadImage "  + convertArgs(clientId, importId, imageContent), ErrorLevel.ALERT, ErrorType.BRILAVEL);
                return use.UploadImage(clientId, importId, imageContent);
            }
            catch(Exception e) {
				Debug.writeLine("Failed calling UploadImage "  + convertArgs(clientId, importId, imageContent) + " ", ErrorLevel.ERROR, ErrorType.BRILAVEL, e);
				throw e;
            }
        }
        
        /// <summary>
        /// The header and every line are expanded field by field in the log before the request is
        /// sent, and again on failure; the int returned by the service is passed back as is.
        /// </summary>
        public static int sendData(string clientId, BrilavelService.HeaderLines header, BrilavelService.DataLines[] lines) {
            try {
				
				Debug.writeLine("Calling SendData "  + convertArgs(clientId, header, lines), ErrorLevel.ALERT, ErrorType.BRILAVEL);
                return use.SendData(clientId, header, lines);
            }
            catch(Exception e) {
				Debug.writeLine("Failed calling SendData "  + convertArgs(clientId, header, lines) + " ", ErrorLevel.ERROR, ErrorType.BRILAVEL, e);
				
				throw e;
            }
        }
        
        public static BrilavelService.ConfigData getConfig(string clientId) {
            try {
				
				Debug.writeLine("Calling GetConfig "  + convertArgs(clientId), ErrorLevel.ALERT, ErrorType.BRILAVEL);
                return use.GetConfig(clientId);
            }
            catch(Exception e) {
				Debug.writeLine("Failed calling GetConfig "  + convertArgs(clientId) + " ", ErrorLevel.ERROR, ErrorType.BRILAVEL, e);
				
				throw e;
            }
        }

		/// <summary>
		/// Returns whatever array the service sends back; nothing here checks it for null or empty.
		/// </summary>
		public static string[] getList(string clientId) {
            try {
				
				Debug.writeLine("Calling GetList "  + convertArgs(clientId), ErrorLevel.ALERT, ErrorType.BRILAVEL);
                return use.GetList(clientId);
            }
            catch(Exception e) {
				Debug.writeLine("Failed calling GetList "  + convertArgs(clientId) + " ", ErrorLevel.ERROR, ErrorType.BRILAVEL, e);
				
				throw e;
            }
        }
        
        /// <summary>
        /// The quote numbers are logged as index:value pairs by the string array branch of
        /// convertArgs.
        /// </summary>
        public static bool clearList(string clientId, string[] quoteNumbers) {
            try {
                
				Debug.writeLine("Calling ClearList "  + convertArgs(clientId, quoteNumbers), ErrorLevel.ALERT, ErrorType.BRILAVEL);
                return use.ClearList(clientId, quoteNumbers);
            }
           
            catch(Exception e) {
				Debug.writeLine("Failed calling ClearList "  + convertArgs(clientId, quoteNumbers) + " ", ErrorLevel.ERROR, ErrorType.BRILAVEL, e);
				
				throw e;
            }
        }
        
        public static string[] getWaitingPurchaseOrderList(string clientId) {
            try {
                
				Debug.writeLine("Calling GetWaitingPurchaseOrderList "  + convertArgs(clientId), ErrorLevel.ALERT, ErrorType.BRILAVEL);
                return use.GetWaitingPurchaseOrderList(clientId);
            }
            catch(Exception e) {
				Debug.writeLine("Failed calling GetWaitingPurchaseOrderList "  + convertArgs(clientId) + " ", ErrorLevel.ERROR, ErrorType.BRILAVEL, e);
				
				throw e;
            }
        }
        
        /// <summary>
        /// This calls the service's GetPurchaseOrders_V2 operation and returns its OrderData_V2
        /// result; the client's GetPurchaseOrders operation, which returns OrderData, is not used
        /// here.
        /// </summary>
        public static BrilavelService.OrderData_V2 getPurchaseOrders(string clientId, string quoteNumber) {
            try {
				Debug.writeLine("Calling GetPurchaseOrders_V2 "  + convertArgs(clientId, quoteNumber), ErrorLevel.ALERT, ErrorType.BRILAVEL);
                return use.GetPurchaseOrders_V2(clientId, quoteNumber);
            }
            catch(Exception e) {
				Debug.writeLine("Failed calling GetPurchaseOrders_V2 "  + convertArgs(clientId, quoteNumber) + " ", ErrorLevel.ERROR, ErrorType.BRILAVEL, e);
				
				throw e;
            }
        }
        
        public static bool purchaseOrderSynced(string clientId, string quoteNumber) {
            try {
				Debug.writeLine("Calling PurchaseOrderSynced "  + convertArgs(clientId, quoteNumber), ErrorLevel.ALERT, ErrorType.BRILAVEL);
                return use.PurchaseOrderSynced(clientId, quoteNumber);
            }
            catch(Exception e) {
				Debug.writeLine("Failed calling PurchaseOrderSynced "  + convertArgs(clientId, quoteNumber) + " ", ErrorLevel.ERROR, ErrorType.BRILAVEL, e);

				throw e;
            }
        }
        
        /// <summary>
        /// PriceUpdate arrays have no branch in convertArgs, but only the client id is logged here,
        /// so that does not arise.
        /// </summary>
        public static PriceUpdate[] fetchAllPriceUpdates(string clientId) {
            try {
				Debug.writeLine("Calling fetchAllPriceUpdates "  + convertArgs(clientId), ErrorLevel.ALERT, ErrorType.BRILAVEL);
                return use.fetchAllPriceUpdates(clientId);
            }
            catch(Exception e) {
				Debug.writeLine("Failed calling fetchAllPriceUpdates "  + convertArgs(clientId) + " ", ErrorLevel.ERROR, ErrorType.BRILAVEL, e);
				
				throw e;
            }
        }
        
        public static PriceUpdate[] fetchSinglePriceUpdates(string clientId, string quoteNumber) {
            try {
                
				Debug.writeLine("Calling fetchSinglePriceUpdates "  + convertArgs(clientId, quoteNumber), ErrorLevel.ALERT, ErrorType.BRILAVEL);
                return use.fetchSinglePriceUpdates(clientId, quoteNumber);
            }
            catch(Exception e) {
				Debug.writeLine("Failed calling fetchSinglePriceUpdates "  + convertArgs(clientId, quoteNumber) + " ", ErrorLevel.ERROR, ErrorType.BRILAVEL, e);
				
				throw e;
            }
        }
        
        /// <summary>
        /// Lazily builds the shared client on first use and reuses it for every later call. A
        /// client whose channel has faulted is built again.
        /// </summary>
        protected static brilavelPortTypeClient use{
            // The state check runs at the start of each access, so a call that faults the channel
            // still throws; only the next call through use gets a fresh client.
            get {
                // createEvviLia assigns the static field as well as returning it, so only the
                // first access creates a client. The check is not locked, so two threads arriving
                // together can each build one, and the last assignment wins.
                if(soap == null || soap.State == CommunicationState.Faulted) return createEvviLia();
                else return soap;
            }
        }

		/// <summary>
		/// Holds the endpoint URL; createEvviLia replaces it with the value read from config each
		/// time a client is built.
		/// </summary>
		protected static string evviLiaUrl = "https://soap1.ordergateway.example/SoapServer/soapserver.php";
        
        /// <summary>
        /// Null until the first access through use; afterwards holds the most recently built
        /// client.
        /// </summary>
        protected static brilavelPortTypeClient soap = null;
    }
}
