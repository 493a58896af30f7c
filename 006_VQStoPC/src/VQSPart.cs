/*
 * Cuts one fixed-width part line into description, part number and trade price, then turns it into
 * a DataLines record. The constructor stores the line number and quote number it gets from VQSFile
 * and parses the line at once. getDataLine then builds a new record on each call, filling in a
 * constant item type, a constant quantity and an empty additional quote number.
 */
using System;

namespace VQStoPC 
{
    class VQSPart
    {
        protected string quoteNumber = "";
        protected string additionalLineQuoteNumber = "";
        protected string description = "";
        protected string itemType = "";
        protected string lineNumber = "";
        protected string lineQuantity = "";
        protected string partNumber = "";
        protected string tradePrice = "";

        public VQSPart(int lineNumber, string quoteNumber, string content)
        {
            this.lineNumber = lineNumber.ToString();
            this.quoteNumber = quoteNumber;
            parseVQSPartLine(content);
            
        }

        public EvviLia.BrilavelService.DataLines getDataLine()
        {
            EvviLia.BrilavelService.DataLines datalines = new EvviLia.BrilavelService.DataLines();
            datalines.AddlQuoteNo                                = this.additionalLineQuoteNumber;
            datalines.Description                                = this.description;
            datalines.ItemType                                   = this.itemType;
            string md5                                           = EVVOVANTools.MD5.getMD5Hash(this.description);
            datalines.LineNo                                     = this.lineNumber.PadLeft(4, '0') + "/" + md5;
            datalines.LineQty                                    = this.lineQuantity;
            datalines.PartNR                                     = this.partNumber;
            datalines.QuoteNo                                    = this.quoteNumber;
            datalines.TradePrice                                 = this.tradePrice;
            return datalines;    

        }

        protected string getSection(int start, int length, string line)
        {
            // Substring throws ArgumentOutOfRangeException when the line ends before start +
            // length, so each part line needs at least 80 characters.
            return line.Substring(start, length).Trim();
        }

        protected void parseVQSPartLine(string content)
        {
            
            additionalLineQuoteNumber    = "";
            description                  = getSection(0, 35, content);
            itemType                     = "N";
            lineQuantity                 = "1";
            // Columns 60 to 69 are not read, and the price is kept as trimmed text rather than
            // parsed to a number.
            partNumber                   = getSection(35, 25, content);
            tradePrice                   = getSection(70, 10, content);
        }
    }
}
