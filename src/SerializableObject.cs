/*
 * Converts objects to and from bytes or Base64 text with .NET's BinaryFormatter, logging and
 * returning null when the formatter call throws. Each call builds a fresh formatter with
 * surrogates for Unity's Vector2, Vector3, Quaternion and Color, so those values are written as
 * named float fields, and with a VersionSerializationBinder for type lookup. The Base64 methods
 * wrap the byte methods, and data must be read with the same surrogate keys it was written with.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;



public class BinarySerializer
{
    public static byte[] Serialize(object serializableObject)
    {
        // Set before each call so that Mono's formatter uses its reflection-based serializer
        // instead of generating code at runtime.
        System.Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");

        try
        {
            MemoryStream memStream = new MemoryStream();
            IFormatter brFormatter = CreateBinaryFormatter();

            brFormatter.Serialize(memStream, serializableObject);
            return memStream.ToArray();
        }
        catch(Exception ex)
        {
            // The exception is logged and swallowed, so callers get null instead of an exception.
            UnityEngine.Debug.LogError(ex + "Exception caught in encoding");
        }

        return null;
    }

    public static string SerializeToBase64String(object serializableObject)
    {
        var serializedBinary = Serialize(serializableObject);
        return System.Convert.ToBase64String(serializedBinary);
    }

    public static object Deserialize(byte[] serializedBinary)
    {
        System.Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");

        try
        {
            MemoryStream memStream = new MemoryStream(serializedBinary);
            memStream.Position = 0;
            IFormatter brFormatter = CreateBinaryFormatter();

            return brFormatter.Deserialize(memStream);
        }
        catch(Exception ex)
        {
            UnityEngine.Debug.LogError(ex + "Exception caught in Decoding");
        }

        return null;
    }

    public static object DeserializeFromBase64String(string serializedBase64String)
    {
        // Base64 decoding happens outside the try block in Deserialize, so malformed text throws
        // FormatException to the caller instead of returning null.
        var serializedBinary = System.Convert.FromBase64String(serializedBase64String);
        return Deserialize(serializedBinary);
    }

    private static IFormatter CreateBinaryFormatter()
    {
        IFormatter formatter = new BinaryFormatter();

        SurrogateSelector surrogateSelector = new SurrogateSelector();

        // StreamingContextStates.All makes the surrogates apply in every streaming context.
        StreamingContext surrogateContext = new StreamingContext(StreamingContextStates.All);
        surrogateSelector.AddSurrogate(typeof(Vector2), surrogateContext, new Vector2Surrogate());
        surrogateSelector.AddSurrogate(typeof(Vector3), surrogateContext, new Vector3Surrogate());
        surrogateSelector.AddSurrogate(typeof(Quaternion), surrogateContext, new QuaternionSurrogate());
        surrogateSelector.AddSurrogate(typeof(Color), surrogateContext, new ColorSurrogate());
       
        formatter.SurrogateSelector = surrogateSelector;

        // The formatter consults the binder when it resolves types during deserialization.
        formatter.Binder = new VersionSerializationBinder();

        return formatter;
    }
}

/// <summary>
/// Writes a Color as four floats keyed r, g, b and a; the keys in GetObjectData and SetObjectData
/// must stay identical, or stored data cannot be read back.
/// </summary>
public sealed class ColorSurrogate : ISerializationSurrogate
{
    public void GetObjectData(System.Object obj, SerializationInfo info, StreamingContext context)
    {
        Color c = (Color)obj;

        info.AddValue("r", c.r);
        info.AddValue("g", c.g);
        info.AddValue("b", c.b);
        info.AddValue("a", c.a);
    }

    public System.Object SetObjectData(System.Object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
    {
        Color c;
        c.r = (float)info.GetValue("r", typeof(float));
        c.g = (float)info.GetValue("g", typeof(float));
        c.b = (float)info.GetValue("b", typeof(float));
        c.a = (float)info.GetValue("a", typeof(float));

        // Color is a struct, so the rebuilt value is boxed and returned; the formatter takes the
        // return value, not the obj that was passed in.
        obj = c;

        return obj;
    }
}

/// <summary>
/// Follows the same pattern as ColorSurrogate, using the keys x, y, z and w.
/// </summary>
public sealed class QuaternionSurrogate : ISerializationSurrogate
{

    public void GetObjectData(System.Object obj, SerializationInfo info, StreamingContext context)
    {

        Quaternion q = (Quaternion)obj;

        info.AddValue("x", q.x);
        info.AddValue("y", q.y);
        info.AddValue("z", q.z);
        info.AddValue("w", q.w);
    }

    public System.Object SetObjectData(System.Object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
    {
        Quaternion q;

        q.x = (float)info.GetValue("x", typeof(float));
        q.y = (float)info.GetValue("y", typeof(float));
        q.z = (float)info.GetValue("z", typeof(float));
        q.w = (float)info.GetValue("w", typeof(float));

        obj = q;

        return obj;
    }
}
