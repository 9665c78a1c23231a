// Replacement for the PreviewLabs PlayerPrefs plug-in (with the guid members this game's copy
// has): the saved state as one file in Application.persistentDataPath, AES-encrypted with a key
// made from the device guid when encryption is on. The guid lives in a file of its own beside it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace PreviewLabs
{
    public static class PlayerPrefs
    {
        /// <summary>Bare name of the saved-state file inside persistentDataPath.</summary>
        public const string SecureFileName = "pp_dordevo_2.txt";
        const string GuidFileName = "pp_dordevo_guid.txt";
        static readonly byte[] Magic = Encoding.ASCII.GetBytes("PLE1");
        const string Header = "PLP1";

        static Dictionary<string, object> values;
        static string loadedFrom;
        static bool encrypt;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, SecureFileName); } }
        static string GuidPath { get { return Path.Combine(Application.persistentDataPath, GuidFileName); } }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null || loadedFrom != Application.persistentDataPath) Init();
                return values;
            }
        }

        public static void EnableEncryption(bool enabled) { encrypt = enabled; }

        /// <summary>Reloads the saved state from disk.</summary>
        public static void Init()
        {
            loadedFrom = Application.persistentDataPath;
            values = new Dictionary<string, object>();
            if (File.Exists(FilePath) && !TryRead(GetGuid(), File.ReadAllBytes(FilePath), values))
                Debug.LogError("PlayerPrefs: the saved file could not be read");
        }

        public static void Flush()
        {
            var text = new StringBuilder(Header + "\n");
            foreach (var pair in Values)
            {
                var code = pair.Value is int ? "i" : pair.Value is long ? "l" : pair.Value is bool ? "b" : "s";
                text.Append(Escape(pair.Key)).Append('\t').Append(code).Append('\t')
                    .Append(Escape(Convert.ToString(pair.Value, CultureInfo.InvariantCulture))).Append('\n');
            }
            var bytes = Encoding.UTF8.GetBytes(text.ToString());
            File.WriteAllBytes(FilePath, encrypt ? Encrypt(GetGuid(), bytes) : bytes);
        }

        public static string GetGuid()
        {
            if (!File.Exists(GuidPath)) File.WriteAllText(GuidPath, Guid.NewGuid().ToString());
            return File.ReadAllText(GuidPath).Trim();
        }

        public static void SetGuid(string guid) { File.WriteAllText(GuidPath, guid); }

        /// <summary>Whether a saved-state file opens with the given guid.</summary>
        public static bool CanDecrypt(string guid, byte[] file)
        {
            return TryRead(guid, file, new Dictionary<string, object>());
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void DeleteAll() { Values.Clear(); }

        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
        public static void SetString(string key, string value) { Values[key] = value; }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static void SetInt(string key, int value) { Values[key] = value; }
        public static long GetLong(string key) { return GetLong(key, 0); }
        public static long GetLong(string key, long defaultValue) { return Get(key, defaultValue); }
        public static void SetLong(string key, long value) { Values[key] = value; }
        public static bool GetBool(string key) { return GetBool(key, false); }
        public static bool GetBool(string key, bool defaultValue) { return Get(key, defaultValue); }
        public static void SetBool(string key, bool value) { Values[key] = value; }

        static T Get<T>(string key, T defaultValue)
        {
            // A stored value of another type gives the default here; PreviewLabs casts the stored
            // value, so a mismatch throws.
            return Values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;
        }

        static bool TryRead(string guid, byte[] file, Dictionary<string, object> into)
        {
            byte[] plain = file;
            if (file.Length >= Magic.Length && file.Take(Magic.Length).SequenceEqual(Magic))
            {
                try { plain = Decrypt(guid, file); }
                catch (CryptographicException) { return false; }
            }
            else if (encrypt) return false;
            var lines = Encoding.UTF8.GetString(plain).Split('\n');
            if (lines[0] != Header) return false;
            foreach (var line in lines.Skip(1).Where(l => l.Length > 0))
            {
                var f = line.Split('\t');
                var v = Unescape(f[2]);
                into[Unescape(f[0])] = f[1] == "i" ? int.Parse(v, CultureInfo.InvariantCulture)
                    : f[1] == "l" ? long.Parse(v, CultureInfo.InvariantCulture)
                    : f[1] == "b" ? (object)bool.Parse(v) : v;
            }
            return true;
        }

        static byte[] Key(string guid) { return SHA256.HashData(Encoding.UTF8.GetBytes(guid)); }

        static byte[] Encrypt(string guid, byte[] plain)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Key(guid);
                aes.GenerateIV();
                return Magic.Concat(aes.IV).Concat(aes.EncryptCbc(plain, aes.IV)).ToArray();
            }
        }

        static byte[] Decrypt(string guid, byte[] file)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Key(guid);
                var iv = file.Skip(Magic.Length).Take(16).ToArray();
                return aes.DecryptCbc(file.Skip(Magic.Length + 16).ToArray(), iv);
            }
        }

        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n"); }

        static string Unescape(string s)
        {
            var b = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length) { i++; b.Append(s[i] == 't' ? '\t' : s[i] == 'n' ? '\n' : s[i]); }
                else b.Append(s[i]);
            }
            return b.ToString();
        }
    }
}
