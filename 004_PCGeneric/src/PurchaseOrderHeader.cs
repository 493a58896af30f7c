/*
 * A read-only view over a service purchase order record, exposing its fields under local names.
 * Each getter returns the record's field directly, with no parsing or conversion, so every value
 * stays the string the service sent. Client-named fields of the record are exposed as
 * supplier-named properties. With a null record, every getter throws NullReferenceException.
 */
using EvviLia.BrilavelService;

namespace PCGeneric
{
    internal class PurchaseOrderHeader
    {
        /// <summary>
        /// Assigned only by the constructor; no member reassigns it.
        /// </summary>
        protected EvviLia.BrilavelService.PurchaseOrderHeader_V2 data = null;

        public PurchaseOrderHeader(EvviLia.BrilavelService.PurchaseOrderHeader_V2 data)
        {
            this.data = data;
        }

        /// <summary>
        /// The supplier properties through supplierCountry read the record's client fields and its
        /// country description.
        /// </summary>
        public string supplierABN
        {
            get
            {
                return data.clientABN;
            }
        }

        public string supplierEmail
        {
            get
            {
                return data.clientContactEmail;
            }
        }

        public string supplierFax
        {
            get
            {
                return data.clientContactFax;
            }
        }

        public string supplierPhone
        {
            get
            {
                return data.clientContactPh;
            }
        }

        public string supplierName
        {
            get
            {
                return data.clientName;
            }
        }

        public string supplierPostcode
        {
            get
            {
                return data.clientPostCode;
            }
        }

        public string supplierAddress
        {
            get
            {
                return data.clientStreet;
            }
        }

        public string supplierSuburb
        {
            get
            {
                return data.clientSuburb;
            }
        }

        public string supplierCountry
        {
            get
            {
                return data.countryDescn;
            }
        }

        /// <summary>
        /// A string rather than a bool, so callers must interpret its text themselves.
        /// </summary>
        public string isCredit
        {
            get
            {
                return data.isCredit;
            }
        }

        /// <summary>
        /// The date is returned as raw text with no date parsing, so its format is whatever the
        /// record holds.
        /// </summary>
        public string purchaseOrderDate
        {
            get
            {
                return data.poDate;
            }
        }

        public string poId
        {
            get
            {
                return data.poID;
            }
        }

        public string purchaseOrderNumber
        {
            get
            {
                return data.poNumber;
            }
        }

        public string purchaseOrderStatus
        {
            get
            {
                return data.poStatusDescn;
            }
        }

        /// <summary>
        /// Reads the cost total, while saleTotalValue reads the retail total; both are unparsed
        /// strings.
        /// </summary>
        public string CostTotalValue
        {
            get
            {
                return data.poTotalValueCost;
            }
        }

        public string saleTotalValue
        {
            get
            {
                return data.poTotalValueRetail;
            }
        }

        public string quoteNumber
        {
            get
            {
                return data.quoteNr;
            }
        }

        /// <summary>
        /// Returns the state's description text from the record, not a code.
        /// </summary>
        public string supplierState
        {
            get
            {
                return data.stateDescn;
            }
        }

        public string supplierId
        {
            get
            {
                return data.supplierID;
            }
        }
    }
}
