/*
 * Keeps a count of running background tasks that is shared by every AsyncTaskRunningIndicator:
 * each indicator adds one when it is created, removes one the first time it is disposed, and holds
 * an hourglass object until then. When the count drops back to zero, the AsyncTasksFinished event
 * is raised while _AsyncTasksFinishedRunning is true, so a constructor can tell that a task was
 * started from inside that event. Derived classes decide how work is actually run through the two
 * callFuncAsync methods. DeadlockCancelException can append the stack traces of given threads when
 * a setting allows it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Diagnostics;
using System.Windows.Interop;
using DentalGUIHelper;

namespace DentalConfig
{
	/// <summary>
	/// Tracking the async running state of many helper methods is taking over the whole source code!
	/// To fix this, we could also intercept the async/await keywords and allow client code to track the come and go of async tasks.
	/// Needs further investigation.
	/// </summary>
	public abstract class AsyncAwaitHelperBase
	{
		/// <summary>
		/// Raised on whatever thread disposes the indicator whose decrement brings the count to
		/// zero.
		/// </summary>
		public static event EventHandler AsyncTasksFinished;

        /// <summary>
        /// Read without a lock, so the value is only a snapshot while indicators are created or
        /// disposed on other threads.
        /// </summary>
        public static int TotalAsyncTasksRunning
        {
            get { return _TotalAsyncTasksRunning; }
        }

		#region ApplicationDeadLockRetryAware

		/// <summary>
		/// contains the exact set of threads which had been used when starting asyncworkers
		/// </summary>
		protected HashSet<Thread> threadsInUse = new HashSet<Thread>();

		/// <summary>
		/// thrown when users press the cancel button 
		/// </summary>
		public class DeadlockCancelException : Exception
		{
			public DeadlockCancelException(string message) : base(message)
			{ }
			/// <summary>
			/// The message is followed by a space and then either nothing or the stack traces, one
			/// after another.
			/// </summary>
			public DeadlockCancelException(string message, IEnumerable<Thread> runningThreads) : base(message + " " + GetCallStacksIfEnabled(runningThreads))
			{ }

			/// <summary>
			/// attaches the stack traces of the given threads if enabled in the settings
			/// </summary>
			static string GetCallStacksIfEnabled(IEnumerable<Thread> threads)
			{
				// With the setting off, no thread is suspended and an empty string is returned.
				if (!ConfigBase.ApplicationSettings.AsyncCancelWaitTimeoutTryGetStackTrace)
					return "";

				string sCallStack = "";
				foreach (Thread t in threads)
				{
					// The StackTrace constructor that takes a Thread needs that thread suspended,
					// and each thread is resumed before the next one is handled.
					t.Suspend();
					StackTrace st = new StackTrace(t, false);
					sCallStack += st.ToString() + "\n";
					t.Resume();
				}
				return sCallStack;
			}
		}

		#endregion //ApplicationDeadLockRetryAware

		#region IAsyncTaskRunningIndicator

		/// <summary>
		/// this convenience class is for more flexiblility/easier use with async/await
		/// it has the format of a simple passive IDisposable so it can be used with the using statement
		/// it keeps track of the number of async tasks currently running (see TotalAsyncTasksRunning)
		/// it holds the given hourglass as long as it is not disposed 
		/// </summary>
		public class AsyncTaskRunningIndicator : IDisposable
		{
			private bool _disposed;
			private IDisposable _hourglass;
			private object _lockObject = new object();

			public AsyncTaskRunningIndicator(bool useBackgroundHourGlassHolder)
			{

                // Counted first so that the check below already includes this task; e.g. with one
                // task running the count becomes 2 and the trace line is written.
                Interlocked.Increment(ref _TotalAsyncTasksRunning);



                // With CustomerID 0, a task started while AsyncTasksFinished is being raised fails
                // an assertion; any other value, including the default -1, only writes a trace
                // line.
                if (CustomerID == 0)
                {
                    Trace.Assert(!_AsyncTasksFinishedRunning, "starting async task while not yet finished cleaning up. This should never happen if all tasks are started from the main thread.");
                }
                else if (_AsyncTasksFinishedRunning)
                {
                    Trace.WriteLine("starting async task while not yet finished cleaning up. This should never happen if all tasks are started from the main thread.");
                }

                if (_TotalAsyncTasksRunning > 1)
                {
                    Trace.WriteLine(_TotalAsyncTasksRunning.ToString() + " async tasks are running simultaneously.");
                }

                if (useBackgroundHourGlassHolder)
                    _hourglass = new BackgroundHourGlassHolder();
                else _hourglass = new HourGlassHolder();
            }

			/// <summary>
			/// cancel itself - thread-save
			/// </summary>
			public void Dispose()
			{
                EventHandler temp;
				// Under the lock only the first Dispose call gets past, so each indicator
				// decrements the shared count exactly once.
				lock (_lockObject)
				{
					if (_disposed)
						return;
					_disposed = true;
				}
				if (_hourglass != null)
				{
					_hourglass.Dispose();
					_hourglass = null;
				}
                // Only the call that reaches zero raises the event; e.g. with two indicators, the
                // first dispose goes 2 to 1 and does nothing, and the second goes 1 to 0 and
                // raises it.
                if (Interlocked.Decrement(ref _TotalAsyncTasksRunning) == 0)
				{
                    try
                    {
                        // The flag is true only while the handlers run and is cleared in finally
                        // even if a handler throws, so an indicator created from a handler is
                        // caught by the constructor check.
                        _AsyncTasksFinishedRunning = true;
                        // Copying to a local stops an unsubscribe between the null check and the
                        // call from leaving a null delegate.
                        temp = AsyncTasksFinished;
                        if (temp != null)
                            temp(this, EventArgs.Empty);
                    }
                    finally
                    {
                        _AsyncTasksFinishedRunning = false;
                    }
                }
			}
		};
        #endregion //IAsyncTaskRunningIndicator

        /// <summary>
        /// Shared by all indicators and changed only through Interlocked.
        /// </summary>
        protected static int _TotalAsyncTasksRunning = 0;
        public static bool _AsyncTasksFinishedRunning = false;
        public static int CustomerID = -1;
        public abstract Task<T> callFuncAsync<T>(Func<T> func);
        public abstract Task callFuncAsync(Action func);
    }
}
