using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;

/// <summary>
/// Saved car designs: a List&lt;SerializedCar&gt; written with BinarySerializer, as Base64 text or as
/// bytes, the bytes gzip-compressed where the name says so.
/// </summary>
public static class BlockStore
{
    public static List<SerializedCar> DeserializeFromBinary(string base64)
    {
        return (List<SerializedCar>)BinarySerializer.DeserializeFromBase64String(base64);
    }

    public static List<SerializedCar> DeserializeFromByteArray(byte[] bytes)
    {
        return (List<SerializedCar>)BinarySerializer.Deserialize(bytes);
    }

    public static List<SerializedCar> DeserializeWithDecomporessionFromByteArray(byte[] bytes)
    {
        using (var input = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
        using (var output = new MemoryStream())
        {
            input.CopyTo(output);
            return DeserializeFromByteArray(output.ToArray());
        }
    }

    public static byte[] SerializeWithCompressionToByteArray(List<SerializedCar> list)
    {
        byte[] bytes = BinarySerializer.Serialize(list);
        using (var output = new MemoryStream())
        {
            using (var gzip = new GZipStream(output, CompressionMode.Compress))
            {
                gzip.Write(bytes, 0, bytes.Length);
            }
            return output.ToArray();
        }
    }

    public static List<SerializedCar> LoadBinaryFromTextAsset(TextAsset asset)
    {
        return DeserializeFromBinary(asset.text);
    }

    public static List<SerializedCar> LoadByteArrayFromTextAsset(TextAsset asset)
    {
        return DeserializeWithDecomporessionFromByteArray(asset.bytes);
    }

    public static void WriteByteArrayToFile(string path, byte[] bytes)
    {
        File.WriteAllBytes(path, bytes);
    }

    public static byte[] ReadByteArrayFromFile(string path)
    {
        return File.ReadAllBytes(path);
    }
}
