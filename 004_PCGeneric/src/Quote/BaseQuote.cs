/*
 * Holds a quote number that subclasses build on. The accessors are virtual, and ToString returns
 * the number, so a quote prints as its number.
 */
namespace PCGeneric.Quote
{
    public class BaseQuote
    {
        protected string quoteNumber = "";

        public BaseQuote(string quoteNumber)
        {
            this.quoteNumber = quoteNumber;
        }

        public virtual string getQuoteNumber()
        {
            return quoteNumber;
        }

        public virtual void setQuoteNumber(string quoteNumber)
        {
            this.quoteNumber = quoteNumber;
        }

        public override string ToString()
        {
            return quoteNumber;
        }
    }
}
