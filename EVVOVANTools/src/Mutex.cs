/*
 * Opening the lock file with CreateNew is the check itself, because it fails when the file already
 * exists. A file left by a process that has ended is deleted and the creation is tried once more.
 * release deletes the file only in the instance that created it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace EVVOVANTools
{
    /// <summary>
    /// One running instance per program: a lock file beside the entry assembly holding the owner's
    /// process id. A file whose process has ended is taken over.
    /// </summary>
    public class Mutex
    {
        protected String filename = Config.path() + Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location) + ".lock";
        protected bool owner = false;

        public bool singleProgramOwnershipCheck()
        {
            // Two attempts: if the first finds a file whose process has ended, that file is
            // deleted and the second attempt creates a fresh one.
            for (int attempt = 0; attempt < 2; attempt++)
            {
                try
                {
                    using (StreamWriter writer = new StreamWriter(new FileStream(this.filename, FileMode.CreateNew)))
                    {
                        writer.Write(Process.GetCurrentProcess().Id);
                    }
                    this.owner = true;
                    return true;
                }
                catch (IOException)
                {
                    // A live owner ends the loop. A second failed attempt also falls through to
                    // the message below.
                    if (ownerIsRunning()) break;
                    File.Delete(this.filename);
                }
            }
            Debug.writeLine("Another instance of this program is running.", ErrorLevel.high);
            return false;
        }

        protected bool ownerIsRunning()
        {
            try
            {
                // Unreadable text, or a process id that no longer exists, throws here. That counts
                // as not running, so the file is taken over.
                Process process = Process.GetProcessById(Int32.Parse(File.ReadAllText(this.filename).Trim()));
                return !process.HasExited;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void release()
        {
            if (this.owner) File.Delete(this.filename);
            this.owner = false;
        }
    }
}
