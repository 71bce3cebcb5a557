/*
 * Reads the target server's callback messages from the callback connection's stream and hands each
 * one to the registered delegates. RxThread loops over ReceiveCallback, which reads an Int32 kind
 * and then that kind's payload, using ReadError for error records. The constructor creates the
 * kill event that stops the loop. When the loop ends, the keep-alive kill event is set if there is
 * one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using GT;

namespace rpc_stub
{
    public delegate void BufferedMetricsHandler(double[][] samples);
    public delegate void RpcExceptionHandler(ManagedException error);
    public delegate void InterceptorAsyncErrorHandler(ManagedException error);
    public delegate void RpcInterceptorAsyncErrorHandler(ManagedException error);
    public delegate void HotKeyErrorHandler(ManagedException error);
    public delegate void RpcHotKeyErrorHandler(ManagedException error);
    public delegate void TaServerAppConsoleHandler(string text);
    public delegate void RpcStatusHandler(string text);
    public delegate void AppClosedHandler();
    public delegate void RpcShutdownHandler();
    public delegate void RpcConnectionTimeoutHandler();
    public delegate void RpcMetricUpdateHandler();
    public delegate void PlaybackMetricHandler();
    public delegate void PlaybackEntryDataHandler();
    public delegate void PlaybackPixelHistoryHandler();
    public delegate void PlaybackErrorHandler();

    partial class ManagedRPCCallbackTarget
    {
        public ManagedRPCCallbackTarget()
        {
            m_samples = new double[0][];
            m_sampleBufferPool = new Stack<double[]>();
            m_killEvent = new AutoResetEvent(false);
        }

        /// <summary>
        /// Receives the target server's callbacks until the kill event is set or the connection
        /// ends, then sets the keep-alive kill event.
        /// </summary>
        unsafe void RxThread()
        {
            if (m_socket == null)
            {
                // With no callback connection there is nothing to read, so the thread only blocks
                // until it is asked to stop.
                m_killEvent.WaitOne();
            }
            else
            {
                BinaryReader reader = new BinaryReader(m_socket->Stream);
                try
                {
                    // WaitOne(0) polls without blocking and consumes the AutoResetEvent's signal.
                    // The check runs only between messages, so a stop request waits until the
                    // message being read has arrived.
                    while (!m_killEvent.WaitOne(0))
                    {
                        ReceiveCallback(reader);
                    }
                }
                catch (EndOfStreamException)
                {
                    // The stream ended, even if in the middle of a message, and this is reported
                    // as a shutdown. EndOfStreamException derives from IOException, so this catch
                    // must stay above the IOException one.
                    if (null != m_shutdownHandler)
                        m_shutdownHandler();
                }
                catch (IOException)
                {
                    // Any other I/O failure on the stream is reported as a connection timeout.
                    if (null != m_timeOutHandler)
                        m_timeOutHandler();
                }
            }
            if (null != m_keepAliveKillEvent)
            {
                m_keepAliveKillEvent.Set();
            }
        }

        void ReceiveCallback(BinaryReader reader)
        {
            switch (reader.ReadInt32())
            {
                case 0:
                    // Metrics come as a sample count, a metric count and then count times count
                    // doubles, sample by sample. For example, 2 samples of 3 metrics send 6
                    // doubles, and the first 3 fill m_samples[0].
                    uint numSamples = reader.ReadUInt32();
                    uint numMetrics = reader.ReadUInt32();
                    PreAllocateSampleBuffers(numSamples, numMetrics);
                    ResizeActiveSamples(numSamples);
                    for (uint i = 0; i < numSamples; i++)
                    {
                        for (uint j = 0; j < numMetrics; j++)
                        {
                            m_samples[i][j] = reader.ReadDouble();
                        }
                    }
                    if (null != m_metricsHandler)
                        m_metricsHandler(m_samples);
                    break;
                case 1:
                    // Shutdown and metric-update notices run on the thread pool with this as the
                    // state, so their handlers do not hold up the receive loop.
                    if (null != m_targetAppShutdown)
                        ThreadPool.QueueUserWorkItem(AppShutdownProc, this);
                    break;
                case 2:
                    if (null != m_metricUpdateHandler)
                        ThreadPool.QueueUserWorkItem(MetricUpdateProc, this);
                    break;
                case 3:
                    SendErrorCallback(ReadError(reader));
                    break;
                case 4:
                    // Both handlers get the same error object, the target's handler first.
                    ManagedException interceptorError = ReadError(reader);
                    if (null != m_targetInterceptorAsyncError)
                        m_targetInterceptorAsyncError(interceptorError);
                    if (null != m_interceptorAsyncErrorHandler)
                        m_interceptorAsyncErrorHandler(interceptorError);
                    break;
                case 5:
                    ManagedException hotKeyError = ReadError(reader);
                    if (null != m_HotKeyError)
                        m_HotKeyError(hotKeyError);
                    if (null != m_HotKeyErrorHandler)
                        m_HotKeyErrorHandler(hotKeyError);
                    break;
                case 6:
                    // ReadString reads a length-prefixed UTF-8 string, as
                    // BinaryWriter.Write(string) sends it.
                    string consoleText = reader.ReadString();
                    if (null != m_AppConsoleHandler)
                        m_AppConsoleHandler(consoleText);
                    break;
                case 7:
                    string statusText = reader.ReadString();
                    if (null != m_StatusHandler)
                        m_StatusHandler(statusText);
                    break;
            }
        }

        static ManagedException ReadError(BinaryReader reader)
        {
            // Arguments are evaluated left to right, so the wire order is class, code, message,
            // source reference, line.
            return new ManagedException(reader.ReadInt32(), reader.ReadInt32(), reader.ReadString(), reader.ReadString(), reader.ReadInt32());
        }
    }
}
