/*
 * Runs the VQS export converter against .bms files and image folders, and checks PCSoap's argument
 * logging through LoggedArgs. vqsRun builds both folders and the config, runs one process() pass
 * and checks that the exports were moved. The tests then read Env.record for what was sent under
 * each client hash.
 */
using System.IO;
using System.Linq;
using EvviLia;
using EvviLia.BrilavelService;
using VQStoPC;
using Xunit;

namespace Tests
{
    public class SoapTests
    {
        class LoggedArgs : PCSoap
        {
            /// <summary>
            /// Exposes convertArgs, the text the service calls are logged with.
            /// </summary>
            public static string of(params object[] args) { return convertArgs(args); }
        }

        static string part(string description, string partNumber, string price)
        {
            // Builds a fixed-width line: the prefix, the description padded to 35, the part number
            // to 25, ten blanks and the price right-aligned in 10, 84 characters in all.
            return "0502" + description.PadRight(35) + partNumber.PadRight(25) + "".PadRight(10) + price.PadLeft(10);
        }

        static void vqsRun(string clientHash)
        {
            string vqs = Env.folder("vqs"), webtrim = Env.folder("webtrim");
            // Images folder 1101 is quote 1001 plus magicVQSPictureOffset 100; quote 1002 has no
            // images folder.
            Directory.CreateDirectory(vqs + "Images/1101");
            Env.jpg(vqs + "Images/1101/A.JPG", 800, 600);
            Env.jpg(vqs + "Images/1101/B.JPG", 300, 200);
            File.WriteAllText(vqs + "1001.bms", "0102QUOTE_ID 1001\r\n0102MTH/YR 05/2019\r\n0102VEHICLE TOYOTA\r\n0102REGO NO ABC123\r\n"
                + part("BUMPER FRONT", "52119-02999", "420.50") + "\r\n" + part("HEADLAMP LH", "81150-0Z123", "199.00") + "\r\n");
            File.WriteAllText(vqs + "1002.bms", "0102QUOTE_ID 1002\r\n" + part("BONNET", "53301", "300.00") + "\r\n");
            Env.config("[Application]\npathToVQSfileOutputDirectory=" + vqs + "\npathToVQSImagesDirectory=" + vqs + "Images\n"
                + "pathToWebtrim3rdPartyDirectory=" + webtrim.TrimEnd('/') + "\nmagicVQSPictureOffset=100\n[Brilavel]\nclientHash=" + clientHash + "\nmaxImages=10\n");

            new VQStoPCClass().process();

            // Each .bms is moved from the VQS folder into webtrim.
            Assert.Empty(Directory.GetFiles(vqs, "*.bms"));
            Assert.True(File.Exists(webtrim + "1001.bms") && File.Exists(webtrim + "1002.bms"));
        }

        [Fact]
        public void VQStoPCSendsEachExportWithItsImages()
        {
            Env.client("VQS1", "{\"ConfigID\":\"8\"}");
            vqsRun("VQS1");

            string send1001 = Env.record("VQS1").Single(line => line.Contains("SendData") && line.Contains("\"QuoteNo\":\"1001\""));
            Assert.Contains("\"VehMake\":\"TOYOTA\"", send1001);
            Assert.Contains("\"PartNR\":\"81150-0Z123\"", send1001);
            // The second comma-separated field of the SendData line is the import id, and both
            // images are expected under it.
            string importId = send1001.Split(',')[1];
            Assert.Equal(2, Env.record("VQS1").Count(line => line.Contains("UploadImage [\"VQS1\"," + importId + ",")));
            Assert.Single(Env.record("VQS1"), line => line.Contains("SendData") && line.Contains("\"QuoteNo\":\"1002\""));
        }

        [Fact]
        public void VQStoPCSkipsTheImagesOfADeclinedImport()
        {
            vqsRun("UNKNOWN-VQS");
            // An unknown hash gets import id -1 for both exports, and no images are uploaded,
            // while vqsRun still sees both files moved.
            Assert.Equal(2, Env.record("UNKNOWN-VQS").Count(line => line.Contains("SendData [\"UNKNOWN-VQS\",-1]")));
            Assert.DoesNotContain(Env.record("UNKNOWN-VQS"), line => line.Contains("UploadImage"));
        }

        [Fact]
        public void ConvertArgsExpandsStringsHeadersAndLines()
        {
            // Strings are prefixed with a space; string arrays become index:value pairs.
            Assert.Equal(" C1 0:Q7 1:Q9", LoggedArgs.of("C1", new[] { "Q7", "Q9" }));
            Assert.Contains(" QuoteNo:Q7\n", LoggedArgs.of(new HeaderLines { QuoteNo = "Q7" }));
            // The cast makes the array a single argument instead of the params array itself; the
            // block header shows Dataline Values:1.
            string lines = LoggedArgs.of((object)new[] { new DataLines { PartNR = "P1" }, new DataLines { PartNR = "P2" } });
            Assert.Contains(" Dataline Values:1\n", lines);
            Assert.Contains(" PartNR:P2\n", lines);
            Assert.Equal(" 5", LoggedArgs.of(5));
        }
    }
}
