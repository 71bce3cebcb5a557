// Stand-ins for the native socket, mutex and queue types of the RPC callback target. The callback
// connection keeps a handle of the stream that the target server's callbacks arrive on.
using System.IO;
using System.Runtime.InteropServices;

namespace rpc_stub
{
    /// <summary>The callback connection from the target server: a handle of its stream.</summary>
    public struct RPCSocket
    {
        GCHandle m_stream;

        public Stream Stream { get { return (Stream)m_stream.Target; } }

        public static unsafe RPCSocket* Create(Stream stream)
        {
            RPCSocket* socket = (RPCSocket*)Marshal.AllocHGlobal(sizeof(RPCSocket));
            socket->m_stream = GCHandle.Alloc(stream);
            return socket;
        }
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
