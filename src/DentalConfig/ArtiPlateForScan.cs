using System.IO.IsolatedStorage;
using System.Management;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;
using System.Security.Principal;
using System.Web;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

using DentalConfig;


namespace DentalConfig
{
    namespace ScanManager
    {
        /// <summary>
        /// Options for scan files needing an artificial plate.
        /// </summary>
        public enum ArtiPlateForScan { Lower, Upper, Both };
    }
}
