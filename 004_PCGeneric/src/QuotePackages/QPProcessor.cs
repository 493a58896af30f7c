/*
 * Reuses the PPG database flow with two hooks changed: price updates are built as QPPriceUpdate,
 * and each written line also gets its rate amount. setup allows a run only when the configured
 * file's MD5 matches.
 */
using System.IO;
using EVVOVANTools;
using PCGeneric.QuotePackages.AQ;
using PCGeneric.QuotePackages.QP;
using EvviLia.BrilavelService;

namespace PCGeneric.QuotePackages
{
    /// <summary>
    /// QuotePlus: the PPG flow, checking the user.ddf file against its hash before each run and
    /// writing each price update's rate amount with its line.
    /// </summary>
    class QPProcessor : PPGProcessor
    {
        public const int id = 7;

        public QPProcessor(string hash, string databasePath, string imagesPath, int maxImages)
            : base(hash, databasePath, imagesPath, maxImages)
        {
        }

        public override bool setup()
        {
            string path = Config.get("QuotePlus", "path", "");
            string fileHash = Config.get("QuotePlus", "hash", "");
            // Unless both a path and a hash are configured, no check is made and setup succeeds.
            if (path == "" || fileHash == "")
                return true;

            // getMD5HashOfFile gives lowercase hex, so a configured hash in either case matches. A
            // missing file fails the check.
            if (File.Exists(path) && MD5.getMD5HashOfFile(path) == fileHash.ToLowerInvariant())
                return true;

            Debug.writeLine("QuotePlus file '" + path + "' does not match its hash", ErrorLevel.high);
            return false;
        }

        protected override AQPriceUpdate createPriceUpdate(PriceUpdate priceUpdate)
        {
            return new QPPriceUpdate(priceUpdate);
        }

        protected override void writeLineDetails(AQPriceUpdate priceUpdate, string lineNumber)
        {
            // The cast holds because createPriceUpdate above builds every update as a
            // QPPriceUpdate.
            db.update("UPDATE QuoteLines SET RateAmount = ? WHERE LineNo = ?", ((QPPriceUpdate)priceUpdate).getRateAmount(), lineNumber);
        }
    }
}
