using PCGeneric.QuotePackages.AQ;
using PCGeneric.QuotePackages.CQ;
using EvviLia.BrilavelService;

namespace PCGeneric.QuotePackages
{
    /// <summary>
    /// The PPG flow, writing each price update's part type with its line. Of the settings, the
    /// second is the images folder, as for the other packages.
    /// </summary>
    class CQProcessor : PPGProcessor
    {
        public const int id = 17;

        public CQProcessor(string hash, string databasePath, string setting1, string setting2, string setting3, int maxImages)
            : base(hash, databasePath, setting2, maxImages)
        {
        }

        protected override AQPriceUpdate createPriceUpdate(PriceUpdate priceUpdate)
        {
            return new CQPriceUpdate(priceUpdate);
        }

        protected override void writeLineDetails(AQPriceUpdate priceUpdate, string lineNumber)
        {
            db.update("UPDATE QuoteLines SET PartType = ? WHERE LineNo = ?", ((CQPriceUpdate)priceUpdate).getPartType(), lineNumber);
        }
    }
}
