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
    /// <summary>
    /// Puts a copy of each saved block's prefab under parent, in its place and colour. Ids the
    /// catalogue lacks are left out.
    /// </summary>
    public static List<Transform> MakeObject(List<SerializedCar> list, Transform parent, BlockSet blockSet)
    {
        var made = new List<Transform>();
        foreach (SerializedCar item in list)
        {
            Block prefab = blockSet.GetOneById(item.id);
            if (prefab == null)
            {
                continue;
            }
            Transform block = Object.Instantiate(prefab.transform);
            block.SetParent(parent, false);
            block.localPosition = item.p;
            block.localRotation = item.q;
            BlockHelper.SetColor(block, item.c);
            made.Add(block);
        }
        return made;
    }

    /// <summary>
    /// The blocks under parent as a design: id, place, rotation and colour.
    /// </summary>
    public static List<SerializedCar> Serialize(Transform parent)
    {
        var list = new List<SerializedCar>();
        foreach (Transform child in parent)
        {
            Block block = child.GetComponent<Block>();
            if (block != null)
            {
                list.Add(new SerializedCar { id = block.id, p = child.localPosition, q = child.localRotation, c = block.color });
            }
        }
        return list;
    }

    public static List<Block> GetAllBlockPrefabs()
    {
        return BlockSet.Instance.GetAll();
    }

    /// <summary>
    /// Null when the catalogue has no block of that id.
    /// </summary>
    public static Block GetOneBlockPrefabById(int id)
    {
        return BlockSet.Instance.GetOneById(id);
    }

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
