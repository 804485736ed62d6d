using System;
using System.Runtime.InteropServices;

[ComVisible(true)]
public static class TypeRegistry
{
    /// <summary>
    /// The one non-primitive type that PrimitiveConverter handles.
    /// </summary>
    public static readonly Type StringType = typeof(string);
}
