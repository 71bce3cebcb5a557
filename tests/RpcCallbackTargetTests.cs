/*
 * Feeds a ManagedRPCCallbackTarget a prepared stream of callback messages and checks that each one
 * reaches its registered handler. It also checks that a second Start is rejected, and it tracks
 * how sample buffers move between a pool and the active sample array by reading private fields.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using GT;
using rpc_stub;
using Xunit;

public class RpcCallbackTargetTests
{
    [Fact]
    public unsafe void Receiver_hands_each_callback_to_its_handler()
    {
        NetworkStream client, server;
        Loopback.Pair(out client, out server);
        ManagedRPCCallbackTarget target = new ManagedRPCCallbackTarget();
        double[][] samples = null;
        ManagedException error = null;
        string console = null;
        bool shutdown = false;
        ManualResetEvent appClosed = new ManualResetEvent(false);
        AutoResetEvent keepAliveKill = new AutoResetEvent(false);
        // Each sample is copied into a new array, so the assertion sees the values as received,
        // apart from the target's own buffers.
        target.MetricsHandler = received => samples = received.Select(sample => sample.ToArray()).ToArray();
        target.TargetAppShutdownHandler = () => appClosed.Set();
        target.RequestExceptionCallbacks(received => error = received);
        target.AppConsoleHandler = text => console = text;
        target.RequestShutdownCallbacks(() => shutdown = true);

        BinaryWriter callbacks = new BinaryWriter(server);
        // Message 0 carries 2 and 3, then six doubles, which arrive as two samples of three
        // values. After it come message 1, message 3 with error class, code, text, file and line,
        // and message 6 with console text.
        callbacks.Write(0); callbacks.Write(2u); callbacks.Write(3u);
        for (int i = 0; i < 6; i++) callbacks.Write(i + 0.5);
        callbacks.Write(1);
        callbacks.Write(3); callbacks.Write((int)MANAGED_ERROR_CLASS.RPC_ERROR); callbacks.Write((int)MANAGED_RETURN.GT_TIMEOUT);
        callbacks.Write("no answer"); callbacks.Write("rx.cpp"); callbacks.Write(12);
        callbacks.Write(6); callbacks.Write("console line");
        callbacks.Flush();
        // No message is written for the shutdown handler or keepAliveKill; the test expects both
        // to fire once the closed stream is read to its end.
        server.Close();

        target.Start(RPCSocket.Create(client), null, keepAliveKill);

        // Waits are capped at ten seconds, so a receiver that never finishes fails the test
        // instead of hanging it.
        Assert.True(keepAliveKill.WaitOne(10000));
        Assert.True(appClosed.WaitOne(10000));
        Assert.Equal(new[] { new[] { 0.5, 1.5, 2.5 }, new[] { 3.5, 4.5, 5.5 } }, samples);
        Assert.Equal(MANAGED_ERROR_CLASS.RPC_ERROR, error.GetErrClassType());
        Assert.Equal(MANAGED_RETURN.GT_TIMEOUT, error.GetErrCodeType());
        Assert.Equal("no answer", error.GetMsg());
        Assert.Equal("console line", console);
        Assert.True(shutdown);
    }

    [Fact]
    public unsafe void A_second_Start_throws()
    {
        ManagedRPCCallbackTarget target = new ManagedRPCCallbackTarget();
        target.Start(null, null, null);

        ManagedException error = Assert.Throws<ManagedException>(() => target.Start(null, null, null));
        Assert.Equal(MANAGED_RETURN.RPC_CALLBACK_TARGET_ALREADY_STARTED, error.GetErrCodeType());
    }

    static T Field<T>(ManagedRPCCallbackTarget target, string name)
    {
        // Reads a private instance field by name, so renaming m_sampleBufferPool or m_samples
        // breaks these tests.
        return (T)typeof(ManagedRPCCallbackTarget).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
    }

    [Fact]
    public void Sample_buffers_move_between_the_pool_and_the_active_samples()
    {
        ManagedRPCCallbackTarget target = new ManagedRPCCallbackTarget();
        target.PreAllocateSampleBuffers(3, 4);
        // Three buffers of length 4 go to the pool; resizing the active samples to 2 takes two and
        // leaves one.
        typeof(ManagedRPCCallbackTarget).GetMethod("ResizeActiveSamples", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { 2u });
        Assert.Single(Field<Stack<double[]>>(target, "m_sampleBufferPool"));
        Assert.Equal(2, Field<double[][]>(target, "m_samples").Length);

        target.PreAllocateSampleBuffers(5, 4);
        Assert.Empty(Field<Stack<double[]>>(target, "m_sampleBufferPool"));
        Assert.Equal(5, Field<double[][]>(target, "m_samples").Length);

        // A smaller count leaves the active array at five.
        target.PreAllocateSampleBuffers(2, 4);
        Assert.Equal(5, Field<double[][]>(target, "m_samples").Length);

        // A new length of 6 replaces the buffers, leaving an empty pool and one six-slot sample.
        target.PreAllocateSampleBuffers(1, 6);
        Assert.Empty(Field<Stack<double[]>>(target, "m_sampleBufferPool"));
        Assert.Equal(6, Field<double[][]>(target, "m_samples").Single().Length);
    }
}
