/*
 * Runs a dedicated background thread that asks a shared circular buffer to pull data from a
 * pollable source, sleeping 5 ms between passes. A ManualResetEventSlim acts as the running flag.
 * The thread sets it on entry and loops while it stays set, and either Shutdown or an IOException
 * resets it. When the loop ends, the supplied shutdown callback runs on the reader thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using VASTRemote.Interfaces;
using NLog;

namespace VASTRemote.Providers
{
    public class PollingReader
    {
        private readonly ManualResetEventSlim m_portReaderRunning;

        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();

        private IPollableReadable m_readable;
        private Thread m_readerThread;
        private Action m_shutdownAction;
        private IRefClock m_refClock;
        private ISharedCircularBuffer m_buffer;
        
        public PollingReader(IPollableReadable readable, ISharedCircularBuffer buffer, IRefClock refClock, Action shutdownCallback)
        {
            m_readable = readable;
            m_shutdownAction = shutdownCallback;
            m_refClock = refClock;
            m_buffer = buffer;
            m_portReaderRunning = new ManualResetEventSlim(false);
        }

        public Task<bool> StartAsync()
        {
            // Returns an already-finished true task when the flag is set; otherwise the returned
            // task completes once the new thread has set the flag in Run.
            if (IsRunning()) return Task.FromResult(true);

            var completionSource = new TaskCompletionSource<bool>();
            m_readerThread = new Thread(Run)
                {Priority = ThreadPriority.Highest, Name = "SP-READER", IsBackground = true};
            m_readerThread.Start(completionSource);

            return completionSource.Task;
        }

        public bool IsRunning()
        {
            return m_portReaderRunning.IsSet;
        }
        
        public void Shutdown(bool waitForShutdown)
        {
            Shutdown(waitForShutdown, Timeout.InfiniteTimeSpan);
        }

        public void Shutdown(bool waitForShutdown, TimeSpan timeout)
        {
            // Clearing the flag only asks the loop to stop; it exits after its current ProduceOnce
            // and sleep.
            m_portReaderRunning.Reset();
            if (waitForShutdown)
            {
                try
                {
                    if (m_readerThread != null && m_readerThread.IsAlive)
                    {
                        logger.Info("Waiting for polling reader thread to shutdown");
                        // Skips the join when called on the reader thread itself, such as from the
                        // shutdown callback, because a thread cannot wait for its own end.
                        if (Thread.CurrentThread.ManagedThreadId != m_readerThread.ManagedThreadId)
                        {
                            if (!m_readerThread.Join(timeout))
                            {
                                // This exception is caught just below and logged as an unclean
                                // shutdown, so callers never see the timeout.
                                throw new TimeoutException("Timed out waiting for polling reader thread to shut down.");
                            }
                        }
                    }
                    logger.Info("Polling reader thread has shutdown - polling is now terminated");
                }
                catch
                {
                    logger.Warn("Polling reader thread has shutdown (unclean) - polling is now terminated");
                }
            }
            else
            {
                logger.Info("Polling reader thread shutdown initiated - not waiting for shutdown..");
            }
        }
        
        public void Run(object runParam)
        {
            m_portReaderRunning.Set();
            if (runParam is TaskCompletionSource<bool> initSource)
            {
                // Completing the task on the thread pool keeps the caller's continuations off this
                // high-priority reader thread.
                Task.Run(() => initSource.TrySetResult(true));
            }
            Console.WriteLine("{0} polling reader running", m_refClock.ElapsedTime);
                
            while (IsRunning())
            {
                try
                {
                    m_buffer.ProduceOnce(m_readable);
                    Thread.Sleep(5);
                }
                catch (System.IO.IOException ex)
                {
                    logger.Warn("Polling reader shutting down due to IO Error: " + ex.Message);
                    m_portReaderRunning.Reset();
                    break;
                }
            }
            
            m_shutdownAction?.Invoke();
            logger.Info("Polling reader thread shutdown");
        }
    }
}
