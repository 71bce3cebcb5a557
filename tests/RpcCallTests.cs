/*
 * Runs four stub invocations over a loopback socket, with the test playing the server, then reads
 * back the client's bytes to check the stub strings, the arguments and the returned answer. It
 * also pins the sizes that the marshal-size helpers report.
 */
using System;
using System.IO;
using System.Net.Sockets;
using GT;
using Xunit;

public class RpcCallTests
{
    [Fact]
    public unsafe void Invokes_send_the_stub_name_and_arguments_and_return_the_answer()
    {
        NetworkStream client, server;
        Loopback.Pair(out client, out server);
        BinaryWriter answers = new BinaryWriter(server);
        // Four Int32 answers are queued before any call, so no Invoke waits on the server; the
        // fourth, 5, is the value the last Invoke must return.
        answers.Write(0); answers.Write(0); answers.Write(0); answers.Write(5);
        answers.Flush();
        RPCClientSocket* socket = RPCClientSocket.Create(client);
        hg hgStub; gz gzStub; gw gwStub; hj hjStub;
        string path = "trace.cap";
        uint[] ids = { 4, 5, 6 };
        ManagedException error = null;

        Module1.Invoke(&hgStub, socket, ref path);
        Module1.Invoke(&gzStub, socket, ref ids);
        Module1.Invoke(&gwStub, socket, 7u, 8u);
        Assert.Equal((_GT_RETURN)5, Module1.Invoke(&hjStub, socket, ref path, 9u, ref error));
        // Closing the client ends the stream, so the final ReadByte gets -1, which proves nothing
        // was sent beyond what is read.
        client.Close();

        BinaryReader sent = new BinaryReader(server);
        Assert.Equal("iu", sent.ReadString());
        Assert.Equal("trace.cap", sent.ReadString());
        Assert.Equal("ii", sent.ReadString());
        // An array goes out as an Int32 count followed by its elements.
        Assert.Equal(3, sent.ReadInt32());
        Assert.Equal(new uint[] { 4, 5, 6 }, new[] { sent.ReadUInt32(), sent.ReadUInt32(), sent.ReadUInt32() });
        Assert.Equal("ib", sent.ReadString());
        Assert.Equal(new uint[] { 7, 8 }, new[] { sent.ReadUInt32(), sent.ReadUInt32() });
        Assert.Equal("ix", sent.ReadString());
        Assert.Equal("trace.cap", sent.ReadString());
        Assert.Equal(9u, sent.ReadUInt32());
        Assert.Equal(-1, server.ReadByte());
    }

    struct WithText { public string Text; }

    [Fact]
    public void Marshal_sizes_follow_their_rules()
    {
        Assert.Equal(12u, Module1.GetStringSize("abc"));
        Assert.Equal(4u, Module1.GetStringSize(""));
        Assert.Throws<NullReferenceException>(() => Module1.GetStringSize(null));

        uint[] three = { 1, 2, 3 };
        byte[] ten = new byte[10];
        uint[] none = null;
        // The expected sizes fit a 4-byte count plus the element bytes: 4 + 3×4 = 16, 4 + 10 = 14,
        // and 4 for a null array.
        Assert.Equal(16u, Module1.GetArraySize(ref three));
        Assert.Equal(14u, Module1.GetArraySize(ref ten));
        Assert.Equal(4u, Module1.GetArraySize(ref none));

        Assert.False(Module1.IsBlittable(typeof(WithText)));
        Assert.True(Module1.IsBlittable(typeof(Guid)));
    }
}
