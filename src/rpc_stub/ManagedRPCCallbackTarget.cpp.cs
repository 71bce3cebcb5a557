/*
 * Holds the handlers registered for RPC events and a pool of reusable sample buffers, and starts a
 * background receiver thread on a given RPC socket. Sample buffers move between the active array
 * m_samples and the spare stack m_sampleBufferPool. PreAllocateSampleBuffers sizes them for a
 * callback, and ResizeActiveSamples shifts buffers between the two without allocating. Handlers
 * are stored through the Request methods or the properties, and SendErrorCallback, AppShutdownProc
 * and MetricUpdateProc call the stored ones. Start records the sockets before the thread runs and
 * throws if a thread already exists.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using GT;

namespace rpc_stub
{
    partial class ManagedRPCCallbackTarget: IDisposable
    {
        /// <summary>
        /// Active sample buffers for the current callback; each one is an array of
        /// m_numMetricsPerSample doubles.
        /// </summary>
        double[][]                                                                      m_samples;
        /// <summary>
        /// Spare buffers of the same length, reused so that resizing the active set doesn't
        /// allocate.
        /// </summary>
        Stack<double []>                                                                m_sampleBufferPool;
        unsafe std.rx_queue*                                                            m_rxBuffer;
        Thread                                                                          m_thread;
        AutoResetEvent                                                                  m_killEvent;
        AutoResetEvent                                                                  m_keepAliveKillEvent;
        unsafe RPCSocket*                                                               m_socket;
        unsafe CSocket*                                                                 m_keepAliveSocket;
        BufferedMetricsHandler                                                          m_metricsHandler;
        /// <summary>
        /// Largest metrics count requested so far. It only grows, so every buffer created
        /// afterwards is at least this long.
        /// </summary>
        uint                                                                            m_numMetricsPerSample;
        unsafe CMutex*                                                                  m_handlerMutex;
        unsafe CMutex*                                                                  m_playbackDelegateMutex;
        /// <summary>
        /// Playback handler sets keyed by a uint, with m_nextPlaybackDelegateKey holding the next
        /// key value.
        /// </summary>
        readonly Dictionary<uint, PlaybackDelegateSet>                                  m_playbackDelegateContexts = new Dictionary<uint, PlaybackDelegateSet>();
        uint                                                                            m_nextPlaybackDelegateKey;
        private InterceptorAsyncErrorHandler                                            m_InterceptorAsyncErr;

        RpcExceptionHandler                                                             m_exceptionHandler;
        RpcShutdownHandler                                                              m_shutdownHandler;
        AppClosedHandler                                                                m_targetAppShutdown;
        TaServerAppConsoleHandler                                                       m_AppConsoleHandler;
        InterceptorAsyncErrorHandler                                                    m_targetInterceptorAsyncError;
        RpcInterceptorAsyncErrorHandler                                                 m_interceptorAsyncErrorHandler;
        HotKeyErrorHandler                                                              m_HotKeyError;
        RpcHotKeyErrorHandler                                                           m_HotKeyErrorHandler;
        RpcConnectionTimeoutHandler                                                     m_timeOutHandler;
        RpcMetricUpdateHandler                                                          m_metricUpdateHandler;
        RpcStatusHandler                                                                m_StatusHandler;

        /// <summary>
        /// Shrinking returns the surplus buffers to the pool: going from 4 to 2 pushes buffers 2
        /// and 3, then truncates. Growing pops one buffer per new slot, so the pool must hold at
        /// least the difference, or Pop throws InvalidOperationException.
        /// </summary>
        void ResizeActiveSamples(uint in_numSamples)
        {
            int currentNumSamples = m_samples.Length;

            if (in_numSamples < currentNumSamples)
            {
                for (uint i = in_numSamples; i < m_samples.Length; i++)
                {
                    m_sampleBufferPool.Push(m_samples[i]);
                }
                Array.Resize(ref m_samples, (int)in_numSamples);
            }
            else if (in_numSamples > currentNumSamples)
            {
                uint previousNumSamples = (uint)currentNumSamples;
                Array.Resize(ref m_samples, (int)in_numSamples);
                for (uint i = previousNumSamples; i < in_numSamples; i++)
                {
                    m_samples[i] = m_sampleBufferPool.Pop();
                }
            }
        }


        public void RequestExceptionCallbacks(RpcExceptionHandler in_handler)
        {
            m_exceptionHandler = in_handler;
        }

        public void RequestShutdownCallbacks(RpcShutdownHandler in_handler)
        { 
            m_shutdownHandler = in_handler;
        }


        public void RequestTimeOutCallback(RpcConnectionTimeoutHandler in_handler)
        {
            m_timeOutHandler = in_handler;
        }


        public void RequestInterceptorAsyncErrorCallback(RpcInterceptorAsyncErrorHandler in_handler)
        {
            m_interceptorAsyncErrorHandler = in_handler;
        }

        public void HotKeyErrorCallback(RpcHotKeyErrorHandler in_handler)
        {
            m_HotKeyErrorHandler = in_handler;
        }


        public void PreAllocateSampleBuffers(uint in_numSamplesPerCallback, uint in_numMetricsPerSample)
        {
            // Existing buffers are too short for a larger metrics count, so all of them are
            // discarded and rebuilt below. A smaller count keeps the longer buffers.
            if (in_numMetricsPerSample > m_numMetricsPerSample)
            {
                m_numMetricsPerSample = in_numMetricsPerSample;
                m_sampleBufferPool.Clear();
                Array.Resize(ref m_samples, 0);
            }

            // Only tops up when pool plus active buffers fall short. For example, pool 1, active 2
            // and a request of 5 pushes 2 new buffers, then the resize moves 3 from the pool into
            // m_samples and leaves the pool empty. When the existing buffers already cover the
            // request, the active count is left unchanged.
            if ((m_sampleBufferPool.Count + m_samples.Length) < in_numSamplesPerCallback)
            {
                int numSamplesToPreAllocateInBufferPool = (int)in_numSamplesPerCallback - m_sampleBufferPool.Count - m_samples.Length; 
                if (numSamplesToPreAllocateInBufferPool > 0)   
                {

                    do
                    {
                        m_sampleBufferPool.Push(new double[m_numMetricsPerSample]);

                        numSamplesToPreAllocateInBufferPool--;
                    } while (numSamplesToPreAllocateInBufferPool > 0);
                }

                ResizeActiveSamples(in_numSamplesPerCallback);
            }
        }
         

        
        public BufferedMetricsHandler MetricsHandler
        {
            get
            {
                return m_metricsHandler;
            }
            set
            {
                m_metricsHandler = value;
            }
        }


        public AppClosedHandler TargetAppShutdownHandler
        {
            get
            {
                return m_targetAppShutdown;
            }
            set
            {
                m_targetAppShutdown = value;
            }
        }

        public RpcMetricUpdateHandler MetricUpdateHandler
        {
            get
            {
                return m_metricUpdateHandler;
            }
            set
            {
                m_metricUpdateHandler = value;
            }
        }

        public RpcStatusHandler StatusHandler
        {
            get
            {
                return m_StatusHandler;
            }
            set
            {
                m_StatusHandler = value;
            }
        }


        public InterceptorAsyncErrorHandler TargetInterceptorAsyncError
        {
            get
            {
                return m_targetInterceptorAsyncError;
            }
            set
            {
                m_targetInterceptorAsyncError = value;
            }
        }

        public HotKeyErrorHandler HotKeyError
        {
            get
            {
                return m_HotKeyError;
            }
            set
            {
                m_HotKeyError = value;
            }
        }

        public TaServerAppConsoleHandler AppConsoleHandler
        {
            get
            {
                return m_AppConsoleHandler;
            }
            set
            {
                m_AppConsoleHandler = value;
            }
        }

        /// <summary>
        /// The sockets and keep-alive event are stored and the kill event is reset before the
        /// thread starts, so they are already set when the receiver begins.
        /// </summary>
        unsafe public void Start(RPCSocket* in_socket, CSocket* in_keepAliveSocket, AutoResetEvent in_keepAliveKillEvent)
        {
            // A thread already present means Start ran before on this instance, so this throws
            // RPC_CALLBACK_TARGET_ALREADY_STARTED instead of starting a second receiver.
            if (null != m_thread)
            {
                throw new ManagedException(MANAGED_ERROR_CLASS.RPC_ERROR, MANAGED_RETURN.RPC_CALLBACK_TARGET_ALREADY_STARTED, "ManagedRPCCallbackTarget::Start called, but buffering was already started.", "C:\\jenkins\\workspace\\gpa_legacy_component_2\\Utils\\Legacy\\gpautils2\\rpc_stub\\ManagedRPCCallbackTarget.cpp", 154);
            }

            m_socket = in_socket;
            m_keepAliveSocket = in_keepAliveSocket;
            m_keepAliveKillEvent = in_keepAliveKillEvent;
            m_killEvent.Reset();
            m_thread = new Thread(new ThreadStart(this.RxThread));
            m_thread.Name = "RPC Receiver";
            // As a background thread it doesn't keep the process running on exit.
            m_thread.IsBackground = true;
            m_thread.Start();
        }

        public void SendErrorCallback(ManagedException in_Error)
        {
            // With no handler registered, the error is dropped.
            if (null != m_exceptionHandler)
            {
                m_exceptionHandler(in_Error);
            }
        }

        /// <summary>
        /// The object parameter fits the WaitCallback shape. The state must be a
        /// ManagedRPCCallbackTarget with its app-shutdown handler set, or the cast or the call
        /// throws.
        /// </summary>
        static public void AppShutdownProc(object stateInfo)
        {
            ManagedRPCCallbackTarget in_rpcTarget = (ManagedRPCCallbackTarget)stateInfo;
            in_rpcTarget.m_targetAppShutdown();
        }

        /// <summary>
        /// Same pattern as AppShutdownProc, for the metric update handler, which must also be set.
        /// </summary>
        static public void MetricUpdateProc(object stateInfo)
        {
            ManagedRPCCallbackTarget in_rpcTarget = (ManagedRPCCallbackTarget)stateInfo;
            in_rpcTarget.m_metricUpdateHandler();
        }

        /// <summary>
        /// Dispose(false) only suppresses finalization; Dispose(true) does nothing beyond the
        /// suppress call in the public Dispose.
        /// </summary>
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool managed)
        {
            if (managed == false)
            {
                GC.SuppressFinalize(this);
            }
        }

        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }

        /// <summary>
        /// Groups the four playback handlers stored under one key of m_playbackDelegateContexts.
        /// </summary>
        private struct PlaybackDelegateSet
        {  
            public PlaybackMetricHandler metricHandler;
            public PlaybackEntryDataHandler entryDataHandler;
            public PlaybackPixelHistoryHandler pixelHistoryHandler;
            public PlaybackErrorHandler errorHandler;
        }
    }
}
