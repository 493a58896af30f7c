using PCGeneric.QuotePackages.AQ;
using EvviLia.BrilavelService;

namespace PCGeneric.QuotePackages.O4B
{
    /// <summary>
    /// Same as the base class; O4BProcessor reads its markup and part values.
    /// </summary>
    public class O4BPriceUpdate : AQPriceUpdate
    {
        public O4BPriceUpdate(PriceUpdate priceUpdate) : base(priceUpdate)
        {
        }
    }
}
