/*
 * Reads switches of the form /Name="value" from the process command line. Switch names match
 * case-insensitively, while values keep their original casing. Each method searches an uppercase
 * copy and uses the positions found there to cut the value from the original line; this works
 * because invariant upper-casing keeps every character in place. ExecutionPath and Key are single
 * strings, Extensions is split on semicolons, and /Register and /Unregister are plain flags.
 */
using System;

namespace DentalConfig.SolverenDentalApplicationRegisterer
{
    public class CommandLineHelper
    {
        /// <summary>
        /// Extract the executionPath from the commandLine.
        /// </summary>
        /// <returns></returns>
        public static string ExtractExecutionPathFromCommandLine()
        {
            string commandLine = Environment.CommandLine + " ";
            string commandLineUpper = commandLine.ToUpperInvariant();

            return ExtractExecutionPathFromCommandLine(commandLine, commandLineUpper);
        }

        private static string ExtractExecutionPathFromCommandLine(string commandLine, string commandLineUpper)
        {
            // The leading space means the switch must follow whitespace, so it is not matched
            // inside a longer argument. The quote at the end of the key means the value must be
            // quoted.
            string key = " /ExecutionPath=\"";
            string keyUpper = key.ToUpperInvariant();

            // An absent switch yields "".
            string execPath = "";

            if (commandLineUpper.Contains(keyUpper))
            {
                int start = commandLineUpper.IndexOf(keyUpper) + key.Length;
                // Only the first occurrence of the switch is used. end is the offset of the
                // closing quote from the value start, so it doubles as the value length: '
                // /ExecutionPath="C:\App\x.exe" ' gives C:\App\x.exe.
                int end = commandLineUpper.Substring(start).IndexOf("\"");
                execPath = commandLine.Substring(start, end);
            }

            return execPath;
        }

        /// <summary>
        /// Extract the extensionsString from the commandLine.
        /// </summary>
        /// <returns>Returns extensions each in index of the array</returns>
        public static string[] ExtractExtensionsFromCommandLine()
        {
            string commandLine = Environment.CommandLine + " ";
            string commandLineUpper = commandLine.ToUpperInvariant();
            return ExtractExtensionsFromCommandLine(commandLine, commandLineUpper);
        }

        private static string[] ExtractExtensionsFromCommandLine(string commandLine, string commandLineUpper)
        {
            string key = " /Extensions=\"";
            string keyUpper = key.ToUpperInvariant();

            string[] exts = new string[] { };

            if (commandLineUpper.Contains(keyUpper))
            {
                int start = commandLineUpper.IndexOf(keyUpper) + key.Length;
                int end = commandLineUpper.Substring(start).IndexOf("\"");
                string exten = commandLine.Substring(start, end);
                // Example: /Extensions=".stl;.ply" gives [".stl", ".ply"]. Empty parts between
                // semicolons are kept as empty strings.
                exts = exten.Split(';');
            }
            else
            {
                // Without the switch, a message is written to the console and the call blocks
                // until a line is read; an empty array is then returned.
                Console.WriteLine("You need to specify extensions to register");
                Console.ReadLine();
            }

            return exts;
        }

        /// <summary>
        /// An optional key (not to be confused with registration-key)
        /// </summary>
        /// <returns>An optional key</returns>
        public static string ExtractKeyFromCommandLine()
        {
            string commandLine = Environment.CommandLine + " ";
            string commandLineUpper = commandLine.ToUpperInvariant();
            return ExtractKeyFromCommandLine(commandLine, commandLineUpper);
        }

        private static string ExtractKeyFromCommandLine(string commandLine, string commandLineUpper)
        {
            string key = " /Key=\"";
            string keyUpper = key.ToUpperInvariant();

            // Unlike the other values, an absent key yields null rather than "".
            string argKey = null;

            if (commandLineUpper.Contains(keyUpper))
            {
                int start = commandLineUpper.IndexOf(keyUpper) + key.Length;
                int end = commandLineUpper.Substring(start).IndexOf("\"");
                argKey = commandLine.Substring(start, end);
            }

            return argKey;
        }

        public static bool IsRegisterCommand
        {
            get
            {
                // Matches case-insensitively and only as a space-delimited word, so an argument
                // such as /RegisterX does not count.
                return (Environment.CommandLine + " ").ToUpperInvariant().Contains(" /Register ".ToUpperInvariant());
            }
        }

        public static bool IsUnegisterCommand
        {
            get
            {
                return (Environment.CommandLine + " ").ToUpperInvariant().Contains(" /Unregister ".ToUpperInvariant());
            }
        }
    }
}
