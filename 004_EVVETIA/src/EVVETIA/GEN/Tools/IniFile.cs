using System;
using System.IO;

namespace EVVETIA.GEN.Tools
{
    /// <summary>
    /// Reads the values of an ini file ([Section] lines, then Key=Value lines); section and key
    /// names match without regard to case, as the Windows profile calls do.
    /// </summary>
    public class IniFile
    {
        private readonly string path;

        public IniFile(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// The value of key in section, or defaultValue when the file, the section or the key is missing.
        /// </summary>
        public string ReadValue(string section, string key, string defaultValue)
        {
            if (!File.Exists(path))
                return defaultValue;

            string current = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    current = line.Substring(1, line.Length - 2).Trim();
                else if (string.Equals(current, section, StringComparison.OrdinalIgnoreCase))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                        return line.Substring(eq + 1).Trim();
                }
            }
            return defaultValue;
        }
    }
}
