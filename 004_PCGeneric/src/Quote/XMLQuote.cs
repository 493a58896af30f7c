/*
 * Loads an XML quote file from disk and maps its elements onto quote header and line records. The
 * constructor reads and parses the file and takes the first AssessmentNumber as the quote number.
 * Any failure is logged and leaves the quote invalid, which callers can see through isValidQuote.
 * getHeaderLine and getDataLines then read the parsed document on demand, choosing Model and Part
 * elements by their xsi:type attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvviLia.BrilavelService;
using System.Xml;
using System.IO;
using EVVOVANTools;

namespace PCGeneric.Quote
{
    class XMLQuote : BaseQuote
    {
        protected string path = "";
        /// <summary>
        /// Becomes true only when the file loads and contains an AssessmentNumber element.
        /// </summary>
        protected bool isValid = false ;

        protected XmlDocument xmlDocument = new XmlDocument();

        /// <summary>
        /// The base gets "UNSET" until parseXML assigns the quote number. Exceptions from reading
        /// or parsing are logged and swallowed, leaving isValid false.
        /// </summary>
        public XMLQuote(string path)
            : base("UNSET")
        {
            try
            {
                this.path = path;

                string contents = getXMLFileContent(path);
                // With no resolver, LoadXml does not fetch external DTDs or entities that the
                // document references.
                xmlDocument.XmlResolver = null;
                xmlDocument.LoadXml(contents);

                isValid = parseXML();
            }
            catch (Exception ex)
            {
                Debug.writeLine("Failed to parse xml file '" + path + "'", ErrorLevel.high);
            }
        }

        public string getPath()
        {
            return path;
        }

        public bool isValidQuote()
        {
            return isValid;
        }
        
        protected bool parseXML()
        {
            // Only the first AssessmentNumber element is used; any later ones are ignored.
            XmlNodeList quoteNumberNodes = xmlDocument.GetElementsByTagName("AssessmentNumber");
            if (quoteNumberNodes.Count == 0)
                return false;

            quoteNumber = quoteNumberNodes[0].InnerText;
            return true;
        }

        public HeaderLines getHeaderLine()
        {
            HeaderLines headerLines = new HeaderLines();
            headerLines.localAppVersion = "XML|v" + Config.getVersion();
            headerLines.QuoteNo = quoteNumber;

            XmlNodeList modelNodes = xmlDocument.GetElementsByTagName("Model");
            // Uses only the first Model element whose xsi:type is FullModelType; earlier
            // non-matching ones are skipped and the loop breaks after the match.
            foreach (XmlNode node in modelNodes)
            {
                string xsiType = node.Attributes["xsi:type"].Value;
                if (xsiType != "FullModelType")
                    continue;

                foreach (XmlNode modelNode in node.ChildNodes)
                {
                    switch (modelNode.Name)
                    {
                        case "ManufacturerName":            headerLines.VehMake = modelNode.InnerText; break;
                        case "ManufDatCode":                headerLines.VehYear = modelNode.InnerText; break;
                        case "ModelName":                   headerLines.VehModel = modelNode.InnerText; break;
                        case "ModelOptions":                headerLines.VehModelNo = modelNode.InnerText; break;
                        case "SModelCode":                  headerLines.VINNo = modelNode.InnerText; break;
                        case "VehicleType":                 headerLines.VehSeries = modelNode.InnerText; break;
                        // Remaining children are matched by substring, so any name containing,
                        // say, BodyColour sets the colour; when several match, the last one in
                        // document order wins.
                        default:
                            if (modelNode.Name.Contains("BodyColour"))      headerLines.VehColour = modelNode.InnerText;
                            if (modelNode.Name.Contains("GearBox"))         headerLines.VehTransmission = modelNode.InnerText;
                            if (modelNode.Name.Contains("Originator"))      headerLines.EstimatorName = modelNode.InnerText;
                            if (modelNode.Name.Contains("vehReg"))          headerLines.Rego = modelNode.InnerText;
                            break;
                    }
                }
                break;
            }

            return headerLines;
        }

        public DataLines[] getDataLines()
        {
            List<DataLines> data = new List<DataLines>();

            XmlNodeList partNodes = xmlDocument.GetElementsByTagName("Part");
            // Produces one DataLines per Part with xsi:type ValidPartType, in document order, each
            // tagged with the quote number. Child elements not named below are ignored, and fields
            // with no matching child keep their default.
            foreach (XmlNode node in partNodes)
            {
                string xsiType = node.Attributes["xsi:type"].Value;
                if (xsiType != "ValidPartType")
                    continue;

                DataLines lines = new DataLines();
                lines.QuoteNo = quoteNumber;

                foreach (XmlNode part in node.ChildNodes)
                {
                    switch (part.Name)
                    {
                        case "Amount":                      lines.TradePrice = part.InnerText; break;
                        case "BettermentDeductionPcnt":     lines.AddlQuoteNo = part.InnerText; break;
                        case "ChangeAmount":                lines.ItemType = part.InnerText; break;
                        case "DescriptionText":             lines.Description = part.InnerText; break;
                        case "GuideNumber":                 lines.LineNo = part.InnerText; break;
                        case "PartNumber":                  lines.PartNR = part.InnerText; break;
                    }
                }

                data.Add(lines);
            }

            return data.ToArray();
        }

        protected string getXMLFileContent(string path)
        {
            // Opened read-only; closing the reader also closes the underlying stream.
            StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read));
            string contents = reader.ReadToEnd();
            reader.Close();
            return contents;
        }
   }
}
