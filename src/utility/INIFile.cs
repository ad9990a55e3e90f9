/*
 * Reads and writes key=value pairs in an INI-style text file by scanning its lines, with no
 * caching: each ReadValue rereads the file and each WriteValue rewrites all of it. Section and key
 * names match case-insensitively after trimming. Lines before the first section header belong to
 * no section and never match. The static helpers classify a trimmed line as a section header or a
 * key line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RFLauncher.utility
{
    class INIFile
    {
        private readonly string path;

        public INIFile(string path)
        {
            this.path = path;
        }

        public string ReadValue(string section, string key)
        {
            if (!File.Exists(path))
                return "";

            string current = null;
            foreach (var line in File.ReadAllLines(path))
            {
                var s = line.Trim();
                // The first matching key wins, and the value is everything after the first '=',
                // trimmed, so "Language = English" yields "English". A missing file, section or
                // key gives "".
                if (IsSection(s))
                    current = SectionName(s);
                else if (Same(current, section) && Same(KeyName(s), key))
                    return s.Substring(s.IndexOf('=') + 1).Trim();
            }

            return "";
        }

        public void WriteValue(string section, string key, string value)
        {
            var lines = File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();
            string current = null;
            // insertAt ends up just past the last non-blank line of the target section, or just
            // past its header, so a new key lands before any blank lines that separate it from the
            // next section.
            int insertAt = -1;

            for (int i = 0; i < lines.Count; i++)
            {
                var s = lines[i].Trim();
                if (IsSection(s))
                {
                    current = SectionName(s);
                    if (Same(current, section))
                        insertAt = i + 1;
                }
                else if (Same(current, section))
                {
                    if (Same(KeyName(s), key))
                    {
                        // An existing key is replaced in place as key=value, using the caller's
                        // spelling of the key and dropping any original spacing around '='.
                        lines[i] = key + "=" + value;
                        File.WriteAllLines(path, lines);
                        return;
                    }

                    if (s.Length > 0)
                        insertAt = i + 1;
                }
            }

            // No header for the section was found, so one is appended at the end of the file and
            // the key goes on the line after it.
            if (insertAt < 0)
            {
                lines.Add("[" + section + "]");
                insertAt = lines.Count;
            }

            lines.Insert(insertAt, key + "=" + value);
            File.WriteAllLines(path, lines);
        }

        private static bool IsSection(string line)
        {
            return line.StartsWith("[") && line.EndsWith("]");
        }

        private static string SectionName(string line)
        {
            return line.Substring(1, line.Length - 2).Trim();
        }

        private static string KeyName(string line)
        {
            int index = line.IndexOf('=');
            return index < 0 ? null : line.Substring(0, index).Trim();
        }

        private static bool Same(string a, string b)
        {
            // A null first name never matches, which covers both "no section yet" and a line
            // without '='.
            return a != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
