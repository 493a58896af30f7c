/*
 * Reads ini files into per-section key maps. Config is a static front for one ConfigInstance named
 * after the entry assembly. That instance is created when Config is first used but stays empty
 * until read() is called, so every get before the first read returns its default. read() reparses
 * only when the text differs from the last text read or written. Typed getters fall back to the
 * default when a key is missing or its text does not parse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace EVVOVANTools
{
    /// <summary>
    /// The entry assembly's own ini file, &lt;entry assembly name&gt;.ini in its folder.
    /// </summary>
    public class Config
    {
        private static ConfigInstance instance = new ConfigInstance(Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location));

        /// <summary>
        /// The folder of the entry assembly, ending in a separator.
        /// </summary>
        public static String path()
        {
            // Callers append file names straight onto this, as ConfigInstance and Mutex do.
            return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Reads the file again; true when it changed since the last read.
        /// </summary>
        public static bool read()
        {
            return instance.read();
        }

        public static bool has(String domain, String key)
        {
            return instance.has(domain, key);
        }

        public static String get(String domain, String key, String defaultValue)
        {
            return instance.get(domain, key, defaultValue);
        }

        public static int get(String domain, String key, int defaultValue)
        {
            return instance.get(domain, key, defaultValue);
        }

        public static bool get(String domain, String key, bool defaultValue)
        {
            return instance.get(domain, key, defaultValue);
        }

        public static Dictionary<String, String> getDomainKeysStartingWith(String domain, String prefix)
        {
            return instance.getDomainKeysStartingWith(domain, prefix);
        }

        public static String getVersion()
        {
            return Assembly.GetEntryAssembly().GetName().Version.ToString();
        }
    }

    /// <summary>
    /// An ini file, &lt;name&gt;.ini in the entry assembly's folder: [Domain] sections of key=value lines.
    /// </summary>
    public class ConfigInstance
    {
        protected String filename;
        protected String lastContent = "";
        protected Dictionary<String, Dictionary<String, String>> domains = new Dictionary<String, Dictionary<String, String>>();

        public ConfigInstance(String name)
        {
            this.filename = Config.path() + name + ".ini";
        }

        public bool exists()
        {
            return File.Exists(this.filename);
        }

        public bool read()
        {
            // A missing file reads as empty text. On the first read this equals the initial
            // lastContent, so read returns false and the maps stay empty; once a file has existed,
            // deleting it clears all settings.
            String content = this.exists() ? File.ReadAllText(this.filename) : "";
            if (content == this.lastContent)
            {
                return false;
            }
            this.lastContent = content;
            // The maps are rebuilt from scratch, so keys removed from the file disappear.
            this.domains = new Dictionary<String, Dictionary<String, String>>();

            // Keys that come before any section header go into the domain "".
            String domain = "";
            foreach (String rawLine in content.Split('\n'))
            {
                // Trim also drops the '\r' of Windows line ends, which splitting on '\n' leaves
                // behind.
                String line = rawLine.Trim();
                // A bracketed line is always a section, even if it contains '='. Lines without '='
                // are ignored, and so are lines starting with ';'.
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    domain = line.Substring(1, line.Length - 2).Trim();
                }
                else if (line.Contains("=") && !line.StartsWith(";"))
                {
                    // The line is split at the first '=', so "a = b=c" gives key "a" and value
                    // "b=c". A later line with the same key overwrites the earlier one.
                    int split = line.IndexOf('=');
                    this.set(domain, line.Substring(0, split).Trim(), line.Substring(split + 1).Trim());
                }
            }
            return true;
        }

        public void write()
        {
            List<String> lines = new List<String>();
            foreach (String domain in this.domains.Keys)
            {
                lines.Add("[" + domain + "]");
                foreach (KeyValuePair<String, String> pair in this.domains[domain])
                {
                    lines.Add(pair.Key + "=" + pair.Value);
                }
                lines.Add("");
            }
            // Storing what was written makes the next read() return false unless the file has
            // changed since.
            this.lastContent = String.Join(Environment.NewLine, lines.ToArray());
            File.WriteAllText(this.filename, this.lastContent);
        }

        public bool has(String domain, String key)
        {
            // Lookups are case-sensitive for both domain and key.
            return this.domains.ContainsKey(domain) && this.domains[domain].ContainsKey(key);
        }

        public void set(String domain, String key, String value)
        {
            if (!this.domains.ContainsKey(domain))
            {
                this.domains[domain] = new Dictionary<String, String>();
            }
            this.domains[domain][key] = value;
        }

        public String get(String domain, String key, String defaultValue)
        {
            return this.has(domain, key) ? this.domains[domain][key] : defaultValue;
        }

        public int get(String domain, String key, int defaultValue)
        {
            int value;
            // A missing key yields "", which fails TryParse and so returns the default; "12a" does
            // the same.
            return Int32.TryParse(this.get(domain, key, ""), out value) ? value : defaultValue;
        }

        public bool get(String domain, String key, bool defaultValue)
        {
            String value = this.get(domain, key, "").ToLowerInvariant();
            // Case is ignored: "Yes" gives true, while "Off" gives the default.
            if (value == "true" || value == "1" || value == "yes") return true;
            if (value == "false" || value == "0" || value == "no") return false;
            return defaultValue;
        }

        public Dictionary<String, String> getDomainKeysStartingWith(String domain, String prefix)
        {
            // A new dictionary is built on each call, so changing it leaves the settings
            // untouched. An empty prefix copies the whole domain.
            Dictionary<String, String> keys = new Dictionary<String, String>();
            if (this.domains.ContainsKey(domain))
            {
                foreach (KeyValuePair<String, String> pair in this.domains[domain])
                {
                    if (pair.Key.StartsWith(prefix)) keys.Add(pair.Key, pair.Value);
                }
            }
            return keys;
        }
    }
}
