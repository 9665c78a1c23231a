/*
 * Serialization surrogate that writes a Vector2 as two floats named x and y and rebuilds it from
 * them. Both methods must use the same names.
 */
using System.Runtime.Serialization;
using UnityEngine;

public sealed class Vector2Surrogate : ISerializationSurrogate
{
    public void GetObjectData(System.Object obj, SerializationInfo info, StreamingContext context)
    {
        Vector2 v = (Vector2)obj;

        info.AddValue("x", v.x);
        info.AddValue("y", v.y);
    }

    public System.Object SetObjectData(System.Object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
    {
        Vector2 v;
        v.x = (float)info.GetValue("x", typeof(float));
        v.y = (float)info.GetValue("y", typeof(float));

        // The rebuilt struct is returned boxed, replacing whatever object the formatter passed in.
        obj = v;

        return obj;
    }
}
