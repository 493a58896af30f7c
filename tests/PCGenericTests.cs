using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using EVVOVANDatabase;
using EVVOVANTools;
using PCGeneric;
using Xunit;

namespace Tests
{
    public class PCGenericTests
    {
        public static string config(string configId, string path, string settings = "", string peak = "\"ConfigIntervalPeak\":\"30\",\"ConfigIntervalOff\":\"60\",\"ConfigPeakStart\":\"00:00\",\"ConfigPeakEnd\":\"00:00\"")
        {
            // Builds the ConfigData JSON, doubling backslashes in the path for JSON. settings is
            // pasted in before the peak fields, so it must end with a comma; the default peak
            // starts and ends at 00:00, with intervals 30 and 60.
            return "{\"ConfigID\":\"" + configId + "\",\"ConfigPath\":\"" + path.Replace("\\", "\\\\") + "\",\"ReserveSetting4\":\"5\"," + settings + peak + "}";
        }

        public static void run(string ini, params string[] hashes)
        {
            // The hashes are written as clientHash1, clientHash2 and so on, under a [Brilavel]
            // section after the caller's ini text.
            Env.config(ini + "[Brilavel]\n" + String.Join("", hashes.Select((hash, i) => "clientHash" + (i + 1) + "=" + hash + "\n").ToArray()));
            // Deleting each hash's ini drops its cached config, so the run fetches the config with
            // GetConfig again.
            foreach (string hash in hashes) File.Delete(Env.dir + hash + ".ini");
            new PCGenericProcessor().process();
        }

