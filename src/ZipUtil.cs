using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;

/// <summary>
/// Zips save files of the data folder, and unzips them keyed by bare file name.
/// </summary>
public static class ZipUtil
{
    /// <summary>
    /// Names are bare file names inside persistentDataPath; missing files are left out.
    /// </summary>
    public static byte[] ZipFromFiles(List<string> fileNames)
    {
        using (var output = new MemoryStream())
        {
            using (var zip = new ZipArchive(output, ZipArchiveMode.Create, true))
            {
                foreach (string fileName in fileNames)
                {
                    string path = Path.Combine(Application.persistentDataPath, fileName);
                    if (File.Exists(path))
                    {
                        zip.CreateEntryFromFile(path, Path.GetFileName(fileName));
                    }
                }
            }
            return output.ToArray();
        }
    }

    public static Dictionary<string, byte[]> UnzipFromBytes(byte[] bytes)
    {
        var contents = new Dictionary<string, byte[]>();
        using (var zip = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read))
        {
            foreach (ZipArchiveEntry entry in zip.Entries)
            {
                using (var input = entry.Open())
                using (var output = new MemoryStream())
                {
                    input.CopyTo(output);
                    contents[entry.Name] = output.ToArray();
                }
            }
        }
        return contents;
    }
}
