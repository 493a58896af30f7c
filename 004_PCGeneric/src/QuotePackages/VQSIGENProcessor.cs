using PCGeneric.QuotePackages.AQ;
using PCGeneric.QuotePackages.VQSIGEN;
using EvviLia.BrilavelService;

namespace PCGeneric.QuotePackages
{
    /// <summary>
    /// The PPG flow, with part remarks that carry no hide prefix.
    /// </summary>
    class VQSIGENProcessor : PPGProcessor
    {
        public const int id = 8;

        public VQSIGENProcessor(string hash, string databasePath, string imagesPath, int maxImages)
            : base(hash, databasePath, imagesPath, maxImages)
        {
        }

        protected override AQPriceUpdate createPriceUpdate(PriceUpdate priceUpdate)
        {
            return new VQSIGENPriceUpdate(priceUpdate);
        }
    }
}
