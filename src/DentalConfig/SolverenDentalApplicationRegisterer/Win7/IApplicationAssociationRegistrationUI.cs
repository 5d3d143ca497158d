using System.Runtime.InteropServices;

namespace DentalConfig.SolverenDentalApplicationRegisterer.Win7
{
    /// <summary>
    /// COM interface of the Windows "Set Program Associations" dialog.
    /// </summary>
    [ComImport]
    [Guid("1F76A169-F994-40AC-8FC8-0959E8874710")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IApplicationAssociationRegistrationUI
    {
        [PreserveSig]
        HResult LaunchAdvancedAssociationUI([MarshalAs(UnmanagedType.LPWStr)] string pszAppRegistryName);
    }
}
