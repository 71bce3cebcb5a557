// Stand-in for the native RPC client runtime. A call writes the name of its method stub type and
// its arguments to the stream of the target server with a BinaryWriter, then reads back the Int32
// that the target server answers. The target server itself is another program and is not here.
using System;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>The connection to the target server: a handle of its stream.</summary>
public struct RPCClientSocket
{
    GCHandle m_stream;

    public Stream Stream { get { return (Stream)m_stream.Target; } }

    public static unsafe RPCClientSocket* Create(Stream stream)
    {
        RPCClientSocket* socket = (RPCClientSocket*)Marshal.AllocHGlobal(sizeof(RPCClientSocket));
        socket->m_stream = GCHandle.Alloc(stream);
        return socket;
    }
}

/// <summary>Fills the argument slots that a call does not use; never sent.</summary>
public struct NullType { }

public enum _GT_RETURN : int { GT_NO_ERROR = 0 }

// The method stubs, as the callers see them and as the client runtime sees them.
public struct gt { } public struct gu { } public struct gv { } public struct gw { } public struct gx { }
public struct gy { } public struct gz { } public struct ha { } public struct hb { } public struct hc { }
public struct hd { } public struct he { } public struct hf { } public struct hg { } public struct hh { }
public struct hi { } public struct hj { } public struct hk { } public struct hl { } public struct hm { }
public struct hn { } public struct ho { } public struct hp { } public struct hq { } public struct hr { }
public struct hs { } public struct ht { } public struct hu { } public struct hv { } public struct hw { }
public struct hx { }
public struct hy { } public struct hz { } public struct ia { } public struct ib { } public struct ic { }
public struct ih { } public struct ii { } public struct il { } public struct im { } public struct io { }
public struct iq { } public struct ir { } public struct it { } public struct iu { } public struct iv { }
public struct iw { } public struct ix { } public struct iy { } public struct iz { } public struct ja { }
public struct jb { } public struct jc { } public struct jd { } public struct je { } public struct jf { }
public struct jg { } public struct jh { } public struct ji { } public struct jj { } public struct jk { }
public struct jl { }

