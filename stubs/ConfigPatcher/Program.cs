// Stand-in for ConfigPatcher.exe, the maker's program that the runner starts on "patch" and that
// isn't part of this project: it only leaves a line in ConfigPatcher.log beside it saying it ran,
// with its arguments.
using System;
using System.IO;
using System.Reflection;

namespace ConfigPatcher
{
    class Program
    {
        static void Main(string[] args)
        {
            string line = DateTime.Now.ToString("dd/MM/yy HH:mm:ss") + " ConfigPatcher ran " + String.Join(" ", args);
            File.AppendAllText(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "ConfigPatcher.log"), line + Environment.NewLine);
            Console.WriteLine(line);
        }
    }
}
