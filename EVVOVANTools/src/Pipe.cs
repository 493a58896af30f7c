using System;
using System.IO;
using System.Text;
using System.Threading;

namespace EVVOVANTools
{
    /// <summary>
    /// A pipe kept as a file: write adds a line, read takes and removes the first line.
    /// </summary>
    public class Pipe
    {
        protected String filename;

        public Pipe(String filename)
        {
            this.filename = filename;
        }

        /// <summary>
        /// Opens the file for this process alone, waiting while another process holds it. The lock on
        /// its first byte keeps other processes out where the share mode alone does not (Mono).
        /// </summary>
        protected FileStream open()
        {
            for (int attempt = 0; ; attempt++)
            {
                FileStream stream = null;
                try
                {
                    stream = new FileStream(this.filename, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                    stream.Lock(0, 1);
                    return stream;
                }
                catch (IOException)
                {
                    if (stream != null) stream.Dispose();
                    if (attempt > 100) throw;
                    Thread.Sleep(20);
                }
            }
        }

        public void write(String line)
        {
            using (FileStream stream = this.open())
            {
                stream.Seek(0, SeekOrigin.End);
                byte[] data = Encoding.UTF8.GetBytes(line + "\n");
                stream.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// The first line, removed from the file; "" when there is none.
        /// </summary>
        public String read()
        {
            if (!File.Exists(this.filename)) return "";
            using (FileStream stream = this.open())
            {
                String content = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
                int end = content.IndexOf('\n');
                if (end < 0) return "";
                byte[] rest = Encoding.UTF8.GetBytes(content.Substring(end + 1));
                stream.SetLength(0);
                stream.Write(rest, 0, rest.Length);
                return content.Substring(0, end).Trim();
            }
        }

        public void delete()
        {
            File.Delete(this.filename);
        }
    }
}
