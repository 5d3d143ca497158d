/*
 * Reads a text resource embedded in the calling assembly, trims it, and passes it to
 * ErrorReporting.AddMetaData under the key "ErrorReportingStaticInfo", so error reports carry
 * build details.
 */
using System;
using System.IO;
using System.Reflection;

namespace DentalConfig
{
    internal static class ErrorReportingStaticInfo
    {
        private static string InfoString
        {
            get
            {
                try
                {
                    // Any failure here, such as the resource being absent, makes the getter return
                    // the literal "ERROR" instead of throwing.
                    Assembly a = Assembly.GetCallingAssembly();
                    using (StreamReader stream = new StreamReader(a.GetManifestResourceStream($"{nameof(DentalConfig)}.{nameof(ErrorReportingStaticInfo)}.txt")))
                    {
                        string infoString = stream.ReadToEnd();
                        infoString = infoString.Trim('\n', '\r', ' ');
                        return infoString;
                    }
                }
                catch (Exception)
                {
                    return "ERROR";
                }
            }
        }

        public static void AddMetaData()
        {
            ErrorReporting.AddMetaData(nameof(ErrorReportingStaticInfo), InfoString);
        }
    }
}
