/*
 * A price update variant whose only change is an empty remark prefix, so partRemarks begins with
 * "P/Check: ".
 */
using PCGeneric.QuotePackages.AQ;
using EvviLia.BrilavelService;

namespace PCGeneric.QuotePackages.VQSIGEN
{
    internal class VQSIGENPriceUpdate : AQPriceUpdate
    {
        public VQSIGENPriceUpdate(PriceUpdate priceUpdate) : base(priceUpdate)
        {
            this.magicHideString = "";
        }
    }
}
