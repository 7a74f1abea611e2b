/*
 * Loads a simple INI file into memory when constructed and rewrites the whole file after every
 * Write. Sections map to case-sensitive key/value dictionaries, and Read returns null for any
 * missing section or key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraCharts;
using System.Data.Entity;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Helpers;
using WelroRex.Forms.Base;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;

namespace WelroRex
{
    public class IniFile
    {
        private readonly string filePath;
        private readonly Dictionary<string, Dictionary<string, string>> data;

        public IniFile(string path)
        {
            filePath = path;
            data = new Dictionary<string, Dictionary<string, string>>();
            Load();
        }

        private void Load()
        {
            // A missing file leaves the data empty, and the first Write then creates it.
            if (!File.Exists(filePath)) return;

            var lines = File.ReadAllLines(filePath);
            string currentSection = null;

            foreach (var rawLine in lines)
            {
                var line = rawLine.Trim();
                // Blank lines and lines starting with ";" are skipped and not kept, so Save drops
                // them.
                if (string.IsNullOrWhiteSpace(line) || line.StartsWith(";")) continue;

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    currentSection = line.Substring(1, line.Length - 2);
                    // A repeated section header replaces that section's earlier keys with a new,
                    // empty dictionary.
                    data[currentSection] = new Dictionary<string, string>();
                    continue;
                }

                // Key lines that come before any section header are ignored.
                if (currentSection != null)
                {
                    // Splitting into at most two parts keeps any later "=" in the value: "conn =
                    // a=b" gives key "conn" and value "a=b". Lines without "=" are skipped, and a
                    // later duplicate key overwrites the earlier one.
                    var parts = line.Split(new[] { '=' }, 2);
                    if (parts.Length == 2)
                    {
                        var key = parts[0].Trim();
                        var value = parts[1].Trim();
                        data[currentSection][key] = value;
                    }
                }
            }
        }

        public string Read(string section, string key)
        {
            if (data.ContainsKey(section) && data[section].ContainsKey(key))
                return data[section][key];
            return null;
        }

        public void Write(string section, string key, string value)
        {
            if (!data.ContainsKey(section))
                data[section] = new Dictionary<string, string>();
            data[section][key] = value;
            // Every Write saves the full file immediately.
            Save();
        }

        private void Save()
        {
            var sb = new StringBuilder();
            foreach (var sectionPair in data)
            {
                sb.AppendLine("[" + sectionPair.Key + "]");
                foreach (var kvp in sectionPair.Value)
                {
                    // Written as "key = value". Load trims both sides, so the pair reads back
                    // unchanged.
                    sb.AppendLine(kvp.Key + " = " + kvp.Value);
                }
            }
            File.WriteAllText(filePath, sb.ToString());
        }
    }
}
