/*
 * A price update variant that drops the remark prefix. It adds getRateAmount, which turns the
 * record's insurer markup percentage and list price into a markup amount rounded to two decimal
 * places.
 */
using EVVOVANTools;
using PCGeneric.QuotePackages.AQ;
using EvviLia.BrilavelService;
using System;
using System.Linq;

namespace PCGeneric.QuotePackages.QP
{
    public class QPPriceUpdate : AQPriceUpdate
    {
        public QPPriceUpdate(PriceUpdate priceUpdate) : base(priceUpdate)
        {
            // This runs after the base constructor, so partRemarks here starts straight with
            // "P/Check: ".
            this.magicHideString = "";
        }

        public string getRateAmount()
        {
            /*
            Split calculate from ratio.
             */
            string markupPercentage = insurerMarkUp;
            // double.Parse uses the current culture and throws on null or non-numeric text.
            double markupPercentageAsDouble = double.Parse(markupPercentage);
            // A zero markup returns "0" before the list price is parsed, so a bad list price does
            // not throw in that case.
            if (markupPercentageAsDouble == 0)
            {
                return "0";
            }
            string listPrice = this.insurerListPrice;
            double listPriceAsDouble = double.Parse(listPrice);

            // For example, markup "25" on list "80" gives 80 * 0.25 = 20, returned as "20".
            return Math.Round(listPriceAsDouble * (markupPercentageAsDouble / 100), 2).ToString();
        }
    }
}
