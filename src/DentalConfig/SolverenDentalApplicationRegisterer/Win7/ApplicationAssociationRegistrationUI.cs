/*
 * Binds a COM class by GUID; PreserveSig makes LaunchAdvancedAssociationUI return its HRESULT
 * instead of throwing.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DentalConfig.SolverenDentalApplicationRegisterer.Win7
{
    [ComImport]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("1968106D-F3B5-44CF-890E-116FCB9ECEF1")]
    internal class ApplicationAssociationRegistrationUI : IApplicationAssociationRegistrationUI
    {
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public extern HResult LaunchAdvancedAssociationUI(string pszAppRegistryName);
    }

    /// <summary>
    /// The uint base lets 0x80070057, whose top bit is set, be written without a negative literal.
    /// </summary>
    internal enum HResult : uint
    {
        S_OK = 0x00000000,
        E_INVALIDARG = 0x80070057
    }
}
