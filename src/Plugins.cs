/*
 * Plug-in types without behavior; only TimeoutPlugin keeps state, a timeout starting at five
 * seconds that SetTimeout replaces.
 */
using System;
using System.Runtime.InteropServices;

[ComVisible(true)]
public class TcpClientHandler : TcpPluginBase<TouchSocket.Sockets.ITcpClientBase>
{
}

[ComVisible(true)]
public sealed class EmptyHandler : PluginBase
{
}

[ComVisible(true)]
[PluginOption]
public sealed class TimeoutPlugin : ClientPluginBase
{
    private TimeSpan timeout = TimeSpan.FromSeconds(5.0);

    public void SetTimeout(TimeSpan value)
    {
        timeout = value;
    }
}
