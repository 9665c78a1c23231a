using System;
using System.Reflection;
using System.Runtime.Serialization;

/// <summary>
/// Binds the game's own types to the running assembly whatever version wrote the data; other
/// types are left to the formatter.
/// </summary>
public sealed class VersionSerializationBinder : SerializationBinder
{
    public override Type BindToType(string assemblyName, string typeName)
    {
        if (!string.IsNullOrEmpty(assemblyName) && !string.IsNullOrEmpty(typeName))
        {
            return Type.GetType(String.Format("{0}, {1}", typeName, Assembly.GetExecutingAssembly().FullName));
        }
        return null;
    }
}
