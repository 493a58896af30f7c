/*
 * Base class for processors that fetch pending quote numbers from PCSoap under a hash, send each
 * quote as a header plus data lines, and then upload matching image files against the import id
 * that comes back. Subclasses supply validation, header and data building, the image file filter,
 * and purchase order and price syncing. processQuoteRequest handles a few command strings before
 * passing anything else to sendQuote. The hash, image folder and image cap are shared fields read
 * by every PCSoap call and by uploadImages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FennoTro;
using EVVOVANTools;
using EvviLia;
using EvviLia.BrilavelService;

namespace PCGeneric
{
    public abstract class BaseQuotePackageProcessor
    {
        protected string hash = "";
        /// <summary>
        /// While this stays empty, uploadImages returns false and uploads nothing.
        /// </summary>
        protected string imagesPath = "";
        /// <summary>
        /// With the default of -1, the check counter &gt;= maxImages is true on the first file, so
        /// no images are uploaded until this is set to a positive value.
        /// </summary>
        protected int maxImages = -1;
        public BaseQuotePackageProcessor(string hash)
        {
            this.hash = hash;
        }

        public virtual bool setup()
        {
           
            return true;
        }

        public virtual List<Quote.BaseQuote> getQuotesToUpdate()
        {
            var quotesToUpdate = new List<Quote.BaseQuote>();
            try
            {
                // A null or empty reply gives an empty list, and so does any exception, so callers
                // see no difference between a failure and having no work.
                var quoteNumbers = PCSoap.getList(hash);
                if(quoteNumbers == null || quoteNumbers.Length == 0)
                    return new List<Quote.BaseQuote>();
                foreach (var quoteNumber in quoteNumbers)
                    quotesToUpdate.Add(new Quote.BaseQuote(quoteNumber));
                
            }
            catch (Exception e)
            {
                Debug.writeLine("Getting Quotes To Update Failed: ", ErrorLevel.Error, e);
                return new List<Quote.BaseQuote>();
            }

            return quotesToUpdate;
        }
        public virtual void clearQuoteToUpdate(List<Quote.BaseQuote> quotesToUpdate)
        {
            if(quotesToUpdate == null || quotesToUpdate.Count == 0)
                return;
            try
            {
                // Numbers are collected in list order and cleared in one call. A failure is only
                // logged, so those quotes may be returned again by the next getQuotesToUpdate.
                var qouteNumbers = new List<string>();
                foreach (var quote in quotesToUpdate)
                    qouteNumbers.Add(quote.getQuoteNumber());
                
                PCSoap.clearList(hash, qouteNumbers.ToArray());
            }
            catch (Exception e)
            {
                Debug.writeLine("Clearing list of quotes to update Failed: ", ErrorLevel.Error, e);
            }
        }

        public virtual void updateLineNumberItems()
        {
        }

        public virtual void sendAccountsList()
        {
        }
        public abstract bool isQuoteNumberValid(Quote.BaseQuote quote);

        public abstract HeaderLines getHeaderLine(Quote.BaseQuote quote);

        public abstract DataLines[] getDataLines(Quote.BaseQuote quote, string filterPattern);

        public abstract string getFileFilter(Quote.BaseQuote quote);

        /// <summary>
        /// sendData returns this value when an import fails.
        /// </summary>
        public const int failedImportId = -1;
        public bool sendQuote(Quote.BaseQuote quote, string filterPattern)
        {
            // Validation runs first, so an invalid quote is never built or sent.
            if (!isQuoteNumberValid(quote))
                return false;

            var header = getHeaderLine(quote);
            var data = getDataLines(quote, filterPattern);
            // Images are uploaded only after a successful import, because they are attached to the
            // returned importId.
            var importId = PCSoap.sendData(hash, header, data);
            if (importId == failedImportId)
            {
                Debug.writeLine("Import has failed for quote '" + quote.getQuoteNumber() + "'", ErrorLevel.Alert);
                return false;
            }
            Debug.writeLine("Starting Image Upload", ErrorLevel.Message);
            // The result of uploadImages is ignored, so the quote counts as sent even if no image
            // is uploaded.
            uploadImages(quote, importId, getFileFilter(quote));
            Debug.writeLine("Ending Image Upload", ErrorLevel.Message);
            return true;
        }

        public abstract void syncPurchaseOrders();

        public abstract void mergePriceUpdates();

        public bool processQuoteRequest(Quote.BaseQuote quoteNumber, string filterPattern)
        {
            // Matching is case-insensitive, so "sendaccounts" also triggers the accounts send.
            // UPDATE_CONFIG and SEND_ERROR_REPORT return true without doing anything here.
            switch (quoteNumber.ToString().ToUpperInvariant())
            {
                case "UPDATE_CONFIG":
                    return true;
                case "SEND_ERROR_REPORT":
                    return true;
                case "SENDACCOUNTS":
                    Debug.writeLine("Received Send Accounts Request", ErrorLevel.Message, ErrorType.Best_Case);
                    Debug.writeLine("Starting Send Accounts", ErrorLevel.Message, ErrorType.Functional);
                    this.sendAccountsList();
                    Debug.writeLine("Ending Send Accounts", ErrorLevel.Message, ErrorType.Functional);
                    return true;
                default:
                    break;
            }
            return sendQuote(quoteNumber, filterPattern);
        }

        public virtual bool uploadImages(Quote.BaseQuote quote, int importId, string filterPattern)
        {
            DirectoryInfo imageDirectory;
            try
            {
                // A path the DirectoryInfo constructor rejects makes the method return false
                // instead of throwing.
                imageDirectory = new DirectoryInfo(imagesPath);
            }
            catch (Exception)
            {
                return false;
            }

            if (imagesPath == "" || !imageDirectory.Exists)
                return false;
            var files = imageDirectory.GetFiles(filterPattern).ToList();
            int counter = 0;
            foreach (var image in files)
            {
                // The cap is checked before each upload. For example, with maxImages 3 and five
                // matching files, only the first three are compressed and sent.
                if (counter >= maxImages) break;
                var imageStr = ImageCompressor.compressImageToString(image);
                Debug.writeLine("Uploading Image '" + image.Name + "'", ErrorLevel.Message);
                PCSoap.uploadImage(hash, importId, imageStr);
                counter++;
            }
            return true;
        }

        protected int countOccurences(string needle, string haystack)
        {
            // This counts non-overlapping matches by the length lost when they are removed. For
            // example, needle "ab" in "xabyab" gives (6 - 2) / 2 = 2.
            return (haystack.Length - haystack.Replace(needle, "").Length) / needle.Length;
        }
        protected string maxLengthString(string str, int length)
        {
            // A null string is returned as null.
            if (str == null)
                return str;
            // Each double quote shortens the allowed length by one, e.g. length 10 with two quotes
            // keeps at most 8 characters, and never fewer than none.
            var maxLength = Math.Max(0, length - countOccurences("\"", str));
            // Strings within the limit come back unchanged. For example, length 3 with "a\"bc"
            // counts one quote, gives a limit of 2 and returns "a\"".
            if (str.Length > maxLength)
            {
                return str.Substring(0, maxLength);
            }
            return str;
        }
        
    }

}
