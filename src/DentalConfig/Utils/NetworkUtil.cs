/*
 * Helpers for classifying paths and probing network hosts. One maps a drive letter to its remote
 * name through WNetGetConnection from mpr.dll. Others tell UNC paths and network drives from local
 * ones using Uri and DriveInfo, and one checks whether a host accepts a TCP connection on port 139
 * within a timeout. The methods share no state.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace DentalConfig.Utils
{
    public class NetworkUtil
    {
        #region NetworkResolver

        /// <summary>
        /// length is in/out: it carries the buffer capacity in characters going in, and the call
        /// may update it.
        /// </summary>
        [DllImport("mpr.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern int WNetGetConnection(
            [MarshalAs(UnmanagedType.LPTStr)] string localName,
            [MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName,
            ref int length);

        #endregion NetworkResolver

        private enum SYS_ERROR
        {
            ERROR_CONNECTION_UNAVAIL = 1201,
        }

        /// <summary>
        /// A non-zero return code becomes a Win32Exception carrying that code. Zero means
        /// remoteName now holds the remote path of the mapping.
        /// </summary>
        public static OpResult<string> ResolveNetworkDriveLocation(string drive)
        {
            var remoteName = new StringBuilder(512);
            var remoteNameLength = remoteName.Capacity;

            var error = WNetGetConnection(drive, remoteName, ref remoteNameLength);
            if (error != 0)
            {
                return OpResult.FromError<string>(new Win32Exception(error, "WNetGetConnection failed"));
            }

            return OpResult.FromSuccess(remoteName.ToString());
        }

        /// <summary>
        /// The path must be absolute for Uri to parse it. "\\server\share" gives true, while
        /// "C:\dir" parses as a file URI and gives false.
        /// </summary>
        public static bool IsNetworkAddress(string path)
        {
            var uri = new Uri(path);
            return uri.IsUnc;
        }

        /// <summary>
        /// UNC paths are reported as Network directly. Every other path is classified by the drive
        /// of its path root.
        /// </summary>
        public static DriveType GetDriveType(string path)
        {
            if (IsNetworkAddress(path))
                return DriveType.Network;

            var di = new DriveInfo(Path.GetPathRoot(path));
            return di.DriveType;
        }

        /// <summary>
        /// Tri-state result: true for a network drive, null when the root has no drive behind it,
        /// and false for any other drive type. Unlike GetDriveType, it does not check for UNC
        /// paths.
        /// </summary>
        public static bool? IsNetworkDrive(string path)
        {

            var di = new DriveInfo(Path.GetPathRoot(path));
            if (di.DriveType == DriveType.Network)
            {
                return true;
            }
            else if (di.DriveType == DriveType.NoRootDirectory) // drive not mapped yet
            {
                return null;
            }
            return false;
        }


        /// <summary>
        /// PCName is parsed as a URI, so "\\server\share" gives the host "server". A failed DNS
        /// lookup or an empty address list returns false. Only the first resolved address is tried.
        /// </summary>
        public static bool IsFileShareServerOnline(string PCName, int Timeout)
        {
            const int port = 139;//139 is for file sharing and is used here

            var isOnline = false;
            IPAddress[] ipHostInfo = null;
            var uri = new Uri(PCName);

            try
            {
                ipHostInfo = Dns.GetHostAddresses(uri.Host);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return false;
            }

            if (ipHostInfo.Length < 1)
            {
                return false;
            }

            var ipAddress = ipHostInfo[0];
            var ip = IPAddress.Parse(ipAddress.ToString());

            var tcpc = new TcpClient(ip.AddressFamily);

            try
            {

                tcpc.SendTimeout = Timeout;
                tcpc.ReceiveTimeout = Timeout;

                //This can internally do a DNS lookup so calling it without updating the connectivity status
                //can be disastrous in terms of performance and disk spin ups.
                try
                {
                    var ar = tcpc.BeginConnect(ip, port, null, null);
                    // A Timeout of zero or less waits without limit (-1). If the wait times out,
                    // isOnline stays false. EndConnect raises any connection error, which the
                    // catch below logs.
                    if (ar.AsyncWaitHandle.WaitOne(Timeout > 0 ? Timeout : -1))
                    {
                        tcpc.EndConnect(ar);
                        isOnline = true;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex));
                }
            }
            finally
            {
                // Closing in finally releases the client on every path once it has been created,
                // including a timed-out connect.
                tcpc.Close();
            }

            return isOnline;
        }
    }
}
