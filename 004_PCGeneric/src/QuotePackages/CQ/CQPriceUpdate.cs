using PCGeneric.QuotePackages.AQ;
using EvviLia.BrilavelService;
using System.Collections.Generic;
using System.Linq;

namespace PCGeneric.QuotePackages.CQ
{
    /// <summary>
    /// Price update that adds a mapping from the package's part type to the service's part type
    /// code.
    /// </summary>
    public class CQPriceUpdate : AQPriceUpdate
    {
        public CQPriceUpdate(PriceUpdate priceUpdate):base(priceUpdate)
        {

        }

        /// <summary>
        /// Returns a code from "0" to "6". The insurer part number is checked first, then itemType,
        /// and "3" (OEM) is the fallback. No value from this method is ever "4", "5" or "6".
        /// </summary>
        public string getPartType()
        {
            // map the equivalent part types from CASH to Partcheck
            Dictionary<string, string> partTypeMap = new Dictionary<string, string>();
            partTypeMap.Add("Aftermarket", "0");
            partTypeMap.Add("Exchange", "1");
            partTypeMap.Add("Used", "2");
            partTypeMap.Add("OEM", "3");
            partTypeMap.Add("AFTA", "4");
            partTypeMap.Add("ALTN", "5");
            partTypeMap.Add("CAFT", "6");

            // CASH part types: (Audatex)
            // AFTA - Aftermarket
            // CAFT - CaPA Approved Aftermarket
            // ALTN - Alternative
            // OEM - OEM
            // Used - Used
            // Exchange - Exchange

            // CASH part types: (Cyclone)
            // AftM - Aftermarket
            // ASoHd - Used
            // OEM - OEM
            // Reco - Exchange
            // Used - Used
            // switch against the part type supplied by cash
            switch(insurerPartNumber)
            {
                // If it is one of the following
                case("Special Price"):
                    return partTypeMap["Used"];
                case("Used"):
                    return partTypeMap["Used"];
                case("Parallel"):
                    return partTypeMap["OEM"];
                case("Reconditioned"):
                    return partTypeMap["Exchange"];
                case("Genuine"):
                    return partTypeMap["OEM"];
                case("Exchange"):
                    return partTypeMap["Exchange"];
                case("Second Hand"):
                    return partTypeMap["Used"];
                case("Parallel 75% of List"):
                    return partTypeMap["OEM"];
                default:
                    // Use the APTSTATUS to match the same
                    switch (itemType)
                    {
                        case("Used"):
                            return partTypeMap["Used"];
                        case("ASoHd"):
                            return partTypeMap["Used"];
                        case("AftM"):
                            return partTypeMap["Aftermarket"];
                        case("Reco"):
                            return partTypeMap["Exchange"];
                    }
                    // default to OEM if nothing matches
                    return partTypeMap["OEM"];
            }
        }
    }
}
