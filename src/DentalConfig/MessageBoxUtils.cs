/*
 * Instead of opening a blocking dialog, this code builds a text report of the attempted dialog.
 * When auto-exit is configured, the report goes to standard error and the process shuts down with
 * the configured error code; otherwise it goes to trace output and execution continues.
 * LogShowMsgBox gathers the argument lines and can put a short call stack first.
 * ListToMultilineSeparated then frames each entry between separator lines.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.Text;
using System;
using DentalConfig.Utils;

namespace DentalConfig
{
    public static class MessageBoxUtils
    {
        #region messageboxes

        /// <summary>
        /// className is only inserted into the message text. Each element of args becomes one
        /// framed line of the report.
        /// </summary>
        public static void LogShowMsgBox(string className, bool includeCallStack, params string[] args)
        {
            var lines = args.ToList();

            if (includeCallStack)
            {
                // Two frames are skipped: inside GetCallStack, frame 0 is GetCallStack and frame 1
                // is this method, so scanning starts at this method's caller. Inserting at index 0
                // puts the stack before the argument lines.
                lines.Insert(0, GetCallStack(2));
            }

            var msg = string.Format("App tried to open a {0} which would block AutoRun-feature, details following:\n", className) +
                      ListToMultilineSeparated(lines);


            if (ConfigBase.ApplicationSettings.AutoExit)
            {
                Console.Error.WriteLine(msg);
                // The text is flushed before the shutdown call so that it is written out before
                // the process ends.
                Console.Error.Flush();
                ConfigBase.HardShutdownAndExit(ConfigBase.ApplicationSettings.AutoExitErrorCode, true);
            }
            else
            {
                Trace.WriteLine(msg);
            }
        }

        /// <summary>
        /// The output opens with a separator, and each entry is followed by one. For example, ["a",
        /// "", "b"] gives sep, a, sep, sep, b, sep, because an empty entry still adds its
        /// separator. A null or empty list gives two separator lines.
        /// </summary>
        public static string ListToMultilineSeparated(List<string> list, string lineSeparation = "---------------------------")
        {
            var messageBuilder = new StringBuilder();

            messageBuilder.AppendLine(lineSeparation);
            if (list == null || list.Count == 0)
            {
                messageBuilder.AppendLine(lineSeparation);
            }
            else
            {
                foreach (var line in list)
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        messageBuilder.AppendLine(line);
                    }
                    messageBuilder.AppendLine(lineSeparation);
                }
            }

            return messageBuilder.ToString();
        }

        public static string ListToMultilineSeparated(params string[] args)
        {
            return ListToMultilineSeparated(args.ToList());
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Skips framesToSkip frames and then looks for the first frame whose method is not named
        /// "Show". From there it lists at most maxFramesToInclude frames as "DeclaringType.Method".
        /// With 10 frames, a skip of 2 and a Show method in frame 2, frames 3 through 7 are listed.
        /// </summary>
        private static string GetCallStack(int framesToSkip, int maxFramesToInclude = 5)
        {
            var outcome = new StringBuilder();
            var stackTrace = new StackTrace();
            try
            {
                StackFrame frame;
                for (var idx = framesToSkip; idx < stackTrace.FrameCount; idx++)
                {

                    frame = stackTrace.GetFrame(idx);
                    // Only leading Show frames are passed over. Once listing starts, later frames
                    // are included whatever their names.
                    if (!frame.GetMethod().Name.Equals("Show"))
                    {
                        outcome.AppendLine("Call stack discovered:");
                        for (var stackIdx = idx; stackIdx < Math.Min(stackTrace.FrameCount, idx + maxFramesToInclude);
                             stackIdx++)
                        {
                            frame = stackTrace.GetFrame(stackIdx);
                            var method = frame.GetMethod();
                            outcome.AppendLine(string.Format("{0}.{1}", method.DeclaringType.FullName, method.Name));
                        }
                        break;
                    }
                }
            }
            catch (Exception)
            {
                // Partial text is dropped so that the placeholder below replaces it rather than
                // following it.
                outcome.Clear();
            }

            // This is also reached when no frame qualifies, for example when every frame after the
            // skipped ones is a Show method.
            if (outcome.Length == 0)
            {
                outcome.AppendLine("(unable to retrieve call stack)");
            }


            return outcome.ToString();
        }

        #endregion
    }
}
