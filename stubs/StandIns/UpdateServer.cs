// Stand-in for the update server: serves the versions in a folder, one subfolder a version
// (VERSIONS_FOLDER/1/ServiceRunner.exe ...). Every answer is computed from those files.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace StandIns
{
    class UpdateServer
    {
        protected string root;

        public UpdateServer(string root)
        {
            this.root = Path.GetFullPath(root);
        }

        public string answer(NameValueCollection form)
        {
            Console.WriteLine("Update request '" + form["action"] + "' " + form["version"] + " " + form["file"]);
            string versionFolder = Path.Combine(root, form["version"] ?? "") + Path.DirectorySeparatorChar;
            switch (form["action"])
            {
                case "getLatestVersion":
                    double latest = 0;
                    foreach (DirectoryInfo directory in new DirectoryInfo(root).GetDirectories())
                    {
                        double version;
                        if (Double.TryParse(directory.Name, out version) && version > latest) latest = version;
                    }
                    return latest.ToString();
                case "getVersionFiles":
                    List<string> lines = new List<string>();
                    foreach (string file in Directory.GetFiles(versionFolder))
                        lines.Add(file.Substring(versionFolder.Length) + "|" + EVVOVANTools.MD5.getMD5HashOfFile(file));
                    return String.Join("\n", lines.ToArray());
                case "getVersionFile":
                    string path = Path.GetFullPath(Path.Combine(versionFolder, form["file"]));
                    if (!path.StartsWith(versionFolder)) throw new ArgumentException("File outside the version folder");
                    MemoryStream compressed = new MemoryStream();
                    using (GZipStream zip = new GZipStream(compressed, CompressionMode.Compress))
                    {
                        byte[] data = File.ReadAllBytes(path);
                        zip.Write(data, 0, data.Length);
                    }
                    // The client puts the first eight bytes of the gzip header back itself.
                    return Convert.ToBase64String(compressed.ToArray().Skip(8).ToArray());
                default:
                    throw new ArgumentException("Unknown action");
            }
        }
    }
}
