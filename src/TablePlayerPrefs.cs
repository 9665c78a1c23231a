using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Dordevo
{
    /// <summary>
    /// Prefs kept in a file of their own for one table, inside persistentDataPath. Each instance
    /// reads the file when made, so what is flushed is what the next instance sees. Values are
    /// kept as bytes, one "key TAB base64" line each.
    /// </summary>
    public class TablePlayerPrefs
    {
        private readonly string tableName;
        private readonly Dictionary<string, byte[]> values = new Dictionary<string, byte[]>();

        public TablePlayerPrefs(string table)
        {
            tableName = table;
            if (File.Exists(FilePath))
            {
                foreach (string line in File.ReadAllLines(FilePath))
                {
                    int tab = line.IndexOf('\t');
                    if (tab > 0)
                    {
                        values[line.Substring(0, tab)] = Convert.FromBase64String(line.Substring(tab + 1));
                    }
                }
            }
        }

        /// <summary>
        /// The bare file name of the table inside persistentDataPath.
        /// </summary>
        public string SecureFileName
        {
            get { return GenBaseFileName(tableName, true); }
        }

        private string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, SecureFileName); }
        }

        public static string GenBaseFileName(string table, bool secure)
        {
            return "tpp_" + table + (secure ? "_secure" : "") + ".txt";
        }

        public bool HasKey(string key)
        {
            return values.ContainsKey(key);
        }

        public string GetString(string key)
        {
            byte[] value;
            return values.TryGetValue(key, out value) ? Encoding.UTF8.GetString(value) : string.Empty;
        }

        public void SetString(string key, string value)
        {
            values[key] = Encoding.UTF8.GetBytes(value ?? string.Empty);
        }

        public byte[] GetByteArray(string key)
        {
            byte[] value;
            return values.TryGetValue(key, out value) ? value : null;
        }

        public void SetByteArray(string key, byte[] value)
        {
            values[key] = value ?? new byte[0];
        }

        public void DeleteKey(string key)
        {
            values.Remove(key);
        }

        public void DeleteAll()
        {
            values.Clear();
        }

        public void Flush()
        {
            var text = new StringBuilder();
            foreach (KeyValuePair<string, byte[]> pair in values)
            {
                text.Append(pair.Key).Append('\t').Append(Convert.ToBase64String(pair.Value)).Append('\n');
            }
            File.WriteAllText(FilePath, text.ToString());
        }
    }
}