        /// <summary>
        /// A PPG-style client: quotes Q1 and Q2 flagged (Q3 not), images for both, an order for
        /// Q1's first line, a price update of its second line and one new line. Runs it beside a
        /// client hash the stand-in doesn't know, and checks what every package of the family does.
        /// </summary>
        static MSAccessDatabase runPPGFamily(string hash, string configId, string quotePlus = "")
        {
            string folder = Env.folder(hash);
            MSAccessDatabase database = Env.database(folder + "ppg.mdb", "ppg.sql");
            // Q1 and Q2 are flagged through ImportStatus, while Q3's empty status must keep it
            // from being sent.
            database.insert("INSERT INTO Quotes (QuoteNo, ImportStatus, VehMake, Rego) VALUES ('Q1', 'NEW', 'HOLDEN', 'R1'), ('Q2', 'CHANGED', 'FORD', 'R2'), ('Q3', '', 'MAZDA', 'R3')");
            database.insert("INSERT INTO QuoteLines (QuoteNo, Description, LineQty, TradePrice, PartNR) VALUES ('Q1', 'BONNET', '1', '300', 'B1'), ('Q1', 'GRILLE', '1', '80', 'G1'), ('Q2', 'DOOR', '1', '500', 'D1')");
            Directory.CreateDirectory(folder + "images");
            Env.jpg(folder + "images/Q1_1.jpg", 40, 30);
            Env.jpg(folder + "images/Q1_2.jpg", 40, 30);
            Env.jpg(folder + "images/Q2_1.jpg", 40, 30);
            // Q11_1.jpg also starts with Q1, but the upload count below expects only Q1_1 and Q1_2
            // for Q1.
            Env.jpg(folder + "images/Q11_1.jpg", 40, 30);
            // Price updates carry their details as a JSON object inside the partDescn string. Its
            // quotes are therefore escaped for the outer JSON and again for the C# literal.
            string detail = "{\\\"accountCode\\\":\\\"AC1\\\",\\\"supplierQuoteNr\\\":\\\"SQ1\\\",\\\"itemType\\\":\\\"AftM\\\",\\\"partDescn\\\":\\\"";
            Env.client(hash, config(configId, folder + "ppg.mdb", "\"ReserveSetting2\":\"" + folder + "images\","), null,
                "{\"Q1\":{\"POHeaderLines_V2\":[{\"poID\":\"77\",\"poNumber\":\"PO-77\",\"poDate\":\"2026-12-01\",\"quoteNr\":\"Q1\",\"isCredit\":\"0\",\"clientName\":\"Parts Co\"}],"
                + "\"PODataLines_V2\":[{\"poID\":\"77\",\"quoteNr\":\"Q1\",\"LineNo\":\"1\",\"qtyOrdered\":\"1\",\"qtySupplied\":\"1\",\"dateReceived\":\"02/12/2026\"}]}}",
                "[{\"quoteNr\":\"Q1\",\"LineNo\":\"2\",\"draftItemID_fPK\":\"91\",\"insPartNr\":\"Reconditioned\",\"insListPrice\":\"120.50\",\"insMarkup\":\"15\",\"QtyRequested\":\"1\",\"partDescn\":\"" + detail + "GRILLE NEW\\\"}\"},"
                + "{\"quoteNr\":\"Q1\",\"LineNo\":\"-1\",\"draftItemID_fPK\":\"92\",\"insPartNr\":\"CLIP\",\"insListPrice\":\"5\",\"insMarkup\":\"0\",\"QtyRequested\":\"4\",\"partDescn\":\"" + detail + "CLIP\\\"}\"}]");
            run("[QuotePlus]\n" + quotePlus, hash, "UNKNOWN-PPG");
            // With a wrong QP hash nothing is processed, so the caller checks that outcome instead
            // of the asserts below.
            if (quotePlus.Contains("hash=wrong")) return database;

            List<string> record = Env.record(hash);
            string sendQ1 = record.Single(line => line.Contains("SendData") && line.Contains("\"QuoteNo\":\"Q1\""));
            Assert.Contains("\"Description\":\"GRILLE\"", sendQ1);
            Assert.Contains("\"VehMake\":\"HOLDEN\"", sendQ1);
            // Record lines read date, operation, then ["hash",importId,...]. The second
            // comma-separated part of Q1's SendData line is therefore its import id, and exactly
            // two UploadImage calls must carry it.
            Assert.Equal(2, record.Count(line => line.Contains("UploadImage [\"" + hash + "\"," + sendQ1.Split(',')[1] + ",")));
            Assert.Single(record, line => line.Contains("SendData") && line.Contains("\"QuoteNo\":\"Q2\""));
            Assert.DoesNotContain(record, line => line.Contains("\"QuoteNo\":\"Q3\""));
            // Every flagged quote is expected to be cleared after sending.
            Assert.Empty(database.select("SELECT QuoteNo FROM Quotes WHERE ImportStatus <> ''"));

            // The supplied order line is expected to get state R, and the supplier name is
            // expected to come from the order header's clientName.
            Assert.Equal("R", database.select("SELECT OrderState FROM QuoteLines WHERE LineNo = 1")[0]["OrderState"]);
            Assert.Equal("Parts Co", database.select("SELECT supplierName FROM PurchaseOrders WHERE poId = '77'")[0]["supplierName"]);
            Assert.Contains(record, line => line.Contains("PurchaseOrderSynced [\"" + hash + "\",\"Q1\"]"));

            Assert.Equal("GRILLE NEW", database.select("SELECT Description FROM QuoteLines WHERE LineNo = 2")[0]["Description"]);
            Assert.Equal("CLIP", database.select("SELECT Description FROM QuoteLines WHERE LineNo = 4")[0]["Description"]);
            Assert.Contains(record, line => line.Contains("updateNewItemLineNo [\"" + hash + "\",\"92\",\"4\"]"));
            // The unknown hash is asked for its config but never sends data.
            Assert.Contains(Env.record("UNKNOWN-PPG"), line => line.Contains("GetConfig"));
            Assert.DoesNotContain(Env.record("UNKNOWN-PPG"), line => line.Contains("SendData"));
            return database;
        }

        /// <summary>
        /// Reads one column of Q1's second line, the line changed by the price update.
        /// </summary>
        static string line2(MSAccessDatabase database, string column)
        {
            return database.select("SELECT " + column + " FROM QuoteLines WHERE LineNo = 2")[0][column];
        }

        [Fact]
        public void PPGIsTheDefaultPackage()
        {
            // With ConfigID 3, the remark is expected to begin with .C ahead of the account and
            // supplier quote codes from partDescn.
            Assert.StartsWith(".C P/Check: AC1 SQ1", line2(runPPGFamily("PPG1", "3"), "Remarks"));
        }

