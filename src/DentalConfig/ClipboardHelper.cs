/*
 * Copies text to the Windows Forms clipboard from any thread.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace DentalConfig
{
    public static class ClipboardHelper
    {
        /// <summary>
        /// Puts text on the clipboard, retrying while another program holds it; with notifyUser a failure is also shown.
        /// </summary>
        public static void SetClipboardData(string text, bool notifyUser)
        {
            // The clipboard needs an STA thread, so from any other apartment the call reruns on a
            // new STA thread and blocks until that thread ends.
            if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)
            {
                Thread t = new Thread(() => SetClipboardData(text, notifyUser));
                t.SetApartmentState(ApartmentState.STA);
                t.Start();
                t.Join();
                return;
            }
            try
            {
                // Null becomes an empty string. Passing true keeps the data after the program
                // exits, and up to 10 retries 100 ms apart cover a clipboard held by another
                // process.
                System.Windows.Forms.Clipboard.SetDataObject(text ?? "", true, 10, 100);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ClipboardHelper: copying to the clipboard failed: " + ex.Message);
                if (notifyUser)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }
            }
        }
    }
}
