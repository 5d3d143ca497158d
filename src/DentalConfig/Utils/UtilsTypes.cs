/*
 * Holds the XML conversion contract, a scanner-name check delegate and a native string comparison.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Xml;

namespace DentalConfig.Utils
{
    public interface IXmlConvertible
    {
        bool IsConvertible { get; }
        XmlConvertibleWriteType WriteType { get; }
        string GetObjectAsXML();
        void WriteObjectInNode(XmlElement xmlElement);
    }

    public delegate bool IsForbiddenScannerNameCheckDelegate(string scannerName, out DateTime? trialPeriodEnd);

    [SuppressUnmanagedCodeSecurity]
    internal static class SafeNativeMethods
    {
        /// <summary>
        /// StrCmpLogicalW compares runs of digits as numbers, so file2 sorts before file10; it
        /// returns a negative, zero or positive value. SuppressUnmanagedCodeSecurity skips the
        /// runtime's security stack walk on each call.
        /// </summary>
        [DllImport("shlwapi.dll", EntryPoint = "StrCmpLogicalW", CharSet = CharSet.Unicode)]
        public static extern int StrCmpLogicalW(string psz1, string psz2);
    }

    public enum XmlConvertibleWriteType
    {
        String = 0,
        Node = 1
    }
}