        [Fact]
        public void QPRunsOnlyWhenItsUserFileMatchesItsHash()
        {
            File.WriteAllText(Env.dir + "user.ddf", "user");
            // The value wrong cannot match the MD5 of the user file's text, so nothing is sent and
            // both flagged quotes stay flagged.
            MSAccessDatabase database = runPPGFamily("QP1", "7", "path=" + Env.dir + "user.ddf\nhash=wrong\n");
            Assert.DoesNotContain(Env.record("QP1"), line => line.Contains("SendData"));
            Assert.Equal(2, database.select("SELECT QuoteNo FROM Quotes WHERE ImportStatus <> ''").Count);

            // The same client runs again with the MD5 of user, the file's content, so QP now runs
            // and its remarks carry no .C prefix.
            database = runPPGFamily("QP1", "7", "path=" + Env.dir + "user.ddf\nhash=" + MD5.getMD5Hash("user") + "\n");
            Assert.Equal("18.08", line2(database, "RateAmount"));
            Assert.StartsWith("P/Check: AC1 SQ1", line2(database, "Remarks"));
        }

        [Fact]
        public void VQSIGENRemarksCarryNoPrefix()
        {
            Assert.StartsWith("P/Check: AC1 SQ1", line2(runPPGFamily("VQSIGEN1", "8"), "Remarks"));
        }

        [Fact]
        public void CQWritesThePartType()
        {
            // CQ, with ConfigID 17, is the package expected to fill PartType on the updated line.
            Assert.Equal("1", line2(runPPGFamily("CQ1", "17"), "PartType"));
        }

        [Fact]
        public void ConfigIsCachedForAnHour()
        {
            Env.client("CACHE1", config("3", Env.dir + "cache.mdb"));
            Env.config("");
            // Without its ini, the hash has no cached config, so the first PCUser must fetch it.
            File.Delete(Env.dir + "CACHE1.ini");
            Func<int> pulls = () => Env.record("CACHE1").Count(line => line.Contains("GetConfig"));
            // Rewrites lastUpdated in the hash's own ini, where the cached config keeps its fetch
            // time.
            Action<string> lastUpdated = value =>
            {
                ConfigInstance cache = new ConfigInstance("CACHE1");
                cache.read();
                cache.set("File", "lastUpdated", value);
                cache.write();
            };

            Assert.True(new PCUser("CACHE1").isValid());
            Assert.Equal(1, pulls());
            // A second user within the hour reuses the cache, so there is still only one fetch.
            Assert.True(new PCUser("CACHE1").isValid());
            Assert.Equal(1, pulls());
            // A time two hours old, in dd/MM/yy form, is past the hour, so the config is fetched
            // again.
            lastUpdated(DateTime.Now.AddHours(-2).ToString("dd/MM/yy HH:mm:ss", new CultureInfo("en-US")));
            Assert.True(new PCUser("CACHE1").isValid());
            Assert.Equal(2, pulls());
            // A value that cannot be read as a time also forces a fetch.
            lastUpdated("yesterday");
            Assert.True(new PCUser("CACHE1").isValid());
            Assert.Equal(3, pulls());
            Assert.False(new PCUser("UNKNOWN-CACHE").isValid());
        }

        [Fact]
        public void ServiceRunnerIntervalFollowsPeakAndOffPeakAndIsAtLeastTwo()
        {
            Env.config("");
            Func<string, string> interval = peak =>
            {
                // ServiceRunner.ini is reset to 60 seconds on each call, so the value read back is
                // the one PCUser wrote.
                File.WriteAllText(Env.dir + "ServiceRunner.ini", "[Application]\nprogram1=PCG\n[PCG]\nexec=xunit.console.exe\neveryNSeconds=60\n");
                Env.client("INTERVAL1", config("3", Env.dir + "interval.mdb", "", peak));
                // Removing the cached config makes PCUser fetch the new peak settings.
                File.Delete(Env.dir + "INTERVAL1.ini");
                new PCUser("INTERVAL1");
                ConfigInstance runner = new ConfigInstance("ServiceRunner");
                runner.read();
                return runner.get("PCG", "everyNSeconds", "");
            };
            // A peak from 00:00 to 23:59:59 covers the run time, so the peak interval 1 applies
            // and is raised to the minimum of 2.
            Assert.Equal("2", interval("\"ConfigIntervalPeak\":\"1\",\"ConfigIntervalOff\":\"45\",\"ConfigPeakStart\":\"00:00\",\"ConfigPeakEnd\":\"23:59:59\""));
            // With start and end both at 00:00 there is no peak window, so the off-peak value 45
            // is written.
            Assert.Equal("45", interval("\"ConfigIntervalPeak\":\"1\",\"ConfigIntervalOff\":\"45\",\"ConfigPeakStart\":\"00:00\",\"ConfigPeakEnd\":\"00:00\""));
            // Removes the runner ini so other tests do not read it.
            File.Delete(Env.dir + "ServiceRunner.ini");
        }
    }
}
