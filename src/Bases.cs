using System;
using System.Runtime.InteropServices;

/// <summary>
/// Bases of the plug-in and handler types in Plugins.cs and HandlerBase.cs. Nothing is called on
/// them.
/// </summary>
[ComVisible(true)]
public abstract class PluginBase
{
}

[ComVisible(true)]
public abstract class ClientPluginBase
{
}

[ComVisible(true)]
public abstract class TcpPluginBase<TClient>
{
}

[ComVisible(true)]
public abstract class ConverterBase<TSource>
{
}

[ComVisible(true)]
public abstract class HandlerCore<TClient> : IDisposable
{
    /// <summary>
    /// Holds nothing to release.
    /// </summary>
    public void Dispose()
    {
    }
}