internal unsafe partial class Module1
{
    // The client runtime's call of each method stub on the target server.
    static _GT_RETURN InvokeRemote(hy* s, RPCClientSocket* socket, ref Playback.EntryInfo[] arg0, ref byte[] arg1, ref GT.ManagedException arg2, params NullType[] none) { return Call(s, socket, arg0, arg1); }
    static _GT_RETURN InvokeRemote(hz* s, RPCClientSocket* socket, ref Playback.EntryInfo[] arg0, ref byte[] arg1, ref GT.ManagedException arg2, params NullType[] none) { return Call(s, socket, arg0, arg1); }
    static void InvokeRemote(ia* s, RPCClientSocket* socket, uint arg0, params NullType[] none) { Call(s, socket, arg0); }
    static void InvokeRemote(ib* s, RPCClientSocket* socket, uint arg0, uint arg1, params NullType[] none) { Call(s, socket, arg0, arg1); }
    static void InvokeRemote(ic* s, RPCClientSocket* socket, bool* arg0, params NullType[] none) { Call(s, socket, *arg0); }
    static _GT_RETURN InvokeRemote(ih* s, RPCClientSocket* socket, uint arg0, uint arg1, ref byte[] arg2, ref GT.ManagedException arg3, params NullType[] none) { return Call(s, socket, arg0, arg1, arg2); }
    static void InvokeRemote(ii* s, RPCClientSocket* socket, ref uint[] arg0, params NullType[] none) { Call(s, socket, arg0); }
    static void InvokeRemote(il* s, RPCClientSocket* socket, ref GT_METRIC_SUPPORT_EX[] arg0, params NullType[] none) { Call(s, socket, arg0); }
    static void InvokeRemote(im* s, RPCClientSocket* socket, ref uint[] arg0, params NullType[] none) { Call(s, socket, arg0); }
    static void InvokeRemote(io* s, RPCClientSocket* socket, GT.ENTRY_TYPE arg0, ushort arg1, uint arg2, uint arg3, params NullType[] none) { Call(s, socket, arg0, arg1, arg2, arg3); }
    static void InvokeRemote(iq* s, RPCClientSocket* socket, ref Playback.Entry[] arg0, params NullType[] none) { Call(s, socket, arg0); }
    static void InvokeRemote(ir* s, RPCClientSocket* socket, ref Playback.Entry[] arg0, params NullType[] none) { Call(s, socket, arg0); }
    static void InvokeRemote(it* s, RPCClientSocket* socket, ref GT.FILE_INFO arg0, params NullType[] none) { Call(s, socket, arg0); }
    static void InvokeRemote(iu* s, RPCClientSocket* socket, ref string arg0, params NullType[] none) { Call(s, socket, arg0); }
    static void InvokeRemote(iv* s, RPCClientSocket* socket, ref GT.FILE_INFO arg0, params NullType[] none) { Call(s, socket, arg0); }
    static void InvokeRemote(iw* s, RPCClientSocket* socket, params NullType[] none) { Call(s, socket); }
    static _GT_RETURN InvokeRemote(ix* s, RPCClientSocket* socket, ref string arg0, uint arg1, ref GT.ManagedException arg2, params NullType[] none) { return Call(s, socket, arg0, arg1); }
    static void InvokeRemote(iy* s, RPCClientSocket* socket, bool arg0, params NullType[] none) { Call(s, socket, arg0); }
    static void InvokeRemote(iz* s, RPCClientSocket* socket, params NullType[] none) { Call(s, socket); }
    static _GT_RETURN InvokeRemote(ja* s, RPCClientSocket* socket, ulong arg0, ref byte[] arg1, ref GT.ManagedException arg2, params NullType[] none) { return Call(s, socket, arg0, arg1); }
    static _GT_RETURN InvokeRemote(jb* s, RPCClientSocket* socket, ulong arg0, uint arg1, ref byte[] arg2, ref GT.ManagedException arg3, params NullType[] none) { return Call(s, socket, arg0, arg1, arg2); }
    static void InvokeRemote(jc* s, RPCClientSocket* socket, ref string arg0, params NullType[] none) { Call(s, socket, arg0); }
    static void InvokeRemote(jd* s, RPCClientSocket* socket, ref string arg0, params NullType[] none) { Call(s, socket, arg0); }
    static void InvokeRemote(je* s, RPCClientSocket* socket, ref string arg0, ref string arg1, params NullType[] none) { Call(s, socket, arg0, arg1); }
    static void InvokeRemote(jf* s, RPCClientSocket* socket, params NullType[] none) { Call(s, socket); }
    static void InvokeRemote(jg* s, RPCClientSocket* socket, ref CacheManager.CachedFile[] arg0, params NullType[] none) { Call(s, socket, arg0); }
    static void InvokeRemote(jh* s, RPCClientSocket* socket, ref string arg0, params NullType[] none) { Call(s, socket, arg0); }
    static _GT_RETURN InvokeRemote(ji* s, RPCClientSocket* socket, ref GT_SYSTEM_INFO arg0, ref GT.ManagedException arg1, params NullType[] none) { return Call(s, socket, arg0); }
    static _GT_RETURN InvokeRemote(jj* s, RPCClientSocket* socket, ref GT.ManagedException arg0, params NullType[] none) { return Call(s, socket); }
    static _GT_RETURN InvokeRemote(jk* s, RPCClientSocket* socket, ref GT_DEVICE_CONFIG arg0, ref GT.ManagedException arg1, params NullType[] none) { return Call(s, socket, arg0); }
    static _GT_RETURN InvokeRemote(jl* s, RPCClientSocket* socket, ref GT_VERSION_INFO arg0, ref GT.ManagedException arg1, params NullType[] none) { return Call(s, socket, arg0); }

    /// <summary>
    /// Sends the stub's name and the arguments, and returns the target server's answer.
    /// </summary>
    static _GT_RETURN Call<T>(T* method, RPCClientSocket* socket, params object[] args) where T : unmanaged
    {
        BinaryWriter writer = new BinaryWriter(socket->Stream);
        writer.Write(typeof(T).Name);
        foreach (object arg in args)
        {
            WriteArgument(writer, arg);
        }
        writer.Flush();
        return (_GT_RETURN)new BinaryReader(socket->Stream).ReadInt32();
    }

    /// <summary>
    /// Arrays go as their Int32 count and then their elements, a null array as a count of 0;
    /// records without fields carry nothing.
    /// </summary>
    static void WriteArgument(BinaryWriter writer, object arg)
    {
        switch (arg)
        {
            case null: writer.Write(0); break;
            case Array array:
                writer.Write(array.Length);
                foreach (object element in array)
                {
                    WriteArgument(writer, element);
                }
                break;
            case string text: writer.Write(text); break;
            case bool flag: writer.Write(flag); break;
            case byte value: writer.Write(value); break;
            case ushort value: writer.Write(value); break;
            case uint value: writer.Write(value); break;
            case ulong value: writer.Write(value); break;
        }
    }
}
