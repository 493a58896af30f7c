/*
 * Polls an update server and installs newer program versions into per-version directories. Each
 * cycle rereads the config and asks the server for the latest version. It compares that with the
 * number stored in program.ver under the config path and, if it is newer, downloads the listed
 * files and checks each by MD5. Only when every file succeeds does it stop the launched process,
 * write the new number to the version file and start the process again. Cycles repeat with a
 * configurable pause until stop is called, and a failing cycle is logged and retried.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.IO.Compression;

using EVVOVANTools;


namespace FennoTro
{
    public class Update
    {
        protected int sleepInterval = 30 * 1000; // 30 seconds
        protected bool isActive = true;

        protected String versionDirectory = "programs";
        protected String tempDirectory = "tempPrograms";
        protected String versionFile = "program.ver";

        /// <summary>
        /// Set after the first cycle that finishes without an exception, whether or not an update
        /// was installed.
        /// </summary>
        protected bool hasRunOneCycle = false;

        protected ProcessLauncher launcher = null;

        public Update(ProcessLauncher launcher)
        {
            this.launcher = launcher;
        }

        public void stop()
        {
            this.isActive = false;
        }

        public void process()
        {
            processUpdate();
        }

        public bool hasRunOnce()
        {
            return hasRunOneCycle;
        }

        protected double getLatestVersion()
        {
            // Without updateUrl the latest version is 0, which never exceeds a stored version of 0
            // or more, so no update starts.
            if (Config.has("Application", "updateUrl") == false)
            {
                return 0.0;
            }

            String response = "";
            double currentVersion = this.getVersion();

            Dictionary<String, String> post = new Dictionary<string, string>();
            post.Add("action", "getLatestVersion");
            post.Add("currentVersion", currentVersion.ToString());

            response = EVVOVANTools.Network.post(EVVOVANTools.Config.get("Application", "updateUrl", ""), post);
            
            // Stays -1 when the reply is not a number, which is below any stored version of 0 or
            // more.
            double version = -1;
            try 
            {
                // Double.Parse uses the current culture, so the server's decimal separator must
                // match it.
                version = Double.Parse(response);
            }
            catch(Exception e)
            {
                EVVOVANTools.Debug.writeLine("Cannot read server response to latest version request.", EVVOVANTools.ErrorLevel.emergency);
            }

            return version;
        }

        protected String getVersionFileWithPath()
        {
            // Joined by plain concatenation, so Config.path() must end with a directory separator.
            return Config.path() + this.versionFile;
        }

        protected void checkVersionFile()
        {
            String filename = getVersionFileWithPath();

            FileInfo fileInfo = new FileInfo(filename);

            if (fileInfo.Exists == false)
            {
                EVVOVANTools.Debug.writeLine("Runner Directory version file doesnt exist creating '" + fileInfo.FullName + "' with default '0' version.", EVVOVANTools.ErrorLevel.emergency);


                // Writes version 0 so getVersion can always open and parse the file.
                StreamWriter sw = new StreamWriter(new FileStream(filename, FileMode.Create));
                sw.WriteLine("0");
                sw.Close();          

            }
        }

        public double getVersion()
        {
            checkVersionFile();
            String filename = getVersionFileWithPath();

            StreamReader sr = new StreamReader(new FileStream(filename, FileMode.Open));
            String line = sr.ReadLine();
            sr.Close();
            double version = 0.0;
            try {
                // An empty file or unparsable first line leaves the version at 0.0.
                version = Double.Parse(line);
            }
            catch(Exception ex){
            }
            return version;
        }

        public String getVersionDirectory(double version)
        {
            // Example: versionDirectory "programs" and version 1.5 give the app directory plus
            // programs1.5 and a trailing separator; the number is appended without a separator and
            // formatted with the current culture.
            return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + Path.DirectorySeparatorChar + Config.get("Application", "versionDirectory", this.versionDirectory) + version.ToString() + Path.DirectorySeparatorChar;
        }

        public String getVersionDirectory()
        {
            double version = getVersion();

            return getVersionDirectory(version);
        }

        protected void checkVersionDirectory(double version)
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(getVersionDirectory(version));

            if (directoryInfo.Exists == false)
            {
                directoryInfo.Create();
            }
        }

        protected byte[] uncompressGZ(byte[] data)
        {
            // The received bytes are prefixed with this fixed 8-byte header before decompression,
            // so the server must send a body that GZipStream accepts after it.
            byte[] header = new byte[] { 0x1F, 0x8B, 0x08, 0x00, 0x00, 0x00, 0x00, 0x00 };
            MemoryStream memStream = new MemoryStream();

            memStream.Write(header, 0, 8);

            memStream.Write(data, 0, data.Length);

            memStream.Seek(0, SeekOrigin.Begin);

            GZipStream zipStream = new GZipStream(memStream, CompressionMode.Decompress);
            List<byte> outBytes = new List<byte>();

            byte[] bytes = new byte[1024];
            int read;
            // Reads in 1024-byte chunks until Read returns 0, collecting every byte read.
            while ((read = zipStream.Read(bytes, 0, 1024)) > 0)
            {
                for (int i = 0; i < read; i++)
                {
                    outBytes.Add(bytes[i]);
                }
            }

            memStream.Close();
            return outBytes.ToArray();

        }

        protected bool downloadFile(double version, String file, String md5)
        {
            String versionDirectory = Path.GetFullPath(getVersionDirectory(version));
            String filename = Path.GetFullPath(Path.Combine(versionDirectory, file));
            // Full paths are compared, so a name with .. or a rooted path that resolves outside
            // the version directory is refused; e.g. ..\x.exe returns false and nothing is
            // written.
            if (filename.StartsWith(versionDirectory, StringComparison.OrdinalIgnoreCase) == false)
            {
                EVVOVANTools.Debug.writeLine("File '" + file + "' is outside of the version directory.", EVVOVANTools.ErrorLevel.emergency);
                return false;
            }
            FileInfo fileInfo = new FileInfo(filename);
            if (fileInfo.Exists == true)
            {
                // the file exists confirm if its the same
                String md5File = EVVOVANTools.MD5.getMD5HashOfFile(filename);
                // A file already on disk with the expected MD5 is not fetched again, so a repeated
                // update skips files it already has.
                if (md5File == md5)
                {
                    EVVOVANTools.Debug.writeLine("File '" + file + "' sucessfully downloaded previously.", EVVOVANTools.ErrorLevel.normal);

                    return true;
                }
            }


            Dictionary<String, String> post = new Dictionary<string, string>();
            post.Add("action", "getVersionFile");
            post.Add("version", version.ToString());
            post.Add("file", file);

            String response = Network.post(Config.get("Application", "updateUrl", ""), post);
            // The reply is Base64 text of a compressed body; a malformed reply throws, and
            // downloadEVVOVANUpdate catches that and reports failure.
            byte[] converted = Convert.FromBase64String(response);
            byte[] inflated = uncompressGZ(converted);
            // CHECK THAT MD5 is the same
            String tmd5 = EVVOVANTools.MD5.getMD5Hash(inflated);

            // Nothing is written when the hashes differ, so an existing file of that name stays as
            // it was.
            if (md5 != tmd5)
            {
                EVVOVANTools.Debug.writeLine("File '" + file + "' downloaded with bad MD5.", EVVOVANTools.ErrorLevel.minor);
                return false;
            }

            try
            {
                this.checkVersionDirectory(version);

                // FileMode.Create truncates any existing file of the same name before writing.
                using (BinaryWriter bw = new BinaryWriter(new FileStream(filename, FileMode.Create)))
                {
                    bw.Write(inflated);
                }
            }
            catch(Exception e)
            {
                EVVOVANTools.Debug.writeLine("File '" + file + "' failed being written", EVVOVANTools.ErrorLevel.emergency, e);
                return false;
            }

            
            
            EVVOVANTools.Debug.writeLine("File '" + file + "' has been sucessfully downloaded", EVVOVANTools.ErrorLevel.normal);

            return true;
        }

        protected bool downloadEVVOVANUpdate(double version)
        {
            bool state = true;
            try {
                // FIRST LETS GET THE DETAILS OF THE VERSION
                EVVOVANTools.Debug.writeLine("Getting list of files to download", EVVOVANTools.ErrorLevel.normal);

                Dictionary<String, String> post = new Dictionary<string, string>();
                post.Add("action", "getVersionFiles");
                post.Add("version", version.ToString());

                String response = Network.post(Config.get("Application", "updateUrl", ""), post);

                // Each non-empty line has the form file|md5; a line without | makes fileSet[1]
                // throw, which fails the whole download through the catch.
                List<String> lines = response.Split(new String[] { "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList<String>();
                foreach (String line in lines)
                {
                    List<String> fileSet = line.Split(new Char[] { '|' }).ToList<String>();
                    // &= keeps fetching the remaining files after a failure, but the overall
                    // result stays false.
                    state &= downloadFile(version, fileSet[0], fileSet[1]);
                }
            }
            catch (Exception ex)
            {
                EVVOVANTools.Debug.writeLine("Error while downloading update", EVVOVANTools.ErrorLevel.emergency, ex);
                return false;
            }
            
            return state;
        }

        protected bool swapEVVOVANVersion(double version)
        {
            // Replaces the file's contents with just the new number, which getVersion reads from
            // the first line.
            System.IO.File.WriteAllText(this.getVersionFileWithPath(), version.ToString());

            return true;
        }


        protected void processUpdate()
        {
            try
            {
                do
                {
                    try
                    {
                        // lets get config file
                        EVVOVANTools.Config.read();

                        // currentVersion holds the server's latest version; version holds the
                        // installed one read from the file.
                        double currentVersion = this.getLatestVersion();
                        double version = this.getVersion();

                        EVVOVANTools.Debug.writeLine("Update Version Check (Current,Latest): '" + version.ToString() + "'  '" + currentVersion.ToString() + "'", EVVOVANTools.ErrorLevel.normal);
                        if (currentVersion > version)
                        {
                            EVVOVANTools.Debug.writeLine("Beginning Update", EVVOVANTools.ErrorLevel.normal);

                            bool downloaded = this.downloadEVVOVANUpdate(currentVersion);

                            // The version file changes only between stopping and restarting the
                            // launcher's process, and only after every file has downloaded.
                            if (downloaded)
                            {
                                // AFTER WE HAVE DONE THIS WE NEED TO RESTART THE PROCESS

                                if (launcher != null)
                                {
                                    launcher.stopProcess();
                                }

                                this.swapEVVOVANVersion(currentVersion);

                                if (launcher != null)
                                {
                                    launcher.startProcess(true);
                                }
                            }
                        }
                        this.hasRunOneCycle = true;
                    }
                    catch (Exception ex)
                    {
                        // One failed cycle is logged and the next one tries again.
                        EVVOVANTools.Debug.writeLine("Update cycle has failed", EVVOVANTools.ErrorLevel.emergency, ex);
                    }

                    // Read every cycle from Update/sleepInterval, defaulting to 30000 ms.
                    int sleepInterval = EVVOVANTools.Config.get("Update", "sleepInterval", this.sleepInterval);
                    System.Threading.Thread.Sleep(sleepInterval);

                } while (this.isActive == true);
        
            }catch(Exception ex) {
                // Reached only by an exception thrown outside the inner try, which ends the update
                // loop.
                EVVOVANTools.Debug.writeLine("Update process has failed", EVVOVANTools.ErrorLevel.emergency, ex);
            }
        }

    }
}
