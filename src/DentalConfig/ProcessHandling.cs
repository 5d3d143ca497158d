/*
 * Polls a process for exit every 50 ms and, between polls, pumps the calling thread's pending UI
 * messages, so a UI thread that waits here stays responsive.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;

namespace DentalConfig
{
    public static class ProcessHandling
    {
        /// <summary>
        /// Returns once the process has exited, keeping the calling thread's WPF or WinForms messages moving meanwhile; swallows every exception.
        /// </summary>
        public static void WaitForExit_SafeWithoutMessageStallAndException(Process p)
        {
            try
            {
                Dispatcher dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
                while (!p.WaitForExit(50))
                {
                    if (dispatcher != null)
                    {
                        DispatcherFrame frame = new DispatcherFrame();
                        // The pushed frame ends when the dispatcher reaches this
                        // background-priority item, so all queued work of higher priority runs
                        // first.
                        dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
                        Dispatcher.PushFrame(frame);
                    }
                    else if (System.Windows.Forms.Application.MessageLoop)
                    {
                        System.Windows.Forms.Application.DoEvents();
                    }
                }
            }
            catch (Exception ex)
            {
                // On any exception, including a null process, only the message is traced and the
                // method returns, whether or not the process has exited.
                Trace.WriteLine("ProcessHandling.WaitForExit: " + ex.Message);
            }
        }
    }
}
