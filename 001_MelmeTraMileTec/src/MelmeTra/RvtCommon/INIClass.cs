/*
 * Reads and writes single values in an INI text file, rereading the whole file as UTF-8 on every
 * call and, for writes, rewriting all of it. Section and key names match without regard to case or
 * surrounding spaces. Lines before any section header or without '=' are never matched as keys.
 */
namespace MelmeTra.RvtCommon
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Reads and writes one INI file ("[section]" lines, then "key=value" lines). The path is used
    /// as given, so a bare file name lies in the working folder.
    /// </summary>
    public class INIClass
    {
        public string inipath;

        public INIClass(string INIPath)
        {
            this.inipath = INIPath;
        }

        /// <summary>
        /// Gives "" when the file, the section or the key is missing.
        /// </summary>
        public string IniReadValue(string Section, string Key)
        {
            if (!File.Exists(this.inipath))
            {
                return "";
            }
            string section = "";
            foreach (string line in File.ReadAllLines(this.inipath, Encoding.UTF8))
            {
                string text = line.Trim();
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    // Every later line belongs to this section until the next header.
                    section = text.Substring(1, text.Length - 2).Trim();
                }
                else if (text.Contains("=") && string.Equals(section, Section, StringComparison.OrdinalIgnoreCase))
                {
                    // The key ends at the first '=', so "a=b=c" gives key "a" and value "b=c".
                    int i = text.IndexOf('=');
                    if (string.Equals(text.Substring(0, i).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                    {
                        // The first match wins; later duplicates of the key are never read.
                        return text.Substring(i + 1).Trim();
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Replaces the key's value, or adds the key (and its section) when missing.
        /// </summary>
        public void IniWriteValue(string Section, string Key, string Value)
        {
            List<string> lines = File.Exists(this.inipath) ? new List<string>(File.ReadAllLines(this.inipath, Encoding.UTF8)) : new List<string>();
            string section = "";
            int sectionEnd = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string text = lines[i].Trim();
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    section = text.Substring(1, text.Length - 2).Trim();
                }
                else if (string.Equals(section, Section, StringComparison.OrdinalIgnoreCase) && text.Contains("=")
                    && string.Equals(text.Substring(0, text.IndexOf('=')).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                {
                    // The line is rebuilt from the caller's Key, so the stored key takes its
                    // casing and loses its old spacing.
                    lines[i] = Key + "=" + Value;
                    File.WriteAllLines(this.inipath, lines.ToArray(), Encoding.UTF8);
                    return;
                }
                // Tracks the section's last non-blank line, the header included: for "[A]", "x=1",
                // "", "[B]" it ends at 1, so a new key is inserted at 2, before the blank line.
                if (string.Equals(section, Section, StringComparison.OrdinalIgnoreCase) && text != "")
                {
                    sectionEnd = i;
                }
            }
            // With no such section, its header goes at the end of the file and the key just after
            // it.
            if (sectionEnd < 0)
            {
                lines.Add("[" + Section + "]");
                sectionEnd = lines.Count - 1;
            }
            lines.Insert(sectionEnd + 1, Key + "=" + Value);
            File.WriteAllLines(this.inipath, lines.ToArray(), Encoding.UTF8);
        }
    }
}
