using System;
using System.Runtime.InteropServices;

[ComVisible(true)]
public class HandlerBase<T0> : HandlerCore<T0>, IHandler, IConnectable, IClosable, IDisposable, IHandlerBase, IIdentifiable, IServiceComponent where T0 : IClientBase
{
}
