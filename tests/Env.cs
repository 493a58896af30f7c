using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using EVVOVANDatabase;
using EVVOVANTools;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The tests run under xunit.console.exe beside them (-noappdomain), so Config reads
    /// xunit.console.ini in this folder. The stand-ins run as their own processes.
    /// </summary>
    static class Env
    {
        public static readonly string dir = Config.path();
        public static readonly string soapData = dir + "soapdata" + Path.DirectorySeparatorChar;
        public const int soapPort = 18731, updatePort = 18732, databasePort = 18733;
        static List<Process> standIns = null;

        public static void startStandIns()
        {
            if (standIns != null) return;
            // Clears the clients, imports and call record left by earlier runs. This happens only
            // on the first start in a process, so later tests in the same run still see earlier
            // tests' records.
            if (Directory.Exists(soapData)) Directory.Delete(soapData, true);
            Directory.CreateDirectory(dir + "versions");
            standIns = new List<Process>
            {
                start("soap " + soapPort + " \"" + soapData + "\""),
                start("update " + updatePort + " \"" + dir + "versions\""),
                start("database " + databasePort)
            };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => standIns.ForEach(p => p.Kill());
            // Waits until each port accepts a TCP connection. It makes up to 102 tries 100 ms
            // apart, about ten seconds, and then rethrows the last SocketException.
            foreach (int port in new[] { soapPort, updatePort, databasePort })
            {
                for (int attempt = 0; ; attempt++)
                {
                    try { new TcpClient("127.0.0.1", port).Close(); break; }
                    catch (SocketException) { if (attempt > 100) throw; Thread.Sleep(100); }
                }
            }
        }

        static Process start(string arguments)
        {
            // Runs StandIns.exe under mono from the test folder. The first argument picks soap,
            // update or database, followed by a port and, for the first two, a data folder.
            ProcessStartInfo info = new ProcessStartInfo("mono", "StandIns.exe " + arguments);
            info.WorkingDirectory = dir;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            Process process = Process.Start(info);
            process.BeginOutputReadLine();
            return process;
        }

        /// <summary>
        /// Writes the program's ini (pointing PCSoap at the SOAP stand-in) and reads it.
        /// </summary>
        public static void config(string ini)
        {
            startStandIns();
            // The whole ini is rewritten each time, so settings from an earlier test never linger.
            // soapUrl always comes first under [Brilavel], followed by the given text.
            File.WriteAllText(dir + "xunit.console.ini", "[Brilavel]\nsoapUrl=http://127.0.0.1:" + soapPort + "/\n" + ini);
            Config.read();
        }

        /// <summary>
        /// A client the SOAP stand-in knows: its config and, where given, its waiting data.
        /// </summary>
        public static void client(string hash, string configJson, string list = null, string ordersJson = null, string priceUpdatesJson = null)
        {
            startStandIns();
            string folder = soapData + hash + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            File.WriteAllText(folder + "config.json", configJson);
            if (list != null) File.WriteAllText(folder + "list.txt", list);
            if (ordersJson != null) File.WriteAllText(folder + "orders.json", ordersJson);
            if (priceUpdatesJson != null) File.WriteAllText(folder + "priceupdates.json", priceUpdatesJson);
        }

        /// <summary>
        /// The SOAP stand-in's record of the calls for one client.
        /// </summary>
        public static List<string> record(string hash)
        {
            // Each record.log line ends in the call's JSON-encoded arguments. The first pattern
            // matches calls whose first argument is the hash; the escaped "hash" form matches
            // JSON: messages sent as a ClientID string. The closing quote in each pattern keeps
            // one hash from matching a longer hash that starts with it.
            return File.ReadAllLines(soapData + "record.log").Where(line => line.Contains("[\"" + hash + "\"") || line.Contains("\\\"hash\\\":\\\"" + hash + "\\\"")).ToList();
        }

        public static string folder(string name)
        {
            // Deletes and recreates the folder, so each caller starts with no files from a
            // previous run.
            string path = dir + name + Path.DirectorySeparatorChar;
            if (Directory.Exists(path)) Directory.Delete(path, true);
            Directory.CreateDirectory(path);
            return path;
        }

        public static void jpg(string path, int width, int height)
        {
            // A blank bitmap is enough, because the tests only look at image sizes and counts.
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                bitmap.Save(path, ImageFormat.Jpeg);
            }
        }

        /// <summary>
        /// A new Access stand-in file with one of the shipped schemas.
        /// </summary>
        public static MSAccessDatabase database(string path, string schema)
        {
            // Deleting the file first means the schema script from the schema folder runs on an
            // empty database.
            File.Delete(path);
            MSAccessDatabase database = new MSAccessDatabase(path);
            database.update(File.ReadAllText(dir + "schema" + Path.DirectorySeparatorChar + schema));
            return database;
        }
    }
}
