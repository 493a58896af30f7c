/*
 * Loads a user's configuration by hash and runs that user's quote processing with it. The
 * constructor calls requestConfig. That method takes config data from a stored copy under an hour
 * old, or else from a SOAP call whose result is then stored. It parses the IDs and intervals into
 * fields, picks a processor by config ID and writes the current interval into the ServiceRunner
 * entry for this executable. The user is marked valid only when all of that succeeds. process then
 * has the processor set up, handle each pending quote request and, unless it is the XML processor,
 * sync orders, prices and line items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PCGeneric.Quote;
using EVVOVANTools;
using PCGeneric.QuotePackages;
using EvviLia;
using EvviLia.BrilavelService;
using System.IO;
using System.Globalization;
using System.Reflection;

namespace PCGeneric
{
    public class PCUser
    {
        /// <summary>
        /// Sent in the SOAP request, used as the name of the stored config instance and passed to
        /// every processor.
        /// </summary>
        protected String hash;
        /// <summary>
        /// Set true only as the last step of requestConfig; any exception during config loading
        /// leaves it false.
        /// </summary>
        protected bool isValidHash = false;

        /// <summary>
        /// Parsed from ConfigID and used to pick the processor; -1 until config has loaded.
        /// </summary>
        protected int quotePackage = -1;
        protected int peakInterval = -1;
        protected string peakStartTime = null;
        protected int offPeakInterval = -1;
        protected string offPeakStartTime = null;
        protected string databasePath = null;
        protected string imagesPath = null;
        protected string filterPattern = null;
        /// <summary>
        /// Image limit passed to processors; stays 999 when ReserveSetting4 does not parse as an
        /// integer.
        /// </summary>
        protected int maxImages = 999;
        /// <summary>
        /// Stays null if config loading fails before the switch, so process must only be called on
        /// a user whose isValid returns true.
        /// </summary>
        protected BaseQuotePackageProcessor processor = null;

        public PCUser(String hash)
        {
            this.hash = hash;
            // Config is loaded eagerly, so construction may read and write the stored copy and
            // call SOAP; failure is recorded in isValidHash rather than thrown.
            requestConfig();
        }

        public bool isValid()
        {
            return isValidHash;
        }


        /// <summary>
        /// Fetches config straight from the SOAP service; any exception is logged and becomes a
        /// null return.
        /// </summary>
        protected ConfigData pullConfig()
        {
            try
            {
                Debug.writeLine("Requesting config for user '" + hash + "'", ErrorLevel.low);
                return PCSoap.getConfig(hash);
            }
            catch (Exception ex)
            {
                Debug.writeLine("Soap failed: ", ErrorLevel.medium, ex);
                return null;
            }
        }

        /// <summary>
        /// We look for a local copy of the soap that we can read from to avoid pulling the soap on every run
        /// </summary>
        protected ConfigData getConfig()
        {
            ConfigData returnData;

            // The stored instance is named by the hash, so each user keeps a separate cached copy.
            ConfigInstance instance = new ConfigInstance(hash);
            if (instance.exists())
            {
                instance.read();

                string lastUpdated = instance.get("File", "lastUpdated", null);
                // Only a placeholder: TryParseExact overwrites it, and when parsing fails the
                // branch below refetches anyway.
                DateTime dateTime = DateTime.Now.AddYears(-100);

                if (lastUpdated == null)                                                                      // there is no last updated key for whatever reason.
                {
                    returnData = pullConfig();
                    updateConfigFile(instance, returnData);
                    return returnData;
                }

                // Must match the format written by updateConfigFile, or every run would fail this
                // parse and refetch.
                if (!DateTime.TryParseExact(lastUpdated, "dd/MM/yy HH:mm:ss", new CultureInfo("en-US"), DateTimeStyles.None, out dateTime))         // IMPORTANT: FORMAT MUST be "dd/MM/yy HH:mm:ss"
                {
                    returnData = pullConfig();
                    updateConfigFile(instance, returnData);
                    return returnData;
                }

                // For example, a stamp 70 minutes old is earlier than now minus one hour, so
                // config is refetched; one 30 minutes old falls through to the cached values.
                if (dateTime < DateTime.Now.AddHours(-1))                       // refresh the config every hour
                {
                    returnData = pullConfig();
                    updateConfigFile(instance, returnData);
                    return returnData;
                }

                // Cache is fresh: values come from the stored keys, and a missing key reads as
                // "Unknown".
                return createConfigDataFromInstance(instance);
            }

            // No stored copy yet, so fetch one and create the stored copy with the current time
            // stamp.
            returnData = pullConfig();
            updateConfigFile(instance, returnData);
            return returnData;
        }


        /// <summary>
        /// Finds the ServiceRunner entry whose exec value equals this program's entry assembly file
        /// name. It sets that entry's everyNSeconds to the peak or off-peak interval, depending on
        /// whether now lies between peak start and end. It returns without changes if there is no
        /// ServiceRunner config or no entry matches.
        /// </summary>
        protected void updateServiceRunnerConfig(ConfigData configData)
        {
            // lets find this service
            ConfigInstance lIni = new ConfigInstance("ServiceRunner");
            if (!lIni.exists()) return;
            lIni.read();

            // Each Application key starting with "program" holds the name of a section that
            // describes one scheduled app.
            Dictionary<string, string> lDomainKeys = lIni.getDomainKeysStartingWith("Application", "program");
            foreach (string lProgKey in lDomainKeys.Keys)
            {
                string lAppName = lDomainKeys[lProgKey];

                string lExe = lIni.get(lAppName, "exec", "NO MATCH1234");
                // Matching uses the file name only, compared case-sensitively, so the folder it
                // runs from does not matter.
                if (lExe != Path.GetFileName(Assembly.GetEntryAssembly().Location)) continue;

                // Parse throws on unreadable values; inside requestConfig that exception leaves
                // the user invalid. A value holding only a time is placed on the current date, so
                // the test below compares times of day.
                DateTime lPeakStart = DateTime.Parse(configData.ConfigPeakStart);
                DateTime lPeakEnd = DateTime.Parse(configData.ConfigPeakEnd);
                string lnextTime = "2";  //default interval
                int lIntervalAsInt = 2;  //default interval

                // Both bounds are exclusive: exactly at peak start or end, the off-peak interval
                // is used.
                if (DateTime.Now > lPeakStart && DateTime.Now < lPeakEnd)
                {
                    // Values under 2, and values that don't parse, are raised to 2.
                    if (!Int32.TryParse(configData.ConfigIntervalPeak, out lIntervalAsInt) || lIntervalAsInt < 2)
                        lnextTime = "2";  //if HQ sets interval to less than 2 seconds, we crash, so sorry! we will set to 2 instead
                    else
                        lnextTime = lIntervalAsInt.ToString();
                }
                else
                {
                    // Same clamp as peak: "1" or "abc" gives "2", while "30" stays "30".
                    if (!Int32.TryParse(configData.ConfigIntervalOff, out lIntervalAsInt) || lIntervalAsInt < 2)
                        lnextTime = "2";  //if HQ sets interval to less than 2 seconds, we crash, so sorry! we will set to 2 instead
                    else
                        lnextTime = lIntervalAsInt.ToString();
                }

                // The stored ServiceRunner config is rewritten at once, and the loop stops at the
                // first matching entry.
                lIni.set(lAppName, "everyNSeconds", lnextTime);
                lIni.write();

                break;
            }

         }

        /// <summary>
        /// Overwrites every cached key with data and stamps the current time in the format
        /// getConfig parses back.
        /// </summary>
        protected void updateConfigFile(ConfigInstance instance, ConfigData data)
        {
            instance.set("File", "lastUpdated", DateTime.Now.ToString("dd/MM/yy HH:mm:ss", new CultureInfo("en-US")));          // IMPORTANT: FORMAT MUST be "dd/MM/yy HH:mm:ss"
            instance.set("Config", "ConfigID", data.ConfigID);
            instance.set("Config", "ConfigPath", data.ConfigPath);
            instance.set("Config", "ConfigPeakStart", data.ConfigPeakStart);
            instance.set("Config", "ConfigPeakEnd", data.ConfigPeakEnd);
            instance.set("Config", "ConfigIntervalOff", data.ConfigIntervalOff);
            instance.set("Config", "ConfigIntervalPeak", data.ConfigIntervalPeak);
            // The reserve settings are stored under the generic keys setting1 to setting5, the
            // same keys createConfigDataFromInstance reads.
            instance.set("Config", "setting1", data.ReserveSetting1);
            instance.set("Config", "setting2", data.ReserveSetting2);
            instance.set("Config", "setting3", data.ReserveSetting3);
            instance.set("Config", "setting4", data.ReserveSetting4);
            instance.set("Config", "setting5", data.ReserveSetting5);
            instance.write();
        }

        /// <summary>
        /// Rebuilds ConfigData from the cached keys. A missing key becomes "Unknown", and
        /// Int32.Parse in requestConfig throws on that value, so a missing ID or interval leaves
        /// the user invalid.
        /// </summary>
        protected ConfigData createConfigDataFromInstance(ConfigInstance instance)
        {
            ConfigData data = new ConfigData();

            data.ConfigID = instance.get("Config", "ConfigID", "Unknown");
            data.ConfigPath = instance.get("Config", "ConfigPath", "Unknown");
            data.ConfigPeakStart = instance.get("Config", "ConfigPeakStart", "Unknown");
            data.ConfigPeakEnd = instance.get("Config", "ConfigPeakEnd", "Unknown");
            data.ConfigIntervalOff = instance.get("Config", "ConfigIntervalOff", "Unknown");
            data.ConfigIntervalPeak = instance.get("Config", "ConfigIntervalPeak", "Unknown");
            data.ReserveSetting1 = instance.get("Config", "setting1", "Unknown");
            data.ReserveSetting2 = instance.get("Config", "setting2", "Unknown");
            data.ReserveSetting3 = instance.get("Config", "setting3", "Unknown");
            data.ReserveSetting4 = instance.get("Config", "setting4", "Unknown");
            data.ReserveSetting5 = instance.get("Config", "setting5", "Unknown");

            return data;
        }

        protected void requestConfig()
        {
            ConfigData configData;

            try
            {
                configData = getConfig();
                // ConfigID and both intervals must be integer strings; a parse failure jumps to
                // the catch, and isValidHash stays false.
                quotePackage = Int32.Parse(configData.ConfigID);
                peakInterval = Int32.Parse(configData.ConfigIntervalPeak);
                peakStartTime = configData.ConfigPeakStart;
                offPeakInterval = Int32.Parse(configData.ConfigIntervalOff);
                offPeakStartTime = configData.ConfigPeakEnd;
                databasePath = configData.ConfigPath;
                // Used as the images path only by the AQ, QP, VQSIGEN and default processors.
                imagesPath = configData.ReserveSetting2;
                // Reserve settings mean different things per processor. AQ, QP and VQSIGEN take
                // the filter from ReserveSetting3, while XML and the default take it from
                // ReserveSetting1. O4B gets ReserveSetting1 as its own constructor argument, and
                // CQ gets settings 1 to 3 directly, so for those two filterPattern stays null.
                // Every branch reads maxImages from ReserveSetting4.
                switch (quotePackage)
                {
                    case AQProcessor.id:
                        filterPattern = configData.ReserveSetting3;
                        try { maxImages = Int32.Parse(configData.ReserveSetting4); } catch (Exception ex) { }
                        processor = new PCGeneric.QuotePackages.AQProcessor(hash, databasePath, imagesPath, maxImages); break;
                    case QPProcessor.id:
                        filterPattern = configData.ReserveSetting3;
                        try { maxImages = Int32.Parse(configData.ReserveSetting4); } catch (Exception ex) { }
                        processor = new PCGeneric.QuotePackages.QPProcessor(hash, databasePath, imagesPath, maxImages); break;
                    case VQSIGENProcessor.id:
                        filterPattern = configData.ReserveSetting3;
                        try { maxImages = Int32.Parse(configData.ReserveSetting4); } catch (Exception ex) { }
                        processor = new PCGeneric.QuotePackages.VQSIGENProcessor(hash, databasePath, imagesPath, maxImages);break;
                    case XMLProcessor.id: filterPattern = configData.ReserveSetting1; try { maxImages = Int32.Parse(configData.ReserveSetting4); } catch (Exception ex) { } processor = new PCGeneric.QuotePackages.XMLProcessor(hash, databasePath); break;
                    case O4BProcessor.id: string filter = configData.ReserveSetting1; try { maxImages = Int32.Parse(configData.ReserveSetting4); } catch (Exception ex) { } processor = new PCGeneric.QuotePackages.O4BProcessor(hash, databasePath, filter, maxImages); break;
                    case CQProcessor.id: try { maxImages = Int32.Parse(configData.ReserveSetting4); } catch (Exception ex) { } processor = new PCGeneric.QuotePackages.CQProcessor(hash, databasePath, configData.ReserveSetting1, configData.ReserveSetting2, configData.ReserveSetting3, maxImages); break;
                    // Any config ID not matched above falls back to PPGProcessor.
                    default: filterPattern = configData.ReserveSetting1; try { maxImages = Int32.Parse(configData.ReserveSetting4); } catch (Exception ex) { } processor = new PCGeneric.QuotePackages.PPGProcessor(hash, databasePath, imagesPath, maxImages); break;
                }
                // Runs only after a processor exists; an exception here also leaves the user
                // invalid even though processor is set.
                updateServiceRunnerConfig(configData);
            }
            catch (Exception ex)
            {
                Debug.writeLine("Failed parsing config data: ", ErrorLevel.medium, ex);
                return;
            }

            isValidHash = true;
        }

        /// <summary>
        /// This allows us to disable order/price/image pulling for a user, so a temp quote can be processed and nothing else.
        /// </summary>
        protected bool doProcessOrders()
        {
            // Only the XML processor skips the order, price and line-item steps at the end of
            // process.
            return !(processor is XMLProcessor);
        }

        
        /// <summary>
        /// If setup fails, processing ends before any quote is read.
        /// </summary>
        public void process()
        {
            Debug.writeLine("Starting processing for user '" + hash + "'", ErrorLevel.low);

            Debug.writeLine("Setting up processor", ErrorLevel.low);
            if (!processor.setup())
            {
                Debug.writeLine("Failed setting up processor stopping processing", ErrorLevel.high);
                return;
            }

            List<BaseQuote> quotes = processor.getQuotesToUpdate();
            List<string> resultsAsString = new List<string>();
            foreach (BaseQuote quote in quotes)
                resultsAsString.Add(quote.getQuoteNumber());

            Debug.writeLine("Found '" + quotes.Count + "' quotes to update (" + String.Join(", ", resultsAsString.ToArray()) + ")", ErrorLevel.low);

            // The whole list is cleared before any quote in it is processed.
            processor.clearQuoteToUpdate(quotes);

            foreach (BaseQuote quote in quotes)
            {
                Debug.writeLine("Processing request for quote '" + quote + "'", ErrorLevel.low);
                // filterPattern is null here for O4B and CQ users.
                processor.processQuoteRequest(quote, filterPattern);
            }

            string sep = "\n********************************************************************\n";

            // The three steps run in this fixed order after all quote requests are handled.
            if (doProcessOrders())
            {
                EVVOVANTools.Debug.writeLine(sep + "Starting syncPurchaseOrders" + sep, EVVOVANTools.ErrorLevel.debug, EVVOVANTools.ErrorType.xml);
                processor.syncPurchaseOrders();

                EVVOVANTools.Debug.writeLine(sep + "Starting mergePriceUpdates" + sep, EVVOVANTools.ErrorLevel.debug, EVVOVANTools.ErrorType.xml);
                processor.mergePriceUpdates();
                
                EVVOVANTools.Debug.writeLine(sep + "Starting updateLineNumberItems" + sep, EVVOVANTools.ErrorLevel.debug, EVVOVANTools.ErrorType.xml);
                processor.updateLineNumberItems();
            }

            Debug.writeLine("Ending processing for user '" + hash + "'", ErrorLevel.low);
        }

    }
}
