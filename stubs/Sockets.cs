// Stand-ins for the native socket, mutex and queue types of the RPC callback target. The callback
// connection keeps a handle of the stream that the target server's callbacks arrive on.
using System.IO;

namespace rpc_stub
{
    /// <summary>
    /// The callback connection from the target server: a handle of its stream, laid out as the
    /// client runtime's connection that it wraps.
    /// </summary>
    public struct RPCSocket
    {
        RPCClientSocket m_connection;

        public Stream Stream { get { return m_connection.Stream; } }

        public static unsafe RPCSocket* Create(Stream stream) { return (RPCSocket*)RPCClientSocket.Create(stream); }
    }

    /// <summary>The keep-alive socket; opaque here.</summary>
    public struct CSocket { }

    /// <summary>A native mutex; opaque here.</summary>
    public struct CMutex { }
}

namespace std
{
    /// <summary>The native receive queue; opaque here.</summary>
    public struct rx_queue { }
}
