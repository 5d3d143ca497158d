/*
 * Declares the CAM machine contracts: one for encrypting and decrypting CNC data, one for querying
 * machines, and a cooling type. The flags enum lets DecryptDataFromCAMKernel ask for several data
 * kinds at once and get one stream per kind back.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DentalConfig.CAM
{
    public interface CAMMachineEncryptDecryptCNCInterface
    {
        List<KeyValuePair<CAMMachineEncryptDecryptCNCInterfaceDataFromCAMKernelType, Stream>> DecryptDataFromCAMKernel(string fileName, CAMMachineEncryptDecryptCNCInterfaceDataFromCAMKernelType thisDataTypes);
        bool InitCAMMachineEncryptDecryptCNCInterface();
        void EncryptDataForCAM(string fileName, Stream cncData, Stream xmlData, Stream imgData, Stream gpData);
    }

    [Flags]
    public enum CAMMachineEncryptDecryptCNCInterfaceDataFromCAMKernelType
    {
        /// <summary>
        /// Each kind is one bit; All is 15, the OR of CNC, Xml, Image and GeneralPurpose.
        /// </summary>
        None = 0,
        CNC = 1,
        Xml = 2,
        Image = 4,
        GeneralPurpose = 8,
        All = 15
    }

    public interface CAMMachineInterface : IDisposable
    {
        List<CAMMachine> QueryMachines();
        string VersionString { get; }
        string InterfaceName { get; }
    }

    public enum CoolingType
    {
        Unknown = 0,
        None = 1,
        Water = 2,
        Air = 3
    }
}
