/*
 * Synchronization context that queues posted callbacks in a blocking collection and runs them one
 * at a time on a single loop thread, so continuations captured under it resume on that thread.
 * RunOnCurrentThread turns the calling thread into that loop until Complete stops the queue and
 * the remaining items have run. The static Run overloads create a context, install it on the
 * caller and on a new long-running task or background thread, and start the loop there. Send posts
 * and blocks until the callback has run, unless it is already on the loop thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using NLog;

namespace Prinonia.Core
{
	[DebuggerDisplay("OperationCount = {_numOutstandingOperations}")]
	public sealed class SingleThreadSynchronizationContext : SynchronizationContext
	{
		private static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();

		private readonly BlockingCollection<KeyValuePair<SendOrPostCallback, object>> m_queue =
			 new BlockingCollection<KeyValuePair<SendOrPostCallback, object>>();
		/// <summary>
		/// Changed only with Interlocked calls, because Post can run on any thread while the loop
		/// counts down.
		/// </summary>
		private int _numOutstandingOperations = 0;
		private bool _running = false;
		/// <summary>
		/// Starts as the constructing thread and is replaced by the loop thread when
		/// RunOnCurrentThread begins.
		/// </summary>
		private Thread _backgroundThread = Thread.CurrentThread;
		private SynchronizationContext _previousContext;

		public event EventHandler<EventArgs> ContextStarted;
		public event EventHandler<EventArgs> ContextTerminated;

		public string Name { get; private set; }

		public SingleThreadSynchronizationContext(string name)
		{
			Name = name;
		}

		public override void Post(SendOrPostCallback d, object state)
		{
			if (d == null)
				throw new ArgumentNullException("d");
			// The counter goes up before the item is queued, so the debugger display never shows a
			// negative count. Once Complete has been called the queue takes no more items, and a
			// callback posted after that (an await resuming after the loop ended) runs on the thread pool.
			Interlocked.Increment(ref _numOutstandingOperations);
			try
			{
				m_queue.Add(new KeyValuePair<SendOrPostCallback, object>(d, state));
			}
			catch (InvalidOperationException)
			{
				Interlocked.Decrement(ref _numOutstandingOperations);
				ThreadPool.QueueUserWorkItem(s => d(s), state);
			}
		}

		/// <summary>
		/// Calls made on the loop thread run inline, because posting and waiting there would block
		/// the only thread that drains the queue.
		/// </summary>
		public override void Send(SendOrPostCallback d, object state)
		{
			if (Thread.CurrentThread == _backgroundThread)
			{
				d(state);
				return;
			}

			Exception capturedException = null;

			using (var executionCompleteEvent = new ManualResetEventSlim(initialState: false))
			{
				// The wrapper records any exception and sets the event in every case, so the
				// waiting caller is always released.
				Post(s =>
				{
					try
					{
						d(s);
					}
					catch (Exception e)
					{
						capturedException = e;
					}
					executionCompleteEvent.Set();
				}, state);

				// Blocks until the loop thread, or the thread pool after Complete, has run the
				// callback.
				executionCompleteEvent.Wait();
			}

			// The callback's exception is rethrown on the caller's thread wrapped in an
			// AggregateException.
			if (capturedException != null)
				throw new AggregateException(capturedException);
		}

		public void RunOnCurrentThread()
		{
			// _running is never cleared, so a context can run its loop only once.
			if (_running)
				throw new Exception($"This synchronization context is already running ({_backgroundThread.ManagedThreadId}/{_backgroundThread.Name})");

			logger.Info("Single threaded synchronization context ({0}) running", this.Name);

			//Setup the env
			_running = true;
			this._backgroundThread = Thread.CurrentThread;

			if (ContextStarted != null)
				ContextStarted(this, EventArgs.Empty);

			try
			{
				// Renaming can fail on a thread that already has a name, which is logged and
				// ignored.
				if(_backgroundThread.Name != Name)
				{
					_backgroundThread.Name = Name;
				}
			}
			catch (Exception e)
			{
				logger.Warn("Unable to set set Name of background thread to {0}", Name, e);
			}

			// Blocks until Complete is called and the queue has been drained; an exception from a
			// work item is logged and the loop continues.
			foreach (var workItem in m_queue.GetConsumingEnumerable())
			{
				// The count drops when an item is taken, before it runs.
				Interlocked.Decrement(ref _numOutstandingOperations);
				logger.Debug("Executing next task on background thread {0}", _backgroundThread.ManagedThreadId);
				try
				{
					workItem.Key(workItem.Value);
				}
				catch (Exception e)
				{
					logger.Error("Synchronization context ({0}): work item threw an unhandled exception", Name, e);
				}
			}

			logger.Info("Single threaded synchronization context ({0}) queue stopped", this.Name);

			//Now terminate the context
			if (ContextTerminated != null)
				ContextTerminated(this, EventArgs.Empty);

			// Handlers are dropped after the termination event so the context does not keep
			// subscribers alive.
			ContextStarted = null;
			ContextTerminated = null;

		}

		public void Complete()
		{
			logger.Info("Single threaded synchronization context ({0}): stopping the queue", this.Name);
			// After this, Post sends new callbacks to the thread pool and the loop ends once the
			// queued items are done.
			m_queue.CompleteAdding();
		}

		public static Task Run(string name, CancellationToken cancellationToken)
		{
			var syncCtx = new SingleThreadSynchronizationContext(name);
			syncCtx._previousContext = SynchronizationContext.Current;
			logger.Info("New single threaded synchronization context ({0}) installed", name);
			SynchronizationContext.SetSynchronizationContext(syncCtx);

			// Cancelling the token completes the queue, which lets the loop finish draining and
			// exit.
			cancellationToken.Register(() =>{
				syncCtx.Complete();
			});

			// LongRunning asks the default scheduler for a dedicated thread, because the loop
			// blocks for the context's whole life.
			return Task.Factory.StartNew(()=>
			{
				SynchronizationContext.SetSynchronizationContext(syncCtx);

				try
				{
					syncCtx.RunOnCurrentThread();
				}
				catch (Exception e)
				{
					logger.Error("Synchronization context ({0}) is shutting down (unhandled exception caught)", name, e);
				}
				finally
				{
					logger.Info("Restoring previous synchronization context.");
					SynchronizationContext.SetSynchronizationContext(syncCtx._previousContext);
				}
			}, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default);
		}

		/// <summary>
		/// Nothing here completes the queue, so the caller must call Complete to end the loop on
		/// the returned thread.
		/// </summary>
		public static Thread Run(string name)
		{
			var syncCtx = new SingleThreadSynchronizationContext(name);
			syncCtx._previousContext = SynchronizationContext.Current;
			logger.Info("New single threaded synchronization context ({0}) installed", name);
			SynchronizationContext.SetSynchronizationContext(syncCtx);


			var thread = new Thread(pts =>
			{
				SynchronizationContext.SetSynchronizationContext(syncCtx);
				var ctx = (SingleThreadSynchronizationContext)pts;

				try
				{
					syncCtx.RunOnCurrentThread();
				}
				catch (Exception e)
				{
					logger.Error("Synchronization context ({0}) is shutting down (unhandled exception caught)", name, e);
				}
				finally
				{
					logger.Info("Restoring previous synchronization context.");
					SynchronizationContext.SetSynchronizationContext(syncCtx._previousContext);
				}
			})
			{ IsBackground = true };

			thread.Start(syncCtx);

			return thread;

		}
	}
}
