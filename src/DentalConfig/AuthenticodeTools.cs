/*
 * Asks Windows whether a file carries a valid Authenticode signature. IsTrusted marshals a
 * file-info structure and a trust-data structure into unmanaged memory. It calls WinVerifyTrust
 * once to verify and once more with the same data to close the verification state, then frees both
 * blocks in its finally. A missing file, a non-NT platform or any exception gives false.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace DentalConfig
{
    /// <summary>
    /// Authenticode check of a signed file through wintrust.dll WinVerifyTrust; refuses whatever it cannot verify.
    /// </summary>
    public static class AuthenticodeTools
    {
        /// <summary>
        /// The action identifier passed to both WinVerifyTrust calls.
        /// </summary>
        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        /// <summary>
        /// Field order and types must follow the native layout, because cbStruct tells the native
        /// side the size Marshal.SizeOf reports.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_FILE_INFO
        {
            public uint cbStruct;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_DATA
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public UiChoice dwUIChoice;
            public RevocationCheckFlags fdwRevocationChecks;
            public UnionChoice dwUnionChoice;
            public IntPtr pFile;
            public StateAction dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public UIContext dwUIContext;
        }

        [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern uint WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, IntPtr pWVTData);

        /// <summary>
        /// IsTrusted always passes HGlobal; Free must be given the same method that Alloc used.
        /// </summary>
        private static IntPtr Alloc(int size, AllocMethod method)
        {
            return method == AllocMethod.HGlobal ? Marshal.AllocHGlobal(size) : Marshal.AllocCoTaskMem(size);
        }

        private static void Free(IntPtr p, AllocMethod method)
        {
            // A block that was never allocated is skipped, so finally can run after an early
            // return.
            if (p == IntPtr.Zero)
            {
                return;
            }
            if (method == AllocMethod.HGlobal)
            {
                Marshal.FreeHGlobal(p);
            }
            else
            {
                Marshal.FreeCoTaskMem(p);
            }
        }

        /// <summary>
        /// True only when Windows verifies the file's Authenticode signature; false for anything else.
        /// </summary>
        public static bool IsTrusted(string fileName)
        {
            const AllocMethod alloc = AllocMethod.HGlobal;
            IntPtr pFile = IntPtr.Zero;
            IntPtr pData = IntPtr.Zero;
            try
            {
                // This check returns before any allocation, so finally finds both pointers still
                // zero.
                if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName)
                    || Environment.OSVersion.Platform != PlatformID.Win32NT)
                {
                    return false;
                }
                WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO
                {
                    cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)),
                    pcwszFilePath = fileName
                };
                pFile = Alloc(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)), alloc);
                Marshal.StructureToPtr(fileInfo, pFile, false);
                WINTRUST_DATA data = new WINTRUST_DATA
                {
                    cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA)),
                    dwUIChoice = UiChoice.NoUI,
                    fdwRevocationChecks = RevocationCheckFlags.None,
                    dwUnionChoice = UnionChoice.File,
                    pFile = pFile,
                    dwStateAction = StateAction.Verify,
                    dwUIContext = UIContext.Execute
                };
                pData = Alloc(Marshal.SizeOf(typeof(WINTRUST_DATA)), alloc);
                Marshal.StructureToPtr(data, pData, false);
                // A window handle of -1 tells WinVerifyTrust there is no interactive user, and
                // NoUI keeps any dialog from showing.
                uint result = WinVerifyTrust((IntPtr)(-1), WINTRUST_ACTION_GENERIC_VERIFY_V2, pData);

                // The structure is read back because the verify call filled hWVTStateData, which
                // the Close call needs in order to release that state.
                data = (WINTRUST_DATA)Marshal.PtrToStructure(pData, typeof(WINTRUST_DATA));
                data.dwStateAction = StateAction.Close;
                // Passing true lets the marshaler release whatever the earlier copy at pData held
                // before it is overwritten.
                Marshal.StructureToPtr(data, pData, true);
                WinVerifyTrust((IntPtr)(-1), WINTRUST_ACTION_GENERIC_VERIFY_V2, pData);
                // Zero is the only success code; every other result means the file is not trusted.
                return result == 0;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (pData != IntPtr.Zero)
                {
                    // DestroyStructure frees memory the marshaler allocated for the structure's
                    // fields, such as the path string in WINTRUST_FILE_INFO, before the block
                    // itself is freed.
                    Marshal.DestroyStructure(pData, typeof(WINTRUST_DATA));
                }
                Free(pData, alloc);
                if (pFile != IntPtr.Zero)
                {
                    Marshal.DestroyStructure(pFile, typeof(WINTRUST_FILE_INFO));
                }
                Free(pFile, alloc);
            }
        }
    }
}
