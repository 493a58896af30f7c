/*
 * Wraps a service price update record and decodes its part description field as a JSON object of
 * string pairs. Both the decoded keys and the record's own fields are exposed as string
 * properties. Some getters replace null values with defaults, but every decoded lookup goes
 * through the dictionary indexer, so a key absent from the JSON throws. partRemarks builds a
 * remark of at most 30 characters from the account code, supplier quote number and current date,
 * prefixed by magicHideString, which subclasses may replace.
 */
using System;
using System.Collections.Generic;
using EvviLia.BrilavelService;

namespace PCGeneric.QuotePackages.AQ
{
    public class AQPriceUpdate
    {
        protected PriceUpdate priceUpdate = null;
        private Dictionary<string, string> jsonPacket = null;

        /// <summary>
        /// Protected and not readonly, so subclass constructors can overwrite it after this
        /// constructor runs. Its 3 characters count toward the 30-character remark limit.
        /// </summary>
        protected string magicHideString = ".C ";

        public AQPriceUpdate(PriceUpdate priceUpdate)
        {
            this.priceUpdate = priceUpdate;
            // Decoding happens once, here; every JSON-backed getter reads this dictionary.
            jsonPacket = EVVOVANTools.JSON.decode<Dictionary<string, string>>(priceUpdate.partDescn);
        }

        public string this[string key]
        {
            get
            {
                // Gives access to any decoded key, and like the named getters it throws
                // KeyNotFoundException when the key is absent.
                return jsonPacket[key];
            }
        }

        public string typeOfMarkup
        {
            get
            {
                return jsonPacket["typeOfMarkup"];
            }
        }

        public string doesListPriceIncludeMarkup
        {
            get
            {
                return jsonPacket["doesListPriceIncludeMarkup"];
            }
        }

        public string markupPercentage
        {
            get
            {
                return jsonPacket["markupPercentage"];
            }
        }

        public string quoteNumber
        {
            get
            {
                return priceUpdate.quoteNr;
            }
        }

        public string lineNumber
        {
            get
            {
                return priceUpdate.LineNo;
            }
        }

        public string accountCode
        {
            get
            {
                // Only a key that is present with a null value yields the empty string; the check
                // itself throws if the key is absent.
                if (jsonPacket["accountCode"] == null)
                {
                    return "";
                }
                return jsonPacket["accountCode"];
            }
        }

        public string costPrice
        {
            get
            {
                // Both null and empty become "0"; any other non-numeric text passes through
                // unchanged.
                if (jsonPacket["costPrice"] == null || jsonPacket["costPrice"] == "")
                {
                    return "0";
                }
                return jsonPacket["costPrice"];
            }
        }

        public string supplierQuoteNumber
        {
            get
            {
                if (jsonPacket["supplierQuoteNr"] == null)
                {
                    return "";
                }
                return jsonPacket["supplierQuoteNr"];
            }
        }

        public string itemType
        {
            get
            {
                if (jsonPacket["itemType"] == null)
                {
                    return "";
                }
                return jsonPacket["itemType"];
            }
        }

        public string insurerPartNumber
        {
            get
            {
                return priceUpdate.insPartNr;
            }
        }

        public string insurerMarkUp
        {
            get
            {
                return priceUpdate.insMarkup;
            }
        }

        public string partRemarks
        {
            get
            {
                /*
                Get the full possible string.
                 */
                string possiblePartRemarksString = magicHideString + "P/Check: " + accountCode + " " + supplierQuoteNumber + " " + DateTime.Now.ToString("dd/MM/yyyy");
                /*
                Check for overflow, remote prefix, remove forward slashes.
                 */
                if (possiblePartRemarksString.Length > 30)
                {
                    // Each fallback runs only while the previous result is still over 30
                    // characters. In order they use the "PC:" prefix, then a six-digit date, then
                    // "P:" with day and month, then no date at all.
                    possiblePartRemarksString = magicHideString + "PC:" + accountCode + " " + supplierQuoteNumber + " " + DateTime.Now.ToString("dd/MM/yyyy");
                }
                if (possiblePartRemarksString.Length > 30)
                {
                    possiblePartRemarksString = magicHideString + "PC:" + accountCode + " " + supplierQuoteNumber + " " + DateTime.Now.ToString("ddMMyy");
                }
                if (possiblePartRemarksString.Length > 30)
                {
                    possiblePartRemarksString = magicHideString + "P:" + accountCode + " " + supplierQuoteNumber + " " + DateTime.Now.ToString("ddMM");
                }
                if (possiblePartRemarksString.Length > 30)
                {
                    possiblePartRemarksString = magicHideString + "PC:" + accountCode + " " + supplierQuoteNumber;
                }
                if (possiblePartRemarksString.Length > 30)
                {
                    // The last resort keeps only the first 30 characters, which can cut the
                    // supplier quote number part-way.
                    possiblePartRemarksString = possiblePartRemarksString.Substring(0, 30);
                }
                return possiblePartRemarksString;
            }
        }

        public string partDescription
        {
            get
            {
                if (jsonPacket["partDescn"] == null)
                {
                    return "";
                }
                return jsonPacket["partDescn"];
            }
        }

        public string quantityRequested
        {
            get
            {
                return priceUpdate.QtyRequested;
            }
        }

        public string insurerListPrice
        {
            get
            {
                return priceUpdate.insListPrice;
            }
        }

        public string draftItemId
        {
            get
            {
                return priceUpdate.draftItemID_fPK;
            }
        }

        public string draftId
        {
            get
            {
                return priceUpdate.draftID_fPK;
            }
        }

        public string lastQuotePackageStatusFlag
        {
            get
            {
                // Unlike accountCode and itemType, this has no null default.
                return jsonPacket["lastQuotePackageStatusFlag"];
            }
        }
    }
}
