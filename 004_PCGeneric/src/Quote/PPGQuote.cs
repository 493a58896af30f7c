/*
 * A quote that also carries an import status string. The status is set only by the constructor and
 * read through getImportStatus.
 */
using EvviLia.BrilavelService;

namespace PCGeneric.Quote
{
    internal class PPGQuote : BaseQuote
    {
        protected string importStatus = "";

        public PPGQuote(string quoteNumber, string importStatus) : base(quoteNumber)
        {
            this.importStatus = importStatus;
        }

        public string getImportStatus()
        {
            return this.importStatus;
        }
    }
}
