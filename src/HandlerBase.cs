/*
 * Adds no members: joins HandlerCore with the marker interfaces, for clients implementing
 * IClientBase.
 */
using System;
using System.Runtime.InteropServices;

[ComVisible(true)]
public class HandlerBase<TClient> : HandlerCore<TClient>, IHandler, IConnectable, IClosable, IDisposable, IHandlerBase, IIdentifiable, IServiceComponent where TClient : IClientBase
{
}
