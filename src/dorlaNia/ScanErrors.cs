/*
 * Obsolete error codes grouped into numeric bands: the thousands hold strategy, scanner and
 * file-handling codes, and the ten-thousands hold system I/O and other codes. Because of the
 * Obsolete attribute, every reference draws a compiler warning.
 */
using System;

namespace dorlaNia
{
    /// <summary>
    /// Enum for error handling, returned by methods of Scan instead of Exceptions.
    /// </summary>
    [Obsolete]
    public enum ScanErrors
    {
        Unknown = -1,
        /// <summary>
        /// None is zero, so default(ScanErrors) and any uninitialized field read as no error.
        /// </summary>
        None = 0,

        # region 1XXX - for strategies
        UnsupportedStrategy = 1000,
        # endregion

        # region 2XXX - for Scanner
        ScannerNotInitialized = 2000,
        ScannerInitializationFailed = 2001,
        # endregion

        # region 3XXX - File handling
        TempSTLFileCannotRemove = 3000,
        TempSTLFileAfterScanNotFound = 3001,
        TempSTLFileAfterScanCannotCopyToDescFile = 3002,
        # endregion

        # region 10XXX - System erros (IOException)
        IO_AccessDenied = 10001,
        # endregion

        # region 20XXX - Other
        ExternalAbort = 20001
        # endregion
    }
}
