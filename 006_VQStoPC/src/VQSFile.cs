/*
 * Parses the text of one quote file into header fields and a list of VQSPart lines, then returns
 * them as the service's HeaderLines and DataLines types. All parsing happens in the constructor.
 * The content is split into lines and each header value is looked up by its fixed prefix. Every
 * line starting with 0502 becomes a part, numbered from 1 in file order. Callers read the results
 * only through getQuoteNumber, getHeaderLines and getDataLines.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VQStoPC 
{
    class VQSFile
    {
        protected string quoteNumber     = null;
        protected string vehicleMonth    = null;
        protected string vehicleYear     = null;
        protected string vehicleMake     = null;
        protected string vehicleModel    = null;
        protected string vehicleSeries   = null;
        protected string vehicleBodyStyle   = null;
        protected string vehicleTransmission = null;
        protected string vehicleModelNo      = null;
        protected string vehicleColour       = null;
        protected string vehicleVINNumber    = null;
        protected string claimNumber         = null;
        protected string estimatorName       = null;
        protected string customerName        = null;
        protected string vehicleRegistration = null;
        /// <summary>
        /// Filled in file order by parseVQSFile; that order fixes the line numbers and the order of
        /// getDataLines.
        /// </summary>
        protected List<VQSPart> parts    = new List<VQSPart>();

        public VQSFile(string content)
        {
            parseVQSFile(content);
        }

        public string getQuoteNumber()
        {
            return this.quoteNumber;
        }

        public EvviLia.BrilavelService.HeaderLines getHeaderLines()
        {
            EvviLia.BrilavelService.HeaderLines headerLine = new EvviLia.BrilavelService.HeaderLines();
            // The version string gets a fixed VQS|v prefix. Series and model number are always
            // empty because parseVQSFile sets them to empty strings.
            headerLine.localAppVersion = "VQS|v" + EVVOVANTools.Config.getVersion();
            headerLine.QuoteNo         = this.quoteNumber;
            headerLine.VehMonth        = this.vehicleMonth;
            headerLine.VehYear         = this.vehicleYear;
            headerLine.VehMake         = this.vehicleMake;
            headerLine.VehModel        = this.vehicleModel;
            headerLine.VehSeries       = this.vehicleSeries;
            headerLine.VehBodyStyle    = this.vehicleBodyStyle;
            headerLine.VehTransmission = this.vehicleTransmission;
            headerLine.VehModelNo      = this.vehicleModelNo;
            headerLine.VehColour       = this.vehicleColour;
            headerLine.VINNo           = this.vehicleVINNumber;
            headerLine.ClaimNo         = this.claimNumber;
            headerLine.EstimatorName   = this.estimatorName;
            headerLine.CustName        = this.customerName;
            headerLine.Rego            = this.vehicleRegistration;
            return headerLine;
        }

        /// <summary>
        /// Returns one DataLines per part in parse order, or an empty array when the file had no
        /// 0502 lines.
        /// </summary>
        public EvviLia.BrilavelService.DataLines[] getDataLines()
        {
            List<EvviLia.BrilavelService.DataLines> dataLines = new List<EvviLia.BrilavelService.DataLines>();
            foreach(VQSPart part in this.parts)
            {
               dataLines.Add(part.getDataLine());
            }
            return dataLines.ToArray();
        }

        /* Protected methods */
        protected string getLine(string startsWith, List<string> lines)
        {
            // Returns the value of the first line that has the prefix, or an empty string if none
            // does. Replace strips every copy of the prefix in that line before Trim runs.
            foreach (string line in lines)
            {
                if (line.StartsWith(startsWith))
                {
                    return line.Replace(startsWith, "").Trim();
                }
            }
                return "";
        }

        /// <summary>
        /// Unlike getLine, this returns every matching line with only the prefix cut off and no
        /// trimming, so the column positions in the remainder stay fixed for VQSPart.
        /// </summary>
        protected List<string> getLines(string startsWith, List<string> lines)
        {
            List<string> rLines = new List<string>();
            foreach (string line in lines)
            {
                if (line.StartsWith(startsWith))
                {
                    rLines.Add(line.Substring(startsWith.Length));
                }
            }
            return rLines;
        }

        protected void parseVQSFile(string content)
        {

            // Splitting on the newline alone leaves a trailing carriage return on CRLF lines;
            // getLine's Trim removes it, but part lines keep it.
            List<string> lines = content.Split('\n').ToList();
            quoteNumber        = getLine("0102QUOTE_ID", lines);
            vehicleMonth       = "";
            vehicleYear        = "";
            // Example: a value of 03/2015 splits into month 03 and year 2015. With no slash, or
            // with more than one, both stay empty.
            string yearMonth   = getLine("0102MTH/YR", lines);
            List<string> yearMonthArray   = yearMonth.Split('/').ToList();
            if (yearMonthArray.Count == 2)
            {
                vehicleMonth = yearMonthArray[0];
                vehicleYear  = yearMonthArray[1];
            }
            vehicleMake     = getLine("0102VEHICLE", lines);
            vehicleModel    = getLine("0102MODEL", lines);
            vehicleSeries   = "";
            vehicleBodyStyle   = getLine("0102BODY", lines);
            vehicleTransmission = getLine("0102TRANS", lines);
            vehicleModelNo      = "";
            vehicleColour       = getLine("0102COLOUR", lines);
            vehicleVINNumber    = getLine("0102VIN", lines);
            claimNumber         = getLine("0102CLAIM NO", lines);
            estimatorName       = getLine("0102QUOTED BY", lines);
            // Built from two lines joined by a space, so a file with neither name gives a single
            // space.
            customerName        = getLine("0102GIVENAME", lines) + " " + getLine("0102SURNAME", lines);
            vehicleRegistration = getLine("0102REGO NO", lines);
            // Part numbers start at 1 and follow file order; VQSPart pads them into the LineNo
            // that is sent on.
            int index           = 1;
            foreach (string partLine in getLines("0502", lines))
            {
                VQSPart part = new VQSPart(index++, quoteNumber, partLine);
                parts.Add(part);
            }
            
        }
    }
}
