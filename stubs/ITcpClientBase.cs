// Stand-in for the outside client interface that TcpClientHandler takes as its type argument, in
// the namespace Plugins.cs names. No registry here serves its library, and none of its members is called.
namespace TouchSocket.Sockets
{
    public interface ITcpClientBase
    {
    }
}
