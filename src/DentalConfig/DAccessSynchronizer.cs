/*
 * Serializes work across processes through one shared named mutex. Each DAccessSynchronizer waits
 * on that mutex in its constructor and releases it in Dispose, so a using block around a section
 * makes that section exclusive. InitMutexOnce, meant for startup with the WPF Application, creates
 * the mutex once under a lock and hooks the application's Exit event; a constructor that finds it
 * uncreated runs the same initialization itself. Live instances are tracked through weak
 * references so that ApplicationShutdownInfo can dispose them and close the mutex, after which the
 * shutdown flag makes new instances do nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;
using System.Windows.Automation;

using System.Threading;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Automation.Peers;
using System.Windows.Controls;


namespace DentalConfig
{
    /// <summary>
    /// The wait happens in the constructor, so the lock is held from construction until Dispose and
    /// the type is meant to be used with using.
    /// </summary>
    public class DAccessSynchronizer : IDisposable
    {
        /// <summary>
        /// Shared by all instances; replaced by privateInitMutex and set to null at shutdown, so
        /// readers copy it into a local before use.
        /// </summary>
        static Mutex global_mutex = null;
        /// <summary>
        /// True when the attempt that ended the search created a new mutex rather than opening an
        /// existing one; also forced true after an abandoned or failed wait.
        /// </summary>
        static bool _mutex_created_by_this_app = false;
        static bool _ApplicationStartedInfoWasCalled = false;

        /// <summary>
        /// should be called once at application startup before any other usage.
        /// </summary>
        public static void ApplicationStartedInfo()
        {
            _ApplicationStartedInfoWasCalled = true;
        }

        public bool ApplicationStartedInfoWasCalled { get { return _ApplicationStartedInfoWasCalled; } }

        static object initializeOnceSyncObject = new object();
        /// <summary>
        /// Volatile so InitMutexOnce can test it without the lock; the check is repeated inside the
        /// lock so privateInitMutex runs once.
        /// </summary>
        static volatile bool wasInitialized = false;

        // This event happens when a WPF application shuts down for any reason, including Application.Shutdown calls,
        // user logging off, or operating system shutting down.
        static bool _IsShutdown = false;
        /// <summary>
        /// The name actually used. It may carry a numeric suffix from the search loop or a time
        /// suffix from the fallback, and it is empty for the process-private mutex.
        /// </summary>
        static string global_mutexNameNow = null;
        static System.Windows.Application _initializedApp = null;

        private static void On_AppCurrent_Exit(object sender, System.Windows.ExitEventArgs e) { ApplicationShutdownInfo(); }
        public static bool IsShutdown { get { return _IsShutdown; } }
        /// <summary>
        /// Sets the flag first so constructors that run during shutdown return without locking,
        /// then disposes every instance still alive and closes the mutex.
        /// </summary>
        public static void ApplicationShutdownInfo()
        {
            _IsShutdown = true;

            List<WeakReference> syncsRefs_local;
            lock (syncsRefs)
            {
                // Dispose removes entries from syncsRefs, so iteration runs over a copy;
                // re-entering the same lock inside Dispose works because Monitor locks are
                // reentrant on one thread.
                syncsRefs_local = new List<WeakReference>(syncsRefs);
                foreach (var item in syncsRefs_local)
                {
                    var s = item.Target as DAccessSynchronizer;
                    if (s != null)
                        s.Dispose();
                }
                
                // Cleared before closing so later readers see null instead of a closed handle;
                // close errors are ignored.
                Mutex mut = global_mutex;
                global_mutex = null;

                if (mut != null)
                    try
                    {
                        mut.Close();
                    }
                    catch (Exception) { }
            }

        }

        static void privateInitMutex()
        {
            // After shutdown no mutex is created, which leaves global_mutex null so that
            // constructors return without locking.
            if (_IsShutdown)
                return;
            if (global_mutex != null)
            {
                try
                {
                    global_mutex.Close();
                    global_mutex = null;
                }
                catch (Exception) { }
            }
            try
            {
                Mutex t = null;
                string globalMutexName = "welnodorDAccessSynchronizer";

                bool mutexWasCreated = false;
                try
                {
                    if (DAccessSynchronizerDebugMutex)
                    {
                        Trace.WriteLine("DAccessSynchronizer Initializing Mutex...");
                    }

                    // Grants full control to the Everyone group so that processes running under
                    // other accounts can open the same named mutex.
                    var everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                    var Security = everyone.Translate(typeof(NTAccount)) as NTAccount;
                    MutexSecurity mutSecurity = new MutexSecurity();
                    MutexAccessRule rule = new MutexAccessRule(Security,
                                                        MutexRights.FullControl,
                                                        AccessControlType.Allow);
                    mutSecurity.AddAccessRule(rule);

                    // Tries the base name, then the base name with 1, 2 and so on appended. A name
                    // whose mutex cannot be opened or waited on, for instance because an existing
                    // one denies access, is closed and skipped. Example: if the base name throws,
                    // the name ending in 1 is tried next.
                    for (int i = 0; i < 10000; i++)
                    {
                        try
                        {
                            var name = i == 0 ? globalMutexName : globalMutexName + i;

                            mutexWasCreated = false;
                            if (DAccessSynchronizerDebugMutex)
                            {
                                Trace.WriteLine("DAccessSynchronizer Trying initializing Mutex:" + name);
                            }

                            Mutex mut = new Mutex(false, name, out mutexWasCreated, mutSecurity);

                            try
                            {
                                bool locValue = false;

                                try
                                {
                                    // The wait only probes that the handle is usable, and an
                                    // acquisition is released at once. A 5-second timeout still
                                    // accepts this mutex, because only an exception moves on to
                                    // the next name.
                                    locValue = mut.WaitOne(5000);
                                }
                                catch (AbandonedMutexException)
                                {
                                    // everything ok
                                    mutexWasCreated = true;
                                    // An abandoned mutex is still acquired by this thread, so it
                                    // is released below like a normal acquisition.
                                    locValue = true;
                                }
                                if (locValue)
                                    mut.ReleaseMutex();

                                global_mutexNameNow = name;

                                t = mut;
                                break;

                            }
                            catch (Exception)
                            {
                                if (mut != null)
                                    try { mut.Close(); }
                                    catch (Exception) { }
                                mut = null;
                                // try next 

                                continue;
                            }

                        }
                        catch (Exception)
                        {
                            t = null;
                        }

                    }


                    // Reflects only the attempt that ended the loop.
                    if (mutexWasCreated)
                        _mutex_created_by_this_app = true;
                    else _mutex_created_by_this_app = false;

                    if (DAccessSynchronizerDebugMutex)
                    {
                        Trace.WriteLine("DAccessSynchronizer created ...mutexWasCreated=" + _mutex_created_by_this_app);
                    }
                }
                catch (Exception err)
                {
                    if (DAccessSynchronizerDebugMutex)
                    {
                        Trace.WriteLine("DAccessSynchronizer creation failed ... err. " + err);
                    }
                    // If building the security rule or the loop setup throws, a mutex without
                    // explicit security is made under the base name with the current local time
                    // appended.
                    globalMutexName = globalMutexName + "_" + DateTime.Now;
                    t = new Mutex(false, globalMutexName, out _mutex_created_by_this_app);
                    global_mutexNameNow = globalMutexName;
                }
                global_mutex = t;
            }
            catch (Exception err)
            {
                ErrorReporting.HandleException(new DAccessSynchronizerSyncException("DAccessSynchronizer mutex creation failed", err), false);
            }
            // Reached when no usable mutex came out of the attempts above; the empty name marks
            // this case for GlobalMutexName readers.
            if (global_mutex == null)
            {
                // fallback: mutex only works in local process - but much better than no mutex handling at all.
                global_mutex = new Mutex(false);
                global_mutexNameNow = "";
                _mutex_created_by_this_app = true;

                if (DAccessSynchronizerDebugMutex)
                {
                    Trace.WriteLine("DAccessSynchronizer failed ...creating process private mutex only");
                }

            }
        }

        public static string GlobalMutexName
        {
            get
            {

                return global_mutexNameNow;
            }
        }

        Mutex m_lockedMutex = null;
        public void Dispose()
        {
            Dispose(true);
        }

        static List<WeakReference> syncsRefs = new List<WeakReference>();

        protected void Dispose(bool disposing)
        {
            // Swapping the field to null first makes repeated Dispose calls release only once.
            // ReleaseMutex must run on the thread that acquired the mutex; on another thread it
            // throws and the error is reported instead.
            Mutex m = m_lockedMutex;
            m_lockedMutex = null;

            if (m != null)
            {
                try
                {
                    m.ReleaseMutex();

                    global_currentLockingThreadRef = null;
                }
                catch (Exception err)
                {
                    var e = new DAccessSynchronizerSyncException("DAccessSynchronizer-ReleaseError", err);
                    ErrorReporting.HandleException(e, !DAccessSynchronizerDebugMutex);
                }
            }

            lock (syncsRefs)
            {
                // Removing inside foreach is allowed only because the loop breaks right after the
                // removal.
                foreach (var item in syncsRefs)
                {
                    if (object.ReferenceEquals(item.Target, this))
                    {
                        syncsRefs.Remove(item);
                        break;
                    }
                }

            }
        }

        public static void InitMutexOnce(System.Windows.Application app)
        {


            // Removing before adding keeps a single Exit handler when the same application is
            // passed again; a different application is hooked and recorded for the main-thread
            // check in the constructor.
            if (!object.ReferenceEquals(_initializedApp, app))
            {
                if (app != null)
                    if (app != null)
                    {
                        app.Exit -= On_AppCurrent_Exit;
                        app.Exit += On_AppCurrent_Exit;
                    }
                _initializedApp = app;
            }
            // The debug flag can only be turned on here, never off.
            DAccessSynchronizerDebugMutex |= ConfigBase.ApplicationSettings.DAccessSynchronizerDebugMutex;

            InitMutexOnce();
        }

        static void InitMutexOnce()
        {
            if (wasInitialized)
                return;

            // Double-checked: the unlocked test above skips the lock once initialized, and this
            // lock makes concurrent first callers wait for a single privateInitMutex.
            lock (initializeOnceSyncObject)
            {
                if (_IsShutdown)
                    return;
                if (!wasInitialized)
                {
                    privateInitMutex();
                    wasInitialized = true;
                    if (_IsShutdown)
                        return;
                }
            }
        }

        /// <summary>
        /// A zero timeout means the main constructor waits 30 seconds and handles its own errors.
        /// </summary>
        public DAccessSynchronizer() : this(TimeSpan.Zero)
        {
        }

        /// <summary>
        /// Enabled by the command-line switch or when BuildInfo.BuildNumberDay is 0; InitMutexOnce
        /// can also enable it from application settings.
        /// </summary>
        static bool DAccessSynchronizerDebugMutex = System.Environment.CommandLine.Contains("/DAccessSynchronizerDebugMutex") || BuildInfo.BuildNumberDay == 0;

        public DAccessSynchronizer(TimeSpan manualTimeoutSecondsAndSelfExceptionCatch)
        {


            lock (syncsRefs)
            {
                if (_IsShutdown)
                    return;
            }
            // Shutdown can start between the locked check and here; under a debugger this case
            // throws so that use after shutdown becomes visible.
            if (_IsShutdown)
            {
                if (Debugger.IsAttached)
                    throw new DAccessSynchronizerAfterShutdownException();

                return;
            }

            if (!wasInitialized)
            {
                if (BuildInfo.BuildNumberDay == 0)
                {
                    Trace.WriteLine("Please call InitMutexOnce on application startup before using DAccessSynchronizer");

                }
                InitMutexOnce();
            }
            if (global_mutex == null)
                return;

            try
            {
                var m = global_mutex;
                if (m == null)
                    return;


                if (DAccessSynchronizerDebugMutex)
                {
                    Trace.WriteLine("DAccessSynchronizer invoking WaitOne");
                }

                // Advisory only: a trace message is written for calls from a thread other than the
                // dispatcher's, and execution continues.
                if (BuildInfo.BuildNumberDay == 0 && _initializedApp != null)
                    if (!_initializedApp.Dispatcher.CheckAccess())
                        if (BuildInfo.BuildNumberDay == 0)
                        {
                            Trace.WriteLine("Please use DAccessSynchronizer only from Applications Main Thread (otherwise abonded mutexes could appear). Use System.Windows.Application.Current.Dispatcher.Invoke() to run small parts of program in main thread. ");
                        }


                // Registered before waiting so that a shutdown during the wait can still find and
                // dispose this instance.
                lock (syncsRefs)
                {
                    syncsRefs.Add(new WeakReference(this));
                }

                // A positive timeout is used as given; zero or negative falls back to 30 seconds.
                // Example: TimeSpan.FromSeconds(5) waits 5 seconds, and a timeout throws a
                // DAccessSynchronizerSyncException that the catch below rethrows.
                try
                {
                    // try to lock mutex
                    if (m.WaitOne(manualTimeoutSecondsAndSelfExceptionCatch.TotalMilliseconds > 0 ? manualTimeoutSecondsAndSelfExceptionCatch : new TimeSpan(0, 0, 30)))
                    {
                        global_currentLockingThreadRef = new WeakReference(Thread.CurrentThread);
                        this.m_lockedMutex = m;
                    }
                    else
                        throw new DAccessSynchronizerSyncException("DAccessSynchronizer-Timeout");
                }
                catch (AbandonedMutexException)
                {
                    // indicates a normal termination of a process (which had the mutex locked but didn't release it with ReleaseMutex)
                    global_currentLockingThreadRef = new WeakReference(Thread.CurrentThread);

                    this.m_lockedMutex = m;
                    _mutex_created_by_this_app = true;
                }
            }
            catch (Exception err)
            {

                // With a positive timeout, sync exceptions reach the caller. Otherwise any error,
                // including a timeout after 30 seconds, ends with m_lockedMutex set to a new
                // unnamed mutex owned by this thread. IsLocked is then true and Dispose releases
                // that mutex instead of the shared one, and the error is reported.
                if (manualTimeoutSecondsAndSelfExceptionCatch.TotalMilliseconds > 0)
                    if (err is DAccessSynchronizerSyncException)
                        throw;

                // Releases the mutex carried by an AbandonedMutexException, reporting any release
                // failure.
                var abandonedMut = err as AbandonedMutexException;
                if (abandonedMut != null)
                    if (abandonedMut.Mutex != null)
                    {
                        try
                        {
                            abandonedMut.Mutex.ReleaseMutex();
                        }
                        catch (Exception e)
                        {
                            ErrorReporting.HandleException(e, true);
                        }
                    }

                m_lockedMutex = new Mutex(true);
                _mutex_created_by_this_app = true;
                global_currentLockingThreadRef = new WeakReference(Thread.CurrentThread);

                var e2 = new DAccessSynchronizerSyncException("DAccessSynchronizer-WaitError:" + err.Message, err);
                ErrorReporting.HandleException(e2, !DAccessSynchronizerDebugMutex);
            }

        }

        /// <summary>
        /// Set on each acquisition and cleared on release. The weak reference does not keep a
        /// finished thread alive, so the debug properties return null once that thread is
        /// collected.
        /// </summary>
        static System.WeakReference global_currentLockingThreadRef = null;
        public static Thread DebugCurrentLockingThread { get { var w = global_currentLockingThreadRef; if (w == null) return null; var t = w.Target as System.Threading.Thread; return t; } }
        /// <summary>
        /// Reflects only the holder last recorded in this process, not holders in other processes.
        /// </summary>
        public static bool DebugIsLockedByThisProcess { get { return DebugCurrentLockingThread != null; } }

        /// <summary>
        /// True from a successful or substituted acquisition until Dispose; false when the
        /// constructor returned early, for example after shutdown.
        /// </summary>
        public bool IsLocked { get { return m_lockedMutex != null; } }
    }


}
