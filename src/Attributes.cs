/*
 * Three COM-visible attribute types with no logic; SerializableInfoAttribute alone carries data, a
 * SerializableMode in Mode.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Markers only: nothing reads them.
/// </summary>
[ComVisible(true)]
public sealed class SerializableInfoAttribute : Attribute
{
    public SerializableMode Mode { get; set; }
}

[ComVisible(true)]
public sealed class FlushOptOutAttribute : Attribute
{
}

[ComVisible(true)]
public sealed class PluginOptionAttribute : Attribute
{
}
