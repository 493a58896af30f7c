using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using EVVOVANDatabase;
using FennoTro;
using Xunit;

namespace Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// Deletes and recreates source.mdb, so every caller starts from the same two parts rows
        /// and one note.
        /// </summary>
        static MSAccessDatabase source()
        {
            File.Delete(Env.dir + "source.mdb");
            MSAccessDatabase database = new MSAccessDatabase(Env.dir + "source.mdb");
            database.update("CREATE TABLE parts (id INTEGER, name TEXT); CREATE TABLE notes (note TEXT)");
            // Each value carries text the converter must copy unchanged: a doubled single quote,
            // which SQL reads as one quote, and backslashes, which the C# literal turns into
            // single ones.
            database.insert("INSERT INTO parts (id, name) VALUES (1, 'O''Brien bar'), (2, 'C:\\parts\\bar')");
            database.insert("INSERT INTO notes (note) VALUES ('it''s \\ done')");
            return database;
        }

        [Fact]
        public void ConverterCopiesStructureAndRowsWithQuotesAndBackslashes()
        {
            // The target file is deleted first, so getTableNames sees only the tables the
            // converter makes.
            File.Delete(Env.dir + "target.mdb");
            MSAccessDatabase target = new MSAccessDatabase(Env.dir + "target.mdb");
            new DatabaseConverter(source(), target, "copy_").convert();

            // The third converter argument becomes a prefix on each copied table name, and the
            // expected list is in name order, with notes before parts.
            Assert.Equal(new List<string> { "copy_notes", "copy_parts" }, target.getTableNames());
            Assert.Equal("INTEGER", target.getColumns("copy_parts")[0].type);
            List<Dictionary<string, string>> parts = target.select("SELECT id, name FROM copy_parts ORDER BY id");
            Assert.Equal("O'Brien bar", parts[0]["name"]);
            Assert.Equal("C:\\parts\\bar", parts[1]["name"]);
            // The expected values are the unescaped text, with one quote where the SQL had two.
            Assert.Equal("it's \\ done", target.select("SELECT note FROM copy_notes")[0]["note"]);
        }

        [Fact]
        public void DatabaseFormatsPlaceholdersAndAnswersAnUnknownNameEmpty()
        {
            Database.add("formatted", source());
            // Placeholders {0} and {1} are filled from the trailing arguments in order, and the
            // quotes around '{1}' stay in the SQL text, so the caller supplies them. The network
            // test also expects 3 when it inserts id 5 into a fresh two-row table, so this value
            // does not follow the inserted id.
            Assert.Equal(3, Database.insert("formatted", "INSERT INTO parts (id, name) VALUES ({0}, '{1}')", 3, "wheel"));
            Assert.Equal(1, Database.update("formatted", "UPDATE parts SET name = '{1}' WHERE id = {0}", 3, "tyre"));
            Assert.Equal("tyre", Database.select("formatted", "SELECT name FROM parts WHERE id = {0}", 3)[0]["name"]);
            // With lowercase keywords and TOP 1, the test expects exactly one row back.
            Assert.Single(Database.select("formatted", "select TOP 1 name from parts order by id"));
            Assert.Equal(1, Database.delete("formatted", "DELETE FROM parts WHERE id = {0}", 3));

            // A name never given to Database.add is expected to answer an empty list and 0 rather
            // than throwing.
            Assert.Empty(Database.select("missing", "SELECT 1"));
            Assert.Equal(0, Database.insert("missing", "INSERT INTO x VALUES ({0})", 1));
        }

        [Fact]
        public void NetworkRedirectAnswersTheSameAsTheDatabase()
        {
            Env.startStandIns();
            Database.add("network", source());
            // The rows are read directly first, so the network answer has a reference to match row
            // for row.
            List<Dictionary<string, string>> local = Database.select("network", "SELECT * FROM parts ORDER BY id");
            // These static settings affect every later Database call in the process. The finally
            // block turns the redirect back off so later tests read the files directly, while
            // server and port stay set.
            Database.server = "127.0.0.1";
            Database.port = Env.databasePort.ToString();
            Database.redirectToNetwork = true;
            try
            {
                Assert.Equal(local, Database.select("network", "SELECT * FROM parts ORDER BY id"));
                Assert.Equal(3, Database.insert("network", "INSERT INTO parts (id, name) VALUES ({0}, 'nut')", 5));
                Assert.Equal(1, Database.delete("network", "DELETE FROM parts WHERE id = 5"));
            }
            finally
            {
                Database.redirectToNetwork = false;
            }
        }

        [Fact]
        public void ImageCompressorShrinksTheLongerSideToMaxSize()
        {
            // Two blank JPEGs are made: the longer side of 800x600 is above the limit, while
            // 100x50 is below it.
            Env.jpg(Env.dir + "large.jpg", 800, 600);
            Env.jpg(Env.dir + "small.jpg", 100, 50);
            // This ini has no [Image] section, and the test expects the default limit to halve
            // 800x600 to 400x300, keeping 4:3, and to leave 100x50 unenlarged.
            Env.config("");
            Assert.Equal(new Size(400, 300), decoded(ImageCompressor.compressImageToString(Env.dir + "large.jpg")));
            Assert.Equal(new Size(100, 50), decoded(ImageCompressor.compressImageToString(Env.dir + "small.jpg")));
            // With maxSize=200, the longer side 800 becomes 200 and the shorter side 600 becomes
            // 150, keeping the same 4:3 ratio.
            Env.config("[Image]\nmaxSize=200\n");
            Assert.Equal(new Size(200, 150), decoded(ImageCompressor.compressImageToString(Env.dir + "large.jpg")));
        }

        /// <summary>
        /// Turns the compressor's base64 result back into an image to read its pixel size.
        /// </summary>
        static Size decoded(string base64)
        {
            using (Image image = Image.FromStream(new MemoryStream(Convert.FromBase64String(base64))))
                return image.Size;
        }
    }
}
