// Replacement for the Malee "Reorderable List" editor plug-in: at run time a reorderable array is
// a plain list, and the attribute only marks it for the inspector.
using System;
using System.Collections.Generic;

namespace Malee
{
    [Serializable]
    public class ReorderableArray<T> : List<T> { }

    [AttributeUsage(AttributeTargets.Field)]
    public class ReorderableAttribute : Attribute { }
}
