/*
 * A quote package processor that treats XML files on disk as quotes. The constructor ensures a
 * base folder and its autosave and archive subfolders exist. getQuotesToUpdate collects valid
 * quotes from the .xml files in the base and autosave folders, header and data lines come straight
 * from each XMLQuote, and clearQuoteToUpdate moves the handled files into archive. Every method
 * taking a BaseQuote casts it to XMLQuote. Purchase order sync, line number updates and price
 * merges throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PCGeneric.QuotePackages.AQ;
using PCGeneric.Quote;
using EVVOVANTools;
using PCGeneric.QuotePackages.CQ;
using EvviLia.BrilavelService;
using System.IO;
using PCGeneric.QuotePackages.QP;
using PCGeneric.QuotePackages.VQSIGEN;


namespace PCGeneric.QuotePackages
{
    internal class XMLProcessor : BaseQuotePackageProcessor
    {
        public const int id = 9;
        protected string baseDirectory = "";
        protected string archivePath = "";
        protected string autoSavePath = "";

        public XMLProcessor(string hash, string databasePath) : base(hash)
        {
            // All three paths end with a separator, so file names can be appended to them
            // directly.
            baseDirectory = databasePath + Path.DirectorySeparatorChar;
            this.autoSavePath = databasePath + Path.DirectorySeparatorChar + "autosave" + Path.DirectorySeparatorChar;
            this.archivePath = databasePath + Path.DirectorySeparatorChar + "archive" + Path.DirectorySeparatorChar;
            /*
            Create path if not exists, otherwise will fail to DBConnect
             */
            DirectoryInfo hasDir = new DirectoryInfo(baseDirectory);
            // The autosave and archive folders are created too, as listing and moving files need them.
            if (hasDir.Exists == false)
            {
                hasDir.Create();
            }
            // CreateDirectory does nothing when the folder already exists, so repeated
            // construction is harmless.
            Directory.CreateDirectory(autoSavePath);
            Directory.CreateDirectory(archivePath);
        }

        public override List<BaseQuote> getQuotesToUpdate()
        {
            /*
            Return list of all files to be processed in directory with xml extension.
             */
            List<BaseQuote> quotesToReturn = new List<BaseQuote>();

            DirectoryInfo di = new DirectoryInfo(baseDirectory);
            // GetFiles without a search option lists only top-level files, so files already moved
            // into archive are not picked up again.
            List<FileInfo> xmlFiles = di.GetFiles("*.xml").ToList();
            di = new DirectoryInfo(autoSavePath);
            xmlFiles.AddRange(di.GetFiles("*.xml").ToList());
            foreach (FileInfo file in xmlFiles)
            {
                XMLQuote quote = new XMLQuote(file.FullName);
                // Invalid files are not returned and stay where they are, so they are read again
                // on every call.
                if (quote.isValidQuote() == true) quotesToReturn.Add(quote);
            }
            return quotesToReturn;
        }

        public override void clearQuoteToUpdate(List<BaseQuote> quotesToUpdate)
        {
            /*
            Move all XML to archive folder.
             */
            foreach (BaseQuote anyQute in quotesToUpdate)
            {
                // This cast sits outside the try, so a quote of another type throws
                // InvalidCastException and ends the loop.
                XMLQuote quote = (XMLQuote)anyQute;
                try
                {
                    FileInfo file = new FileInfo(quote.getPath());

                    // archivePath already ends with a separator, so the path gets a second one. An
                    // archived file of the same name is replaced, because MoveTo will not overwrite.
                    File.Delete(archivePath + Path.DirectorySeparatorChar + file.Name);
                    file.MoveTo(archivePath + Path.DirectorySeparatorChar + file.Name);
                }
                catch (Exception e)
                {
                    // A failure on one file is logged, and the loop carries on with the rest.
                    Debug.writeLine("Failed moving XML file to archive '" + quote.getQuoteNumber() + "' '" + quote.getPath()+"' ", e);
                } 
            }
        }

        public override bool isQuoteNumberValid(BaseQuote quote)
        {
            return ((XMLQuote)quote).isValidQuote();
        }

        public override EvviLia.BrilavelService.HeaderLines getHeaderLine(BaseQuote quote)
        {
            return ((XMLQuote)quote).getHeaderLine();
        }

        public override DataLines[] getDataLines(BaseQuote quote, string filterPattern)
        {
            // filterPattern is ignored; the XMLQuote supplies all of its own lines.
            return ((XMLQuote)quote).getDataLines();
        }

        public override string getFileFilter(BaseQuote quote)
        {
            // No file filter applies to this package, so this returns an empty string.
            return "";
        }

        public override void syncPurchaseOrders()
        {
            // These three operations are unsupported for this package and always throw.
            throw new NotSupportedException();
        }

        public override void updateLineNumberItems()
        {
            throw new NotSupportedException();
        }

        public override void mergePriceUpdates()
        {
            throw new NotSupportedException();
        }
    }
}
