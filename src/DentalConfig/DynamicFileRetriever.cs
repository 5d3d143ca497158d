using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Diagnostics;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using DentalConfig.Utils;
using welnodor;
using welnodor.Maintenance;

namespace DentalConfig
{
    /// <summary>
    /// This class takes care of retrieving new versions of certain files
    /// On usage, the UpdateHelper will be called as process
    /// <para>Uses <see cref="ConfigBase.ApplicationSettings.DynamicUpdateServerPrefix"/> to check if feature is needed.  </para>
    /// </summary>
    public class DynamicFileRetriever
    {
        /// <summary>
        /// Held around each HEAD request and, nested inside LaunchUpdateHelperSyncObject, around
        /// the update helper run, so only one network check or helper run happens at a time. Every
        /// place shown that holds both locks takes LaunchUpdateHelperSyncObject first.
        /// FindPackagesWithUpdates holds the sync object while the version check takes this lock,
        /// so that order matters.
        /// </summary>
        private static readonly object WebAccessLock = new object();

        /// <summary>
        /// Synchronization for parallel executions
        /// </summary>
        public static object LaunchUpdateHelperSyncObject = new object();

        /// <summary>
        /// Result of a package version check
        /// </summary>
        public enum VersionCheckResult
        {
            /// <summary>
            /// Package was not installed before, neither Package.dsx.date nor Package.dll which are distribution files would exist
            /// </summary>
            NotInstalled,

            /// <summary>
            /// The remote package install version is up to date
            /// </summary>
            VersionUpToDate,

            /// <summary>
            /// A new version is available
            /// </summary>
            NewVersionAvailable,

            /// <summary>
            /// Server didn't answer or was down
            /// </summary>
            ServerError,

            /// <summary>
            /// The requested package was not found on the server.
            /// </summary>
            ServerPackageNotFound,

            /// <summary>
            /// Missing Files
            /// </summary>
            MissingFiles,

            /// <summary>
            /// Package is Installed
            /// </summary>
            Installed,

            /// <summary>
            /// Special case on CheckForLatestAvailableVersion: Update-Package has to be offered to the user, but was not installed before.
            /// </summary>
            NotInstalledButDownloadAvailable
        };

        /// <summary>
        /// If you just call one package name, this is your starting point
        /// </summary>
        /// <param name="packagename"></param>
        /// <param name="askUser">true if user shall be asked even if package does not exist yet</param>
        /// <param name="installIfPackageWasNotInstalledBefore">true if package shall be installed even if not installed before</param>
        /// <param name="alwaysAskToInstallEvenWhenUpToDate">true if package installation shall be offered even if package update is not needed</param>
        /// <returns>true if package exists after this</returns>
        public static bool? CheckForLatestAvailableVersionAndApplyUpdate(string packagename, bool askUser, bool installIfPackageWasNotInstalledBefore, bool alwaysAskToInstallEvenWhenUpToDate)
        {
            // An empty name yields null. The same null is returned below for a cancelled install
            // prompt or a failed helper run, so callers cannot tell these cases apart.
            if (string.IsNullOrEmpty(packagename))
            {
                return null;
            }

            Trace.WriteLine("DynamicFileRetriever.CheckForLatestAvailableVersionAndApplyUpdate is called for packageName=" + packagename + " askUser=" + askUser + " installIfPackageWasNotInstalledBefore=" + installIfPackageWasNotInstalledBefore + " alwaysAskToInstallEvenWhenUpToDate=" + alwaysAskToInstallEvenWhenUpToDate);

            // Only a holder for the out parameter; the server date written into it is not used in
            // this method.
            DateTime today = DateTime.MinValue;

            // installIfPackageWasNotInstalledBefore also serves as
            // checkEvenIfPackageIsNotInstalled. When it is false, a package without a version file
            // comes back as NotInstalled and ends in the 'something went wrong' branch, returning
            // false. When it is true, the server is queried anyway and such a package comes back
            // as NotInstalledButDownloadAvailable.
            VersionCheckResult checkResult = CheckForLatestAvailableVersion(packagename, out today, installIfPackageWasNotInstalledBefore);

            // Packages that are not installed go on to the prompt only when installing new
            // packages is allowed; otherwise the result is false.
            if (checkResult == VersionCheckResult.NotInstalledButDownloadAvailable || checkResult == VersionCheckResult.MissingFiles)
            {
                if (!installIfPackageWasNotInstalledBefore)
                {
                    return false; // package not installed, but updating not required
                }
            }
            else
            {
                // Remaining results: NewVersionAvailable falls through to the prompt.
                // VersionUpToDate or Installed returns true unless
                // alwaysAskToInstallEvenWhenUpToDate forces a re-offer. NotInstalled, ServerError
                // and ServerPackageNotFound return false.
                if (checkResult != VersionCheckResult.NewVersionAvailable)
                {
                    if (checkResult == VersionCheckResult.VersionUpToDate
                        || checkResult == VersionCheckResult.Installed)
                    {
                        if (!alwaysAskToInstallEvenWhenUpToDate)
                        {
                            return true; // was already installed, and no update needed
                        }
                    }
                    else
                    {
                        if (checkResult != VersionCheckResult.NewVersionAvailable)
                        {
                            return false; // something went wrong
                        }
                    }
                }
            }

            // Only a real update gets the update wording; a missing package and a re-offer of an
            // up-to-date package both use the missing-package wording.
            string questionusertext =
                checkResult == VersionCheckResult.NewVersionAvailable
                ? ConfigBase.Translation["PackageUpdateAvailable"]
                : ConfigBase.Translation["MissingPackageInformation"];

            // With askUser false the update helper is started without any prompt.
            if (askUser)
            {
                // The prompt shows the chosen text, the package name and the download question,
                // separated by blank lines, with an empty title.
                if (SolverenMessageBox.Show(questionusertext + "\n\n" + packagename + "\n\n" + ConfigBase.Translation["DownloadAndInstallQuestion"], "", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                {
                    // Cancelling tells the cases apart: declining a real update returns false,
                    // while declining an install or a re-offer returns null.
                    if (checkResult == VersionCheckResult.NewVersionAvailable)
                    {
                        return false; // update available but not used by user
                    }

                    return null;
                }
            }

            // Now execute
            bool updateOK = LaunchUpdateHelper(packagename);
            // The helper was given the bare name, so it receives '<url>/<name>.zip'. Only the list
            // overload wraps names in $PACKAGELIST{...}. A non-zero exit code or a launch failure
            // gives null, not false.
            if (!updateOK)
            {
                return null;
            }

            return true;
        }

        /// <summary>
        /// Creates a valid OS-FileName of the version file for an extension.
        /// Visible to module
        /// </summary>
        /// <param name="packagename"></param>
        /// <returns></returns>
        private static string CreatePackageVersionFileName(string packagename)
        {
            if (string.IsNullOrEmpty(packagename))
            {
                return null;
            }

            // Plain concatenation, e.g. packagename "Foo" gives
            // <AppDir>\packages\Foo.packageVersion.
            string fname = ConfigBase.ApplicationSettings.AppDir + "\\packages\\" + packagename + ".packageVersion";
            return fname;
        }

        /// <summary>
        /// Returns all Installed Packages. If no Package is Installed an empty List is returned.
        /// </summary>
        /// <returns></returns>
        public static SortedDictionary<string, DateTime> FindInstalledPackages()
        {
            // Never returns null; a missing packages folder gives an empty dictionary.
            SortedDictionary<string, DateTime> res = new SortedDictionary<string, DateTime>();
            string dir = ConfigBase.ApplicationSettings.AppDir + "\\packages";

            if (!Directory.Exists(dir))
            {
                // no packages available at all
                return res;
            }

            // IsPackageInstalled takes the same lock again on this thread, which C# lock allows.
            // Holding it for the whole scan means the scan cannot run while LaunchUpdateHelper
            // holds this lock around a helper run.
            lock (LaunchUpdateHelperSyncObject)
            {
                // Only the top folder is scanned. The package name is the file name without
                // .packageVersion, e.g. Foo.packageVersion gives Foo.
                foreach (string packageVersionFileName in Directory.GetFiles(dir, "*.packageVersion", SearchOption.TopDirectoryOnly))
                {
                    string packageName = Path.GetFileNameWithoutExtension(packageVersionFileName);
                    DateTime? packageDate = IsPackageInstalled(packageName);
                    // A version file whose text does not parse still counts, with
                    // DateTime.MinValue as its date. Only files that cannot be found or opened are
                    // left out.
                    if (packageDate.HasValue)
                    {
                        res[packageName] = packageDate.Value;
                    }
                }
            }

            return res;

        }

        /// <summary>
        /// Checks all packages in a directory for newer versions if available
        /// Returns a list of package names which have an update available
        /// If Error or stalled, than returns null
        /// </summary>
        /// <returns></returns>
        public static SortedDictionary<string, KeyValuePair<DateTime, DateTime>> FindPackagesWithUpdates()
        {
            // Maps a package name to a pair of (installed date, server date), only for packages
            // whose server copy is newer. Empty means none; null means the server failed.
            SortedDictionary<string, KeyValuePair<DateTime, DateTime>> res = new SortedDictionary<string, KeyValuePair<DateTime, DateTime>>();
            SortedDictionary<string, DateTime> installedPackages = FindInstalledPackages();
            // An empty scan returns the empty result without contacting the server.
            if (installedPackages == null || installedPackages.Count == 0)
            {
                return res;
            }

            // Held for the whole loop, so a helper launch cannot interleave with it. Each version
            // check takes WebAccessLock inside it, the same nesting order that LaunchUpdateHelper
            // uses.
            lock (LaunchUpdateHelperSyncObject)
            {
                foreach (string fname in installedPackages.Keys)
                {
                    DateTime dateserver;
                    // This overload passes checkEvenIfPackageIsNotInstalled=false, so a package
                    // whose version file vanished since the scan reports NotInstalled and is
                    // skipped.
                    VersionCheckResult checkResult = CheckForLatestAvailableVersion(fname, out dateserver);
                    // A single ServerError discards every result gathered so far and returns null,
                    // so a partial list is never returned.
                    if (checkResult == VersionCheckResult.ServerError)
                    {
                        return null;
                    }

                    if (checkResult == DynamicFileRetriever.VersionCheckResult.NewVersionAvailable)
                    {
                        res[fname] = new KeyValuePair<DateTime, DateTime>(installedPackages[fname], dateserver);
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Deletes the package version information from the Installed Extension Property.
        /// This invalidates that a package is installed, so re-check for available version is needed. So only te FileTime-Info is stored in the version file.
        /// If the version file does not exist, this method returns null.
        /// Otherwise true for successful or false for failed.
        /// </summary>
        /// <param name="packagename"></param>
        /// <returns>null if package version did not exist, true for success, false for failure</returns>
        public static bool? InvalidatePackageInstalation(string packagename)
        {
            // Deleting the version file is what marks a package as not installed:
            // IsPackageInstalled then returns null, and ProcessPackages treats the name as
            // missing. The .installed flag file beside it is left in place.
            try
            {
                lock (LaunchUpdateHelperSyncObject)
                {
                    string fname = CreatePackageVersionFileName(packagename);
                    // Null is returned only when the name is valid and the file is absent; any
                    // exception from the delete becomes false in the catch.
                    if (fname != null && !File.Exists(fname))
                    {
                        return null;
                    }

                    File.Delete(fname);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Try to parse a HTTP-Date string
        /// Returns null if invalid
        /// </summary>
        /// <param name="dateHTTPString"></param>
        /// <returns></returns>
        public static DateTime? TryParseHTTPDateString(string dateHTTPString)
        {
            // Every exception from ParseHTTPDateString, including the one for empty input, becomes
            // null.
            try
            {
                return ParseHTTPDateString(dateHTTPString);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Try to parse a HTTP-Date string
        /// Throws exception if invalid
        /// </summary>
        /// <param name="dateHTTPString"></param>
        /// <returns></returns>
        public static DateTime ParseHTTPDateString(string dateHTTPString)
        {
            // Empty input throws before either parse attempt, so the fallback below never sees it.
            if (string.IsNullOrEmpty(dateHTTPString))
            {
                throw new ArgumentNullException("dateHTTPString");
            }

            DateTime dateServer;
            try
            {
                // The first attempt uses invariant-culture formats, which accept the RFC 1123 form
                // used in HTTP Date and Last-Modified headers.
                dateServer = DateTime.Parse(dateHTTPString, CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.None);
                Trace.WriteLine("ParseHTTPDateString succeeded for content '" + dateHTTPString + "' res=" + dateServer);
                return dateServer;
            }
            catch (Exception exc)
            {
                // try normal version
                try
                {
                    // The fallback uses the current culture's formats. A success here is traced as
                    // 'almost failed' but returned just as if the first parse had worked.
                    if (DateTime.TryParse(dateHTTPString, out dateServer))
                    {
                        Trace.WriteLine("ParseHTTPDateString almost failed for content '" + dateHTTPString + "' res=" + dateServer);
                        return dateServer;
                    }
                }
                catch (Exception)
                {
                }

                Trace.WriteLine("ParseHTTPDateString failed for content '" + dateHTTPString + "'. exc=" + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(exc));
                // If both attempts fail, the exception from the invariant parse is rethrown, not
                // anything from the fallback.
                throw;
            }
        }

        /// <summary>
        /// Returns true if the version file exists for a named extension.
        /// Returns false if packagename is zero or empty
        /// Returns the last checked remote version of the extension. If not installed returns DateTime.MinValue
        /// If package information does not exist, returns null
        /// </summary>
        /// <param name="packagename">The unique extension friendly identifier</param>
        /// <returns></returns>
        public static DateTime? IsPackageInstalled(string packagename)
        {
            // Three-way result: null when the name is empty, the version file is missing or cannot
            // be opened; DateTime.MinValue when the file exists but its text is not a date;
            // otherwise the parsed date. Callers treat any non-null value as installed.
            if (string.IsNullOrEmpty(packagename))
            {
                return null;
            }

            Trace.WriteLine("DynamicFileRetriever.IsPackageInstalled is called for packageName=" + packagename);

            DateTime res;
            try
            {
                string fname = CreatePackageVersionFileName(packagename);
                Trace.WriteLine("DynamicFileRetriever.IsPackageInstalled for packageName=" + packagename + " checks  fname=" + fname);
                // Serializes the read with directory scans, invalidation and helper runs that use
                // the same lock.
                lock (LaunchUpdateHelperSyncObject)
                {
                    if (!File.Exists(fname))
                    {
                        Trace.WriteLine("DynamicFileRetriever.IsPackageInstalled for packageName=" + packagename + " fname=" + fname + " is missing, return null");
                        return null;
                    }

                    using (StreamReader sr = File.OpenText(fname))
                    {
                        // Placeholder, so the trace shows a marker when ReadToEnd itself throws
                        // before any text is read.
                        string tos = "<READCRASH>";
                        try
                        {
                            tos = sr.ReadToEnd();
                            res = ParseHTTPDateString(tos);
                        }
                        catch (Exception exc)
                        {
                            Trace.WriteLine("DynamicFileRetriever.IsPackageInstalled for packageName=" + packagename + " fname=" + fname + " exists but parse of its content failed with exc=" + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(exc) + ". Content='" + tos + "' returning DateTime.MinValue");
                            // A corrupt file still counts as installed, but with the lowest
                            // possible date. Any later server date then makes
                            // CheckForLatestAvailableVersion report NewVersionAvailable.
                            return DateTime.MinValue;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Covers failures to open the file, such as access errors. Unlike a parse failure,
                // this reports the package as not installed.
                Trace.WriteLine("DynamicFileRetriever.IsPackageInstalled crashed for packageName=" + packagename + "exc=" + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(exc));
                return null;
            }
            Trace.WriteLine("DynamicFileRetriever.IsPackageInstalled for packageName=" + packagename + " returns " + res);
            return res;
        }

        /// <summary>
        /// This function simply pings the remote server for a given extension.
        /// If nothing else to check or happened and remote server was there this will return Valid
        /// </summary>
        /// <param name="packagename">Pass Path</param>
        /// <returns></returns>
        public static VersionCheckResult CheckForLatestAvailableVersion(string packagename)
        {
            // Shorthand that discards the server date.
            DateTime dateServer;
            return CheckForLatestAvailableVersion(packagename, out dateServer);
        }

        /// <summary>
        /// Passes checkEvenIfPackageIsNotInstalled=false, so a package without a version file
        /// returns NotInstalled before any server contact.
        /// </summary>
        public static VersionCheckResult CheckForLatestAvailableVersion(string packagename, out DateTime dateServer)
        {
            return CheckForLatestAvailableVersion(packagename, out dateServer, false);
        }

        /// <summary>
        /// When the helper executable is missing, this sets DynamicFileRetrieverDisabled to true.
        /// From then on CheckForLatestAvailableVersion answers without the server and
        /// LaunchUpdateHelper refuses to run. Returns true only when the file exists.
        /// </summary>
        public static bool CheckUpdateUpdateHelperErrorExistance(bool showError)
        {
            if (string.IsNullOrEmpty(UpdateHelperExecutable) || !File.Exists(UpdateHelperExecutable))
            {
                // SET DENTAL-CAD Setting to Disable Updates
                ConfigBase.ApplicationSettings.DynamicFileRetrieverDisabled = true;
                if (showError)
                {
                    // Shown only when showError is set; the return value is false either way.
                    SolverenMessageBox.Show("ERROR: Invalid DentalCAD Update-System Installation. The Update Helper executable is missing:" + UpdateHelperExecutable + ". Please set Application-Setting 'DynamicFileRetrieverDisabled' to 'true' if Update System should not be used.", "DentalCAD - Module Activation Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// This function simply pings the remote server for a given extension.
        /// If nothing else to check or happened and remote server was there this will return Valid
        /// </summary>
        /// <param name="packagename">Package name</param>
        /// <param name="checkEvenIfPackageIsNotInstalled">Do version check even it original package is not installed. This would typically or always be overridden by result NotInstalled</param>
        /// <returns></returns>
        public static VersionCheckResult CheckForLatestAvailableVersion(string packagename, out DateTime dateServer, bool checkEvenIfPackageIsNotInstalled)
        {
            // The order of the checks matters. The installed state is read before the disabled
            // flag, so a disabled updater can still report installed packages as up to date.
            // Shutdown and helper existence are checked before any network traffic.
            Trace.WriteLine("DynamicFileRetriever.CheckForLatestAvailableVersion is called for packageName=" + packagename + " checkEvenIfPackageIsNotInstalled=" + checkEvenIfPackageIsNotInstalled);

            DateTime? dateOld = null;
            // Stays MinValue on every return that happens before a server or file date is read,
            // including VersionUpToDate when updates are disabled.
            dateServer = DateTime.MinValue;
            try
            {
                if (string.IsNullOrEmpty(packagename))
                {
                    return VersionCheckResult.NotInstalled;
                }

                // Null when no server prefix is set and offline mode is off, or when offline mode
                // points at a missing folder; both count as ServerError.
                var tmpURL = DynamicFileRetrieverURL;
                if (tmpURL == null)
                {
                    return VersionCheckResult.ServerError;
                }

                // we need to check if the extension is installed
                dateOld = IsPackageInstalled(packagename);
                // A MinValue date from a corrupt version file is not null, so it goes on as
                // installed.
                if (dateOld == null
                    && !checkEvenIfPackageIsNotInstalled)
                {
                    Trace.WriteLine("DynamicFileRetriever.CheckForLatestAvailableVersion failed for packageName=" + packagename + " because IsPackageInstalled failed.");
                    return VersionCheckResult.NotInstalled;
                }

                if (ConfigBase.ApplicationSettings.DynamicFileRetrieverDisabled)
                {
                    // With updates disabled nothing is queried: installed packages are reported up
                    // to date, all others as ServerError.
                    return dateOld != null ? VersionCheckResult.VersionUpToDate : VersionCheckResult.ServerError;
                }

                if (DAccessSynchronizer.IsShutdown)
                {
                    // server error, so messaged can and will be suppressed
                    return VersionCheckResult.ServerError;
                }

                // Shows an error box when the helper executable is missing.
                // DynamicFileRetrieverDisabled is then true, so later calls stop at the disabled
                // check above.
                if (!CheckUpdateUpdateHelperErrorExistance(true))
                {
                    // SET DENTAL-CAD Setting to Disable Updates
                    ConfigBase.ApplicationSettings.DynamicFileRetrieverDisabled = true;
                    return VersionCheckResult.ServerError;
                }

                // Two usage counters, one general and one per package name.
                SolverenAppInfo.StatisticsLogUsage("CheckPackageVersion");
                SolverenAppInfo.StatisticsLogUsage("CheckPackageVersion." + packagename);

                // now make the request
                try
                {
                    // The remote object is always <url>/<name>.zip, the same path the update
                    // helper is given for a single package.
                    string furl = tmpURL + "/" + packagename + ".zip";

                    // if url is type file:// we can directly check the file, no need of asking it on a server
                    if (furl.ToLowerInvariant().StartsWith("file://"))
                    {
                        var tmpfilename = furl.Substring(7);
                        if (!File.Exists(tmpfilename))
                        {
                            return VersionCheckResult.ServerPackageNotFound;
                        }

                        // Offline mode uses the zip's local last-write time as the server date,
                        // and no network lock is taken.
                        dateServer = File.GetLastWriteTime(tmpfilename);
                        SolverenAppInfo.StatisticsLogUsage("CheckPackageVersion.OfflineSuccess." + packagename);
                    }
                    else
                    {
                        // if not we need to ask the server
                        lock (WebAccessLock)
                        {
                            // Get the original response.
                            WebRequest request = WebRequest.Create(furl);
                            // A HEAD request fetches only headers. The 20-second timeout shows up
                            // as a WebException without a response, which ends as ServerError.
                            request.Timeout = 20000; // 20 seconds
                            request.Method = "HEAD";
                            using (WebResponse response = request.GetResponse())
                            {
                                // we check the date to see if server time is legal
                                try
                                {
                                    // The Date header only feeds a stored day count and a
                                    // statistic. Failures here are traced and ignored and do not
                                    // change the result.
                                    string todaycontent = response.Headers[HttpResponseHeader.Date];
                                    try
                                    {
                                        DateTime today = ParseHTTPDateString(todaycontent);
                                        // Days elapsed since a fixed reference date. Only a
                                        // positive count is stored, rounded to an int under
                                        // registry value TOSP, e.g. 1000.6 days is stored as 1001.
                                        var dayspassed = today - new DateTime(2000, 1, 1);
                                        if (dayspassed.TotalDays > 0)
                                        {
                                            RegistryEditorBase reg = new RegistryEditorBase("Software\\DentalCAD");
                                            reg.SetInt32("TOSP", (int)Math.Round(dayspassed.TotalDays));
                                            SolverenAppInfo.StatisticsLogUsage("CheckPackageVersion.OnlineSuccess." + packagename);
                                        }
                                    }
                                    catch (Exception exc)
                                    {
                                        Trace.WriteLine("DynamicFileRetriever.CheckForLatestAvailableVersion dateHTTP crashed for packageName=" + packagename + " checkEvenIfPackageIsNotInstalled=" + checkEvenIfPackageIsNotInstalled + ". " + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(exc));
                                    }
                                }
                                catch (Exception exc)
                                {
                                    Trace.WriteLine("DynamicFileRetriever.CheckForLatestAvailableVersion response.Headers crashed for packageName=" + packagename + " checkEvenIfPackageIsNotInstalled=" + checkEvenIfPackageIsNotInstalled + ". " + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(exc));
                                }

                                try
                                {
                                    // Last-Modified is the date compared with the local version
                                    // file. A missing header makes ParseHTTPDateString throw
                                    // ArgumentNullException, which is rethrown and ends as
                                    // ServerError in the general catch.
                                    dateServer = ParseHTTPDateString(response.Headers[HttpResponseHeader.LastModified]);
                                }
                                catch (Exception exc)
                                {
                                    Trace.WriteLine("DynamicFileRetriever.CheckForLatestAvailableVersion response.LastModified crashed for packageName=" + packagename + " checkEvenIfPackageIsNotInstalled=" + checkEvenIfPackageIsNotInstalled + ". " + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(exc));
                                    throw;
                                }
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    Trace.WriteLine("DynamicFileRetriever.CheckForLatestAvailableVersion crashed for packageName=" + packagename + " checkEvenIfPackageIsNotInstalled=" + checkEvenIfPackageIsNotInstalled + ". " + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(exc));
                    // Rethrowing keeps the exception type, so the outer WebException catch can
                    // still inspect the response status.
                    throw;
                }
            }
            catch (WebException exc)
            {
                // Failures such as timeouts or name-resolution errors carry no response and map to
                // ServerError. An HTTP 404 maps to ServerPackageNotFound, and any other status to
                // ServerError.
                var exwebstatus = exc.Status;
                Trace.WriteLine("DynamicFileretriever.CheckForLatestVersion - WebException: " + exc + " status =" + exwebstatus);

                // Disposed through using. The as-cast yields null for a missing or non-HTTP
                // response, which is handled below.
                using (var res = exc.Response as HttpWebResponse)
                {
                    // Error boxes appear only with ShowAddonDownloadErrors on; otherwise failures
                    // are only traced.
                    if (ConfigBase.ApplicationSettings.ShowAddonDownloadErrors)
                    {
                        SolverenMessageBox.Show("Error: DynamicFileretriever.CheckForLatestVersion - WebException: " + exc + " status =" + exwebstatus + " statusCode=" + (res == null ? "-" : res.StatusCode.ToString()) + Environment.NewLine + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(exc), "ShowAddonDownloadErrors", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }

                    if (res == null)
                    {
                        return VersionCheckResult.ServerError;
                    }

                    if (res.StatusCode != HttpStatusCode.NotFound)
                    {
                        SolverenAppInfo.StatisticsLogUsage("CheckPackageVersion.WebError");
                        return VersionCheckResult.ServerError;
                    }

                    SolverenAppInfo.StatisticsLogUsage("CheckPackageVersion.WebNotFound");
                    return VersionCheckResult.ServerPackageNotFound; // It could be the case where the file denoted by the URI was not found on the server
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine("DynamicFileretriever.CheckForLatestVersion - UnknownException" + exc);
                if (ConfigBase.ApplicationSettings.ShowAddonDownloadErrors)
                {
                    SolverenMessageBox.Show("Error: DynamicFileretriever.CheckForLatestVersion - UnknownException: " + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(exc), "ShowAddonDownloadErrors", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                return VersionCheckResult.ServerError;
            }
            // Reached only after a date was read successfully. No version file but a reachable
            // package means the caller may offer a fresh install.
            if (dateOld == null)
            {
                return VersionCheckResult.NotInstalledButDownloadAvailable;
            }

            // The server date must be strictly later, so equal dates count as up to date. E.g. a
            // stored date one second older than Last-Modified gives NewVersionAvailable, while a
            // server date older than the stored one still gives VersionUpToDate.
            if (dateServer > (dateOld ?? DateTime.MinValue))
            {
                return VersionCheckResult.NewVersionAvailable;
            }

            return VersionCheckResult.VersionUpToDate;
        }

        /// <summary>
        /// Scenarios:
        ///  Dependency check
        ///  Package set check
        /// </summary>
        [GenerateXmlSerializerInclude]
        public class PackageSet
        {
            /// <summary>
            /// Carried through XML as text only; nothing in this class reads it.
            /// </summary>
            public string PackageSetCreationDate;

            /// <summary>
            /// null Packages indicates failed to deserialize
            /// </summary>
            public List<Package> Packages = new List<Package>();

            /// <summary>
            /// Parameterless constructor required by XmlSerializer.
            /// </summary>
            public PackageSet()
            {
            }
        }

        /// <summary>
        /// Groups install actions by target: Run applies on every machine, and RunOn64BitSystem or
        /// RunOn32BitSystem only on an OS of that bitness. RunInstallActions joins Run with the
        /// matching list.
        /// </summary>
        public class PackageInstallActions
        {
            /// <summary>
            /// One step; either field may be set. Each field is handled in its own pass of
            /// RunInstallActions, all CopyOEMInf entries before any Executable entry.
            /// </summary>
            public class InstallAction
            {
                /// <summary>
                /// Full File-Path or Relative to application dir or subdir (yoursubdir/filename)
                /// </summary>
                public string Executable;

                /// <summary>
                /// Appended after the executable, or after the generated INF arguments when
                /// Executable ends in .inf.
                /// </summary>
                public string ExecutableArguments;

                /// <summary>
                /// Full File-Path or Relative to application dir or subdir (yoursubdir/filename)
                /// </summary>
                public string CopyOEMInf;
            }

            public List<InstallAction> RunOn64BitSystem;
            public List<InstallAction> RunOn32BitSystem;
            public List<InstallAction> Run;
        }

        /// <summary>
        /// Requires that at least one of the possible envelopes is fulfilled by the current machine to install this package.
        /// </summary>
        public class PackagePrerequisites
        {
            /// <summary>
            /// Indicates if a 64 bit OS (not software, but OS) is required to install this package
            /// </summary>
            public bool Need64BitOS;

            /// <summary>
            /// XmlSerializer's &lt;Name&gt;Specified convention: with this read-only property, the
            /// flag element is written only when it is true, and the property itself stays out of
            /// the XML.
            /// </summary>
            [System.Xml.Serialization.XmlIgnore]
            public bool Need64BitOSSpecified => Need64BitOS;

            /// <summary>
            /// Indicates if a 64 bit software process is required to install this package
            /// </summary>
            public bool Need64BitSoftware;

            /// <summary>
            /// Same Specified pattern: the element is written only when the flag is set.
            /// </summary>
            [System.Xml.Serialization.XmlIgnore]
            public bool Need64BitSoftwareSpecified => Need64BitSoftware;

            /// <summary>
            /// Indicates if a 32 bit OS (not software, but OS) is required to install this package
            /// </summary>
            public bool Need32BitOS;

            /// <summary>
            /// Same Specified pattern: the element is written only when the flag is set.
            /// </summary>
            [System.Xml.Serialization.XmlIgnore]
            public bool Need32BitOSSpecified => Need32BitOS;

            /// <summary>
            /// Indicates if a 32 bit software process is required to install this package
            /// </summary>
            public bool Need32BitSoftware;

            /// <summary>
            /// Same Specified pattern: the element is written only when the flag is set.
            /// </summary>
            [System.Xml.Serialization.XmlIgnore]
            public bool Need32BitSoftwareSpecified => Need32BitSoftware;
        }

        /// <summary>
        /// Describes one package: its name, install subfolder, files expected after install,
        /// bitness prerequisites and install actions. It is read from single-package files or as an
        /// entry of a package set.
        /// </summary>
        [GenerateXmlSerializerInclude]
        public class Package
        {
            /// <summary>
            /// Null means there is nothing to run, and ProcessPackageInstallActionsIfRequired
            /// returns without creating a flag file.
            /// </summary>
            public PackageInstallActions InstallActions;

            /// <summary>
            /// Indicates if a requirement for this package exists.
            /// At least one prerequisite group (group==one option in XML) must be fulfilled.
            /// </summary>
            public PackagePrerequisites Prerequisites;

            public string PackageName;

            /// <summary>
            /// Relative to the install folder; used to resolve both relative install-action paths
            /// and relative Files entries.
            /// </summary>
            public string SubDirectory;

            public string PackageCreationDate;

            /// <summary>
            /// Every flag that is set must hold, not just one. E.g. Need64BitOS on a 32-bit OS, or
            /// Need32BitSoftware in a 64-bit process, gives false. Setting both Need32BitOS and
            /// Need64BitOS can never be met.
            /// </summary>
            public bool MeetsCPUPrerequisites
            {
                get
                {
                    // exception: no more requirement than optimal-fit must be the case
                    if (Prerequisites == null)
                    {
                        return true;
                    }

                    // general cases
                    if (Prerequisites.Need32BitOS && ConfigBase.Is64BitOperatingSystem)
                    {
                        return false;
                    }

                    if (Prerequisites.Need64BitOS && !ConfigBase.Is64BitOperatingSystem)
                    {
                        return false;
                    }

                    if (Prerequisites.Need32BitSoftware && ConfigBase.Is64Bit)
                    {
                        return false;
                    }

                    if (Prerequisites.Need64BitSoftware && !ConfigBase.Is64Bit)
                    {
                        return false;
                    }

                    // all generally ok
                    return true;
                }
            }

            /// <summary>
            /// Runs the actions in two passes over one combined list. Returns a plain-text log of
            /// what happened, or null when the CPU prerequisites fail. A failing action is logged
            /// and shown, and the loop goes on with the next one.
            /// </summary>
            public string RunInstallActions(string installedPath)
            {
                if (!MeetsCPUPrerequisites)
                {
                    return null;
                }

                var package = this;

                // Base folder for relative paths is installedPath (or the application folder when
                // it is empty) plus SubDirectory, e.g. C:\App and Drv give C:\App\Drv.
                var startdir = string.IsNullOrEmpty(installedPath) ? ConfigBase.ApplicationSettings.AppDir : installedPath;
                if (!string.IsNullOrEmpty(package.SubDirectory))
                {
                    startdir += "\\" + package.SubDirectory;
                }

                // The log starts with an 'Installing' line and ends with a 'Finished' line.
                // ProcessPackageInstallActionsIfRequired stores it in the .installed file.
                string res = "Installing " + package.PackageName + " on " + DateTime.Now + Environment.NewLine;
                // A new list is built, so AddRange below does not change the deserialized Run
                // list. Run entries always come first, followed by the bitness-specific ones.
                List<PackageInstallActions.InstallAction> useInstallActions = package.InstallActions == null || package.InstallActions.Run == null ? new List<PackageInstallActions.InstallAction>() : new List<PackageInstallActions.InstallAction>(package.InstallActions.Run);
                if (ConfigBase.Is64BitOperatingSystem)
                {
                    if (package.InstallActions != null && package.InstallActions.RunOn64BitSystem != null && package.InstallActions.RunOn64BitSystem.Count > 0)
                    {
                        useInstallActions.AddRange(package.InstallActions.RunOn64BitSystem);
                    }
                }
                else
                {
                    if (package.InstallActions != null && package.InstallActions.RunOn32BitSystem != null && package.InstallActions.RunOn32BitSystem.Count > 0)
                    {
                        useInstallActions.AddRange(package.InstallActions.RunOn32BitSystem);
                    }
                }

                // First pass: driver INF files named in CopyOEMInf are registered through
                // SetupCopyOEMInfW before the second pass starts any executable.
                foreach (var i in useInstallActions)
                {
                    var installfile = i.CopyOEMInf;
                    if (!string.IsNullOrEmpty(installfile))
                    {
                        if (!Path.IsPathRooted(installfile))
                        {
                            // Relative names are joined to the base folder, e.g. drv\x.inf gives
                            // C:\App\Drv\drv\x.inf.
                            installfile = startdir + "\\" + installfile;
                        }

                        if (!System.IO.File.Exists(installfile))
                        {
                            res += "Missing CopyOEMINF: " + installfile + Environment.NewLine;
                        }
                        else
                        {
                            try
                            {
                                using (Process pros = new Process())
                                {
                                    // The runas verb asks Windows for elevation on OS major
                                    // version 6 and later. It takes effect only with
                                    // UseShellExecute set to true, as done below.
                                    if (Environment.OSVersion.Version.Major >= 6)
                                    {
                                        pros.StartInfo.Verb = "runas";
                                    }

                                    pros.StartInfo.FileName = "RUNDLL32.EXE";
                                    // rundll32 calls SetupCopyOEMInfW with the quoted INF path and
                                    // the remaining arguments spelled out.
                                    pros.StartInfo.Arguments = "SETUPAPI.DLL,SetupCopyOEMInfW \"" + installfile + "\" NULL SPOST_NONE 0 NULL 0 NULL NULL";
                                    pros.StartInfo.WorkingDirectory = Path.GetDirectoryName(installfile);
                                    pros.StartInfo.ErrorDialog = true;
                                    pros.StartInfo.UseShellExecute = true;

                                    // A false return is turned into an exception, so it is logged
                                    // and shown like any other launch error.
                                    if (!pros.Start())
                                    {
                                        throw new Exception("Error running InstalAction oem-driver-inf for packgage:" + package.PackageName + " :" + Environment.NewLine + installfile);
                                    }

                                    // Logged as installed as soon as the process starts; its exit
                                    // code is never checked.
                                    res += "Installed CopyOEMInf: " + installfile + Environment.NewLine;
                                    try
                                    {
                                        // Waits for the process to end. Any exception from waiting
                                        // is ignored, and the action still counts as done.
                                        ProcessHandling.WaitForExit_SafeWithoutMessageStallAndException(pros);
                                    }
                                    catch (Exception)
                                    {
                                        // just ignore
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                res += "Installation failed for CopyOEMInf: " + installfile + Environment.NewLine;
                                // Each failing action shows its own message box, so a package with
                                // several failing actions shows several boxes.
                                SolverenMessageBox.Show(ConfigBase.Translation["PackageInstallActionError"] + " :" + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(exc));
                            }
                        }
                    }
                }

                // Second pass: Executable entries, handled after every CopyOEMInf of the package.
                foreach (var i in useInstallActions)
                {
                    var installfile = i.Executable;
                    if (!string.IsNullOrEmpty(installfile))
                    {
                        if (!Path.IsPathRooted(installfile))
                        {
                            installfile = startdir + "\\" + installfile;
                        }

                        if (!System.IO.File.Exists(installfile))
                        {
                            res += "Missing Executable: " + installfile + Environment.NewLine;
                        }
                        else
                        {
                            // Lower-cased, so .INF and .inf are treated the same.
                            string extension = Path.GetExtension(installfile).ToLowerInvariant();

                            try
                            {
                                using (Process pros = new Process())
                                {
                                    if (Environment.OSVersion.Version.Major >= 6)
                                    {
                                        pros.StartInfo.Verb = "runas";
                                    }

                                    // INF files go through InstallHinfSection with the
                                    // DefaultInstall section. Any other file is started through
                                    // the shell, which also opens non-executables with their
                                    // associated program.
                                    if (extension == ".inf")
                                    {
                                        pros.StartInfo.FileName = "RUNDLL32.EXE";
                                        pros.StartInfo.Arguments = "SETUPAPI.DLL,InstallHinfSection DefaultInstall 132 \"" + installfile + "\"";
                                    }
                                    else
                                    {
                                        pros.StartInfo.FileName = installfile;
                                    }

                                    if (!string.IsNullOrEmpty(i.ExecutableArguments))
                                    {
                                        if (pros.StartInfo.Arguments == null)
                                        {
                                            pros.StartInfo.Arguments = i.ExecutableArguments;
                                        }
                                        else
                                        {
                                            pros.StartInfo.Arguments += " " + i.ExecutableArguments;
                                        }
                                    }
                                    pros.StartInfo.WorkingDirectory = Path.GetDirectoryName(installfile);
                                    pros.StartInfo.ErrorDialog = true;
                                    pros.StartInfo.UseShellExecute = true;

                                    if (!pros.Start())
                                    {
                                        throw new Exception("Error running InstalAction for packgage:" + package.PackageName + " :" + Environment.NewLine + installfile);
                                    }

                                    res += "Installed Executable: " + installfile + Environment.NewLine;
                                    try
                                    {
                                        ProcessHandling.WaitForExit_SafeWithoutMessageStallAndException(pros);
                                    }
                                    catch (Exception)
                                    {
                                        // just ignore
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                res += "Installation Executable failed: " + installfile + Environment.NewLine;
                                SolverenMessageBox.Show(ConfigBase.Translation["PackageInstallActionError"] + " :" + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(exc));
                            }
                        }
                    }
                }
                if (!res.EndsWith(Environment.NewLine))
                {
                    res += Environment.NewLine;
                }

                // Closing line of the log, stamped with the local time like the opening line.
                res += "Finished " + package.PackageName + " on " + DateTime.Now + Environment.NewLine;
                return res;
            }

            /// <summary>
            /// Serialized as a Files element holding one File element per path. Paths may be
            /// absolute or relative to the package folder, and IsPackageInstalled(Package, ...)
            /// checks them.
            /// </summary>
            [XmlArrayItem("File")]
            public List<File> Files = new List<File>();

            /// <summary>
            /// Xml-serialization of file names
            /// </summary>
            public class File
            {
                /// <summary>
                /// The file name is the element's text, not a child element.
                /// </summary>
                [System.Xml.Serialization.XmlText]
                public string Filename;

                /// <summary>
                /// Required by XmlSerializer.
                /// </summary>
                public File()
                {
                }

                public File(string fname)
                {
                    Filename = fname;
                }
            }
        }

        /// <summary>
        /// Check the status if a package is installed or not
        /// </summary>
        /// <param name="package"></param>
        /// <param name="checkFileExistence"></param>
        /// <returns>Installed, MissingFiles or ServerError</returns>
        public static VersionCheckResult IsPackageInstalled(Package package, bool checkFileExistence)
        {
            // No force flag, so files are not checked for a package that has a valid version file.
            return IsPackageInstalled(package, checkFileExistence, null);
        }

        /// <summary>
        /// Check the status if a package is installed or not
        /// </summary>
        /// <param name="package"></param>
        /// <param name="checkFileExistence"></param>
        /// <param name="checkFileExistenceForceEvenWhenPackageExists"></param>
        /// <returns>Installed, MissingFiles or ServerError</returns>
        public static VersionCheckResult IsPackageInstalled(Package package, bool checkFileExistence, bool? checkFileExistenceForceEvenWhenPackageExists)
        {
            // Unlike the string overload, a null package or an empty name throws instead of
            // returning a result.
            if (package == null || string.IsNullOrEmpty(package.PackageName))
            {
                throw new Exception("Invalid Package" + package);
            }

            // The version-file date decides the state. Files are checked only when
            // checkFileExistence is set, Files is non-empty and
            // checkFileExistenceForceEvenWhenPackageExists is true.
            DateTime? packageDate = IsPackageInstalled(package.PackageName);
            bool noneedtocheckfiles = package.Files == null || package.Files.Count == 0;
            // True means file checks are skipped, e.g. for checkFileExistence=false or an empty
            // Files list.
            bool installed = noneedtocheckfiles || !checkFileExistence;
            if (installed)
            {
                // A corrupt version file (MinValue) counts as NotInstalled here. The string
                // overload returns MinValue for it, which its callers treat as installed.
                return (packageDate == null || packageDate <= DateTime.MinValue) ? VersionCheckResult.NotInstalled : VersionCheckResult.Installed;
            }

            if (packageDate == null && !installed)
            {
                return VersionCheckResult.NotInstalled;
            }

            if (!installed)
            {
                // From here on, file checks were requested and a version file exists.
                if (packageDate <= DateTime.MinValue)
                {
                    return VersionCheckResult.NotInstalled;
                }

                // Without the force flag, a package with a valid version date is Installed without
                // looking at its files; only force=true goes on to the per-file check.
                if (!checkFileExistence || !checkFileExistenceForceEvenWhenPackageExists.GetValueOrDefault(false) || noneedtocheckfiles)
                {
                    return VersionCheckResult.Installed;
                }
            }

            // Relative file names resolve against AppDir plus SubDirectory, e.g. bin\x.dll with
            // SubDirectory Drv gives <AppDir>\Drv\bin\x.dll.
            string basedir = ConfigBase.ApplicationSettings.AppDir;
            if (!string.IsNullOrEmpty(package.SubDirectory))
            {
                basedir += "\\" + package.SubDirectory;
            }
            basedir += "\\";

            foreach (Package.File i in package.Files)
            {
                string filepath = i.Filename;
                // Empty entries are skipped, so a Files list holding only empty names counts as
                // present.
                if (!string.IsNullOrEmpty(filepath))
                {
                    if (!Path.IsPathRooted(filepath))
                    {
                        filepath = basedir + filepath;
                    }

                    // The first missing file ends the check with MissingFiles.
                    if (!File.Exists(filepath))
                    {
                        if (packageDate == null)
                        {
                            return VersionCheckResult.NotInstalled;
                        }

                        return VersionCheckResult.MissingFiles;
                    }
                }
            }
            return VersionCheckResult.Installed;
        }

        /// <summary>
        /// A call with exactly four arguments binds to this overload rather than the one with the
        /// optional parameter, and the force flag is null.
        /// </summary>
        public static VersionCheckResult ProcessWelnodorPackageSetFile(string welnodorPackageSetFileName, bool checkFileExistence, bool installifMissing, bool updateIfExists)
        {
            return ProcessWelnodorPackageSetFile(welnodorPackageSetFileName, checkFileExistence, installifMissing, updateIfExists, null);
        }

        /// <summary>
        /// Checks, installs, updates and runs install actions for one package-set file. Returns
        /// VersionUpToDate for an empty set, ServerError when package checks are disabled, and
        /// NotInstalled when packages are missing and may not be or could not be installed. Returns
        /// Installed otherwise.
        /// </summary>
        public static VersionCheckResult ProcessWelnodorPackageSetFile(string welnodorPackageSetFileName, bool checkFileExistence, bool installifMissing, bool updateIfExists, bool? checkFileExistenceForceEvenWhenPackageExists = null)
        {
            // A missing file throws before the try block, so this exception is not wrapped with
            // the file name.
            if (string.IsNullOrEmpty(welnodorPackageSetFileName) || !File.Exists(welnodorPackageSetFileName))
            {
                throw new FileNotFoundException(welnodorPackageSetFileName);
            }

            // Checked before parsing, so a disabled setup reports ServerError even for a set that
            // would be empty.
            if (ConfigBase.ApplicationSettings.DynamicFileRetrieverPackageChecksDisabled)
            {
                return VersionCheckResult.ServerError;
            }

            try
            {
                List<string> toupdate = new List<string>();
                List<string> missingpackagenames = new List<string>();
                List<Package> existingPackages = new List<Package>();

                var packageSetSerializer = ConfigBase.GetXmlSerializer(typeof(PackageSet));

                // need to list to avoid conflicting changes to dictionary
                Dictionary<string, Package> packageNameToPackageMapping = new Dictionary<string, Package>();

                PackageSet deserializedPackageSet = null;
                // Opened with FileShare.ReadWrite, so the set can be read while another process
                // has it open for writing.
                using (System.IO.FileStream fs = System.IO.File.Open(welnodorPackageSetFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                {
                    deserializedPackageSet = packageSetSerializer.Deserialize(fs) as PackageSet;
                    // A set without packages counts as up to date, with no further checks.
                    if (deserializedPackageSet.Packages == null || deserializedPackageSet.Packages.Count == 0)
                    {
                        return VersionCheckResult.VersionUpToDate;
                    }

                    foreach (Package package in deserializedPackageSet.Packages)
                    {
                        // One unnamed package aborts the whole set; the outer catch wraps the
                        // exception.
                        if (string.IsNullOrEmpty(package.PackageName))
                        {
                            throw new Exception("Invalid Package Name");
                        }
                        // Packages for the wrong bitness are ignored completely: no check, no
                        // install and no install actions. A later entry with the same name
                        // replaces the earlier one in the map, so install actions run once per
                        // name.
                        if (package.MeetsCPUPrerequisites)
                        {
                            // need to list to avoid conflicting changes to dictionary
                            packageNameToPackageMapping[package.PackageName] = package;
                            // Installed counts as present; NotInstalled and MissingFiles count as
                            // missing.
                            var check = IsPackageInstalled(package, checkFileExistence, checkFileExistenceForceEvenWhenPackageExists);
                            if (check != VersionCheckResult.MissingFiles && check != VersionCheckResult.NotInstalled)
                            {
                                existingPackages.Add(package);
                                if (updateIfExists)
                                {
                                    var res = CheckForLatestAvailableVersion(package.PackageName);
                                    // After the first ServerError the local updateIfExists is
                                    // cleared. The remaining packages then skip the server, and
                                    // the updates collected so far are not applied below.
                                    if (res == VersionCheckResult.ServerError)
                                    {
                                        updateIfExists = false;
                                    }
                                    else if (res == VersionCheckResult.NewVersionAvailable)
                                    {
                                        toupdate.Add(package.PackageName);
                                    }
                                }
                            }
                            else
                            {
                                // Needed for the reinstall: ProcessPackages installs only names
                                // without a version file, so an incomplete package is first marked
                                // as not installed.
                                if (checkFileExistence && check == VersionCheckResult.MissingFiles)
                                {
                                    //has to be reinstalled
                                    InvalidatePackageInstalation(package.PackageName);
                                }
                                missingpackagenames.Add(package.PackageName);
                            }
                        }
                    }
                }


                // Missing packages are handled before updates.
                if (missingpackagenames.Count > 0)
                {
                    if (installifMissing)
                    {
                        // Asks the user, installs missing packages and skips updates. Success
                        // requires the returned list to hold as many names as were missing. A null
                        // result (cancel, server down, helper failure, no URL) fails the set.
                        var check = ProcessPackages(missingpackagenames, true, true, false);
                        if (check == null || check.Count != missingpackagenames.Count)
                        {
                            return VersionCheckResult.NotInstalled;
                        }
                    }
                    else
                    {
                        return VersionCheckResult.NotInstalled; //package set required but not installed
                    }
                }

                if (toupdate.Count > 0)
                {
                    // ProcessPackages queries the server again for each name and hands on only
                    // those that still report NewVersionAvailable.
                    if (updateIfExists)
                    {
                        // no check of result here because update failes on next start
                        ProcessPackages(toupdate, true, false, true);
                    }
                }

                // do recursive call
                if (installifMissing && missingpackagenames.Count > 0)
                {
                    // The second pass reads the set again with installing and updating switched
                    // off, so it recurses at most once. It reports NotInstalled if anything is
                    // still missing; otherwise it runs the install actions and returns Installed.
                    // The force flag is not passed on.
                    return ProcessWelnodorPackageSetFile(welnodorPackageSetFileName, checkFileExistence, false, false);
                }
                else
                {
                    // Install actions run only in the pass that found nothing missing. They cover
                    // every package that met the CPU prerequisites, updated or not.
                    foreach (Package p in packageNameToPackageMapping.Values)
                    {
                        ProcessPackageInstallActionsIfRequired(p);
                    }
                    return VersionCheckResult.Installed;
                }
            }
            catch (Exception exc)
            {
                // Wraps every failure inside the try, including those from the recursive pass,
                // which then arrive wrapped twice.
                throw new Exception("Error loading WelnodorPackageSetFile:" + welnodorPackageSetFileName, exc);
            }
        }

        /// <summary>
        /// Sorts files by extension, compared lower-cased. Package-set files add each of their
        /// packages; single-package files are removed from the command-line file list and added as
        /// they are. Unreadable files only show a message, and other extensions are ignored.
        /// Returns true when at least one package was collected, whether or not installing it
        /// worked.
        /// </summary>
        public static bool ProcessWelnodorPackageSetFileNameList(List<string> welnodorPackageSetFileNames, bool checkFileExistence, bool installifMissing, bool updateIfExists)
        {
            if (welnodorPackageSetFileNames == null || welnodorPackageSetFileNames.Count == 0)
            {
                return false;
            }

            List<Package> newPackages = new List<Package>();
            foreach (var f in welnodorPackageSetFileNames)
            {
                string fext = Path.GetExtension(f).ToLowerInvariant();
                if (fext == ".exocadpackageset")
                {
                    try
                    {
                        var serializer = ConfigBase.GetXmlSerializer(typeof(PackageSet));
                        using (System.IO.FileStream fs = System.IO.File.Open(f, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                        {
                            PackageSet packagesettoinstall = serializer.Deserialize(fs) as PackageSet;
                            // An empty set counts as invalid and is reported through the message
                            // in the catch.
                            if (packagesettoinstall.Packages.Count == 0)
                            {
                                throw new Exception("No Packages");
                            }
                            foreach (var p in packagesettoinstall.Packages)
                            {
                                // Duplicates are detected by exact name and only when adding from
                                // a set. A single-package file is added even when a package of
                                // that name was already collected.
                                if (newPackages.FirstOrDefault(q => q.PackageName == p.PackageName) == null)
                                {
                                    newPackages.Add(p);
                                }
                            }
                        }

                        
                    }
                    catch (Exception exc)
                    {
                        SolverenMessageBox.Show(ConfigBase.Translation["InvalidWelnodorPackageFile"] + ". " + f + " " + exc);
                    }
                }
                else if (fext == ".exocadpackage")
                {
                    // Removed before parsing, so the file leaves the command-line list even when
                    // it cannot be read.
                    ConfigBase.ApplicationSettings.CommandLineFilesRemove(f);
                    try
                    {
                        var serializer = ConfigBase.GetXmlSerializer(typeof(Package));
                        using (System.IO.FileStream fs = System.IO.File.Open(f, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                        {
                            Package packagetoinstall = serializer.Deserialize(fs) as Package;
                            newPackages.Add(packagetoinstall);
                        }
                    }
                    catch (Exception exc)
                    {
                        SolverenMessageBox.Show(ConfigBase.Translation["InvalidWelnodorPackageFile"] + ". " + f + " " + exc);
                    }
                }
            }
            // A single ProcessPackages call asks the user, installs missing packages and updates
            // existing ones in one helper run. The install actions of each collected package are
            // then attempted even if ProcessPackages returned null.
            if (newPackages != null && newPackages.Count > 0)
            {
                var packageNames = new List<string>(from p in newPackages select p.PackageName);
                ProcessPackages(packageNames, true, true, true);
                foreach (Package p in newPackages)
                {
                    ProcessPackageInstallActionsIfRequired(p);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs a package's install actions at most once per version-file write. The .installed
        /// flag file beside the version file records the attempt and takes the version file's write
        /// time, so only a newer version file triggers another run.
        /// </summary>
        private static void ProcessPackageInstallActionsIfRequired(Package p)
        {
            if (p == null)
            {
                return;
            }

            // A package without install actions never gets a flag file.
            if (p.InstallActions == null)
            {
                return;
            }

            // Packages from ProcessWelnodorPackageSetFileNameList reach this point without a
            // bitness filter, so the check is made here.
            if (!p.MeetsCPUPrerequisites)
            {
                return;
            }

            var packagename = p.PackageName;
            if (string.IsNullOrEmpty(packagename))
            {
                return;
            }

            var vname = CreatePackageVersionFileName(packagename);

            // The package must have a version file; a MinValue date from a corrupt file still
            // passes.
            var packageDate = IsPackageInstalled(packagename);
            if (packageDate == null)
            {
                return;
            }

            // Skipped when the version file is missing or
            // ConfigBase.CheckExistingFileWritePermissions reports that it cannot be written.
            if (!File.Exists(vname) || !ConfigBase.CheckExistingFileWritePermissions(vname, false))
            {
                return;
            }

            // E.g. <AppDir>\packages\Foo.packageVersion.installed.
            string installedFlagFile = vname + ".installed";

            // Example: a version file written at time T with a flag at T means the actions are
            // done. An update rewrites the version file at a later time; the flag is then older,
            // and the actions run again.
            if (!File.Exists(installedFlagFile) || File.GetLastWriteTimeUtc(installedFlagFile) < File.GetLastWriteTimeUtc(vname))
            {
                try
                {
                    // Without administrator rights nothing runs and the flag is not touched, so a
                    // later call as administrator still runs the actions.
                    WindowsPrincipal pricipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                    bool hasAdministrativeRight = pricipal.IsInRole(WindowsBuiltInRole.Administrator);
                    if (!hasAdministrativeRight)
                    {
                        return;
                    }

                    if (File.Exists(installedFlagFile))
                    {
                        File.Delete(installedFlagFile);
                    }

                    // A marker is written before the actions run and given the version file's
                    // time. If the actions bring the process down, the flag already counts as
                    // done, and the actions are not retried for this version.
                    File.WriteAllText(installedFlagFile, "Trying installation on " + DateTime.Now + " of package: " + packagename + Environment.NewLine);
                    File.SetLastWriteTimeUtc(installedFlagFile, File.GetLastWriteTimeUtc(vname));

                    // Relative paths resolve against the application folder plus the package's
                    // SubDirectory.
                    string executioninfo = p.RunInstallActions(ConfigBase.ApplicationSettings.AppDir);
                    if (executioninfo == null)
                    {
                        // Null means the prerequisites failed. The 'Trying' marker stays and still
                        // counts as done.
                        return;
                    }

                    // WriteAllText moves the write time forward, so the version file's time is
                    // copied again and the two times stay equal.
                    File.WriteAllText(installedFlagFile, executioninfo);
                    File.SetLastWriteTimeUtc(installedFlagFile, File.GetLastWriteTimeUtc(vname));
                }
                catch (Exception)
                {
                    // NOP
                }
            }
        }

        /// <summary>
        /// This function simply pings the remote server for all extensions that are returned with <see cref="FindInstalledPackages"/>.
        /// If nothing else to check or happened and remote server was there this will return Valid
        /// If an error occurs, null is returned
        /// </summary>
        public static List<string> CheckForLatestAvailableVersionAndApplyUpdate(bool askUser)
        {
            // Package names come from the version files on disk. With none installed, an empty
            // list is returned without contacting the server.
            var installedPackages = FindInstalledPackages();
            if (installedPackages == null)
            {
                return null;
            }

            if (installedPackages.Count == 0)
            {
                return new List<string>();
            }

            // Set only when at least one installed package exists, i.e. when an update run is
            // actually attempted.
            CheckForLatestAvailableVersionAndApplyUpdateCalledOnce = true;
            return CheckForLatestAvailableVersionAndApplyUpdate(installedPackages.Keys.ToList(), askUser);
        }

        public static List<string> CheckForLatestAvailableVersionAndApplyUpdate(List<string> packageNames, bool askUser)
        {
            // Missing packages are not installed: only names with a version file and a newer
            // server copy go to the helper. Returns those names, an empty list when nothing is
            // newer, or null on server error, cancel or helper failure.
            return ProcessPackages(packageNames, askUser, false, true);
        }

        /// <summary>
        /// Public flag, set only by the overload that scans installed packages; nothing in this
        /// class resets it.
        /// </summary>
        public static bool CheckForLatestAvailableVersionAndApplyUpdateCalledOnce = false;

        /// <summary>
        /// with updates
        /// </summary>
        /// <returns></returns>
        public static List<string> CheckForLatestAvailableVersion()
        {
            // Check-only counterpart: reports names with a newer server copy without asking the
            // user or launching anything.
            var installedPackages = FindInstalledPackages();
            if (installedPackages == null)
            {
                return null;
            }

            if (installedPackages.Count == 0)
            {
                return new List<string>();
            }

            List<string> res = new List<string>();

            foreach (var fname in installedPackages)
            {
                DateTime dateserver = DateTime.MinValue;
                // A ServerError for any package discards the whole list and returns null.
                var check = CheckForLatestAvailableVersion(fname.Key, out dateserver, false);
                if (check != VersionCheckResult.MissingFiles)
                {
                    if (check == VersionCheckResult.NewVersionAvailable)
                    {
                        res.Add(fname.Key);
                    }
                    else if (check == VersionCheckResult.ServerError)
                    {
                        return null;
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Actually use packages: check for updates, ask user, let update helper work with packagelist
        /// </summary>
        /// <param name="packageNames"></param>
        /// <param name="askUser"></param>
        /// <param name="installMissingPackages"></param>
        /// <param name="updateExistingPackages"></param>
        /// <returns></returns>
        public static List<string> ProcessPackages(List<string> packageNames, bool askUser, bool installMissingPackages, bool updateExistingPackages)
        {
            // Returns null for empty input, no URL, disabled checks, a server error during update
            // checks, a cancelled prompt or a failed helper run. Returns an empty list when
            // nothing needs doing, and otherwise the names handed to the helper.
            if (packageNames == null || packageNames.Count == 0)
            {
                return null;
            }

            var tmpURL = DynamicFileRetrieverURL;
            if (string.IsNullOrEmpty(tmpURL))
            {
                return null;
            }

            if (ConfigBase.ApplicationSettings.DynamicFileRetrieverPackageChecksDisabled)
            {
                return null;
            }

            string newVersionExists = "";

            List<string> updatePackageList = new List<string>();
            foreach (var packageName in packageNames)
            {
                SolverenAppInfo.StatisticsLogUsage("ProcessPackages." + packageName);
                // Any non-null date counts as installed, including MinValue from a corrupt version
                // file; such a package then reports NewVersionAvailable for any later server date.
                if (IsPackageInstalled(packageName) != null)
                {
                    if (updateExistingPackages)
                    {
                        var check = CheckForLatestAvailableVersion(packageName);
                        // The first server error aborts everything, including names already
                        // queued.
                        if (check == VersionCheckResult.ServerError)
                        {
                            return null; //-> server down
                        }

                        if (check == VersionCheckResult.NewVersionAvailable)
                        {
                            updatePackageList.Add(packageName);
                            // Builds the prompt's list of quoted names, one per line, e.g. "A" and
                            // "B" on separate lines.
                            newVersionExists += "\"" + packageName + "\"" + Environment.NewLine;
                        }
                    }
                }
                else
                {
                    if (installMissingPackages)
                    {
                        updatePackageList.Add(packageName);
                        newVersionExists += "\"" + packageName + "\"" + Environment.NewLine;
                    }
                }
            }

            // An empty list, not null, tells callers that nothing needed doing.
            if (updatePackageList.Count == 0)
            {
                // done, nothing to do
                return updatePackageList;
            }

            if (askUser)
            {
                SolverenAppInfo.StatisticsLogUsage("ProcessPackages.AskedUser");
            }

            if (askUser)
            {
                // One prompt covers every queued package; cancelling returns null.
                if (SolverenMessageBox.Show(ConfigBase.Translation["PackageUpdateAvailable"] + "\n\n" + newVersionExists + "\n\n" + ConfigBase.Translation["DownloadAndInstallQuestion"], "", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                {
                    return null;
                }
            }

            // All queued names go to a single helper run.
            bool updateOK = LaunchUpdateHelper(updatePackageList);
            if (!updateOK)
            {
                return null;
            }

            return updatePackageList;
        }

        /// <summary>
        /// Starts external executable for updating one specific package only
        /// This is done only once
        /// Recommended to also enable retrieval of package prerequisites through command line...
        /// Then it is done faster even without checking for Vista, Win7, Win7x64 details.
        /// Also, but not recommended into version files.
        /// </summary>
        /// <param name="packageNames"></param>
        /// <returns>true if launched successfully and updates could have occured</returns>
        private static bool LaunchUpdateHelper(List<string> packageNames)
        {
            // Quoted names are joined with commas into a $PACKAGELIST{...} token, which is passed
            // where the single-package overload expects a name. E.g. A and B give
            // $PACKAGELIST{"A","B"}, so the helper receives "<url>/$PACKAGELIST{"A","B"}.zip".
            if (packageNames == null || packageNames.Count == 0)
            {
                return false;
            }

            string extensitionlist = "";
            foreach (var packageName in packageNames)
            {
                if (!string.IsNullOrEmpty(extensitionlist))
                {
                    extensitionlist += ",";
                }

                extensitionlist += "\"" + packageName + "\"";
            }

            return LaunchUpdateHelper("$PACKAGELIST{" + extensitionlist + "}");
        }

        /// <summary>
        /// Modifies DynamicFileRetrieverURL if necessary.
        /// Optionally returns null
        /// </summary>
        public static string DynamicFileRetrieverURL
        {
            get
            {
                string tmpURL = ConfigBase.ApplicationSettings.DynamicUpdateServerPrefix;
                if (string.IsNullOrEmpty(tmpURL) && !ConfigBase.ApplicationSettings.DynamicUpdateUseOfflineDir)
                {
                    return null;
                }

                if (ConfigBase.ApplicationSettings.DynamicUpdateUseOfflineDir)
                {
                    // A missing offline folder yields null even when a server prefix is set.
                    if (string.IsNullOrEmpty(ConfigBase.ApplicationSettings.DynamicUpdateOfflineDir) || !Directory.Exists(ConfigBase.ApplicationSettings.DynamicUpdateOfflineDir))
                    {
                        return null;
                    }

                    tmpURL = ConfigBase.ApplicationSettings.DynamicUpdateOfflineDir;
                    if (!tmpURL.ToLowerInvariant().StartsWith("file://"))
                    {
                        tmpURL = "file://" + tmpURL;
                    }
                }

                return tmpURL;
            }
        }

        /// <summary>
        /// Returns the filename of the updatehelper executable.
        /// It should reside in the same directory with the DentalConfig DLL.
        /// </summary>
        public static string UpdateHelperExecutable
        {
            get
            {
                // Uses the folder of the executing assembly, so the helper must sit next to this
                // DLL rather than the process's main executable.
                var currentExecutable = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\updatehelper.exe";
                return currentExecutable;
            }
        }

        // need to check if we have a certificate
        public static bool CheckUpdateHelperCertificate(bool showError, bool askToContinue)
        {
            // This existence check also disables updates when the file is missing.
            if (!CheckUpdateUpdateHelperErrorExistance(showError))
            {
                return false;
            }

            string exe = UpdateHelperExecutable;
            string certificateErrorMsg = "";
            int certResult = 0; // -2 nocertificate -1 exc 1 correct 2 error

            try
            {
                // Reads the signer certificate embedded in the helper. Any exception here lands in
                // the catch and gives result -1.
                X509Certificate certificate = X509Certificate.CreateFromSignedFile(exe);
                if (certificate == null)
                {
                    if (showError)
                    {
                        certificateErrorMsg = "No certificate";
                    }

                    certResult = -2; // no certificate
                }
                else
                {
                    if (showError)
                    {
                        // Certificate details are collected only when errors are to be shown.
                        certificateErrorMsg = "(cert.Subject=\"" + certificate.Subject + "\" cert.Issuer=\"" + certificate.Issuer + "\" cert.PublicKeyString=\"" + certificate.GetPublicKeyString() + "\")";
                    }

                    // Accepted only when subject, public key and issuer all match one of two fixed
                    // combinations. The two differ only in the public key.
                    if (certificate.Subject.Equals("CN=welnodor GmbH, O=welnodor GmbH, L=Darmstadt, S=Hessen, C=DE")
                        && certificate.GetPublicKeyString() == "3082010A0282010100BE500B80F24B89B705A42C5BE9972E0A1D9374C896D96A83E70DBA869698A462619080FE75D07239C13F1F6AFDC5FE5AB4151D9292E2920AF1B7D2C3C5EB241A802E8C3DC5E15736496D8A17FED9EEC14C0C21FF72F9A473BDB5C3B40E6EF587239E83B033FF842A0BBD9327D70CCFACD0F36C3EB015D6D0AD5F1DC2404ED2FE4025AF1C41497C16760EC5BC477D5300283A156A91B8823FB05C43C7E3E255C65D366C70BBEBB17FA7F3DB5A3EF3E975F481FB738B73940AFD560FBD920444CB33B5E36593AFD315DA9931ED3F419EEEC9C3A28F497276F7604BF249A619A3155F558865304DFA75BF408447D78D158A5F14D8A535BD28996268A5E40032D3ED0203010001"
                        && certificate.Issuer == "CN=Symantec Class 3 SHA256 Code Signing CA, OU=Symantec Trust Network, O=Symantec Corporation, C=US")
                    {
                        // OK
                    }
                    else
                    {
                        if (certificate.Subject.Equals("CN=welnodor GmbH, O=welnodor GmbH, L=Darmstadt, S=Hessen, C=DE")
                        && certificate.GetPublicKeyString() == "3082010A0282010100C5DB694ED1D1A37055AF85EA37AD6789D59C5C802AFAF492319AE1BD589A9AAB3C3FE9D6DD6DD6CD5AD73834073FE8641EEB2CFE7BC61E8ACF997C5A768AAC558A662D24A4DE6EAFF268BF48B0352ADB2ECDD40AC45237479A934E6042DD90871621FDD019A8E66B8E8CF40E656A1A3FC681C7D6E4EB0A067E40D45B9B5B539DC6FFFBA5A1B333371F161BD70DB486CD446F356804E13FC2D27B68BCE0EB2658055E599158754BEEEC2029F4955853B2CA03D003C39405D0987B8DEB21BF6805FA6AD4AE8F9939CC851CE15841074F5E5AF9C17703E9A4CC3B580387246A1CEFEA261EED7E2F8F8488622401EAF45A0769131D610F5C5414FA6CF7A20C3A941F0203010001"
                        && certificate.Issuer == "CN=Symantec Class 3 SHA256 Code Signing CA, OU=Symantec Trust Network, O=Symantec Corporation, C=US")
                        {
                            // OK new 2019 certificate
                        }
                        else
                        {
                            // A signer mismatch skips the trust check and keeps result 2.
                            certResult = 2; // error
                        }
                    }

                    if (certResult != 2)
                    {
                        try
                        {
                            // After a signer match, the file must also pass
                            // AuthenticodeTools.IsTrusted. A false result or an exception is
                            // rethrown with 'NotTrused' added to the message and ends as -1.
                            if (!AuthenticodeTools.IsTrusted(exe))
                            {
                                throw new Exception("IsTrusted");
                            }
                        }
                        catch (Exception)
                        {
                            certificateErrorMsg += "NotTrused";
                            throw;
                        }

                        certResult = 1; // correct and everything OK
                    }
                }
            }
            catch (Exception exc)
            {
                certResult = -1; // error
                if (showError)
                {
                    certificateErrorMsg += ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(exc);
                }
            }

            // Any result other than 1 is a failure. With askToContinue, the user's OK overrides
            // the failure and the method returns true.
            if (certResult != 1)
            {
                if (showError)
                {
                    if (certificateErrorMsg != "")
                    {
                        certificateErrorMsg = Environment.NewLine + certificateErrorMsg;
                    }
                }
                else
                {
                    // Without showError, the details are left out of the prompt.
                    certificateErrorMsg = "";
                }

                if (askToContinue)
                {
                    if (MessageBoxResult.OK != SolverenMessageBox.Show("WARNING: Update-Helper does not have a correct digital security certificate, do you really want to continue with that security risk?" + certificateErrorMsg, "Dynamic File Retriever Launching UpdateHelper", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Exclamation))
                    {
                        return false;
                    }

                    return true;
                }

                // Reached only without askToContinue.
                if (showError)
                {
                    SolverenMessageBox.Show("WARNING: Update-Helper does not have a correct digital security certificate." + certificateErrorMsg, "Dynamic File Retriever Launching UpdateHelper", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Starts external executable for updating one specific package only
        /// This is done only once
        /// </summary>
        /// <param name="packageName"></param>
        /// <returns>true if launched successfully and updates could have occured</returns>
        private static bool LaunchUpdateHelper(string packageName)
        {
            // packageName may be a single name or a $PACKAGELIST{...} token from the list
            // overload.
            if (string.IsNullOrEmpty(packageName))
            {
                return false;
            }

            var tmpURL = DynamicFileRetrieverURL;
            if (string.IsNullOrEmpty(tmpURL))
            {
                return false;
            }

            if (ConfigBase.ApplicationSettings.DynamicFileRetrieverDisabled)
            {
                return false;
            }

            SolverenAppInfo.StatisticsLogUsage("LaunchUpdateHelper");

            if (DAccessSynchronizer.IsShutdown)
            {
                return false;
            }

            bool res = false;
            try
            {
                // Both locks are held for the whole helper run, so version checks, scans and
                // invalidation in this class wait until it ends.
                lock (LaunchUpdateHelperSyncObject)
                {
                    lock (WebAccessLock)
                    {

                        string exe = UpdateHelperExecutable;
                        // The checks are repeated under the lock right before launching; any
                        // failure disables updates for later calls.
                        if (!CheckUpdateUpdateHelperErrorExistance(true))
                        {
                            // SET DENTAL-CAD Setting to Disable Updates
                            ConfigBase.ApplicationSettings.DynamicFileRetrieverDisabled = true;
                            return false;
                        }

                        // askToContinue is true, so the user may accept a certificate failure and
                        // the launch goes ahead.
                        if (!CheckUpdateHelperCertificate(ConfigBase.ApplicationSettings.DynamicFileRetrieverShowCertificateErrorInformation, true))
                        {
                            // SET DENTAL-CAD Setting to Disable Updates
                            ConfigBase.ApplicationSettings.DynamicFileRetrieverDisabled = true;
                            return false;
                        }

                        using (Process pros = new Process())
                        {
                            pros.StartInfo.FileName = exe;

                            // Arguments are the quoted package URL, the quoted application folder
                            // and /NoBackupAndProcessCheck, e.g. "<url>/Foo.zip" "C:\App"
                            // /NoBackupAndProcessCheck.
                            pros.StartInfo.Arguments = "\"" + tmpURL + "/" + packageName + ".zip\" \"" + ConfigBase.ApplicationSettings.AppDir + "\" /NoBackupAndProcessCheck";

                            Trace.WriteLine("Launcing Update helper executable: " + exe + " with arguments: " + pros.StartInfo.Arguments);
                            pros.Start();
                            ProcessHandling.WaitForExit_SafeWithoutMessageStallAndException(pros);

                            // Exit code 0 is the only success; any other code is only traced, and
                            // the result stays false.
                            if (pros.ExitCode == 0)
                            {
                                Trace.WriteLine("Launcing Update helper executable success");
                                res = true;
                            }
                            else
                            {
                                Trace.WriteLine("Launcing Update helper executable errorCode=" + pros.ExitCode);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Any exception, including a failed start, returns false.
                Trace.WriteLine("Launcing Update helper executable error: " + exc + ". " + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(exc));
                return false;
            }

            return res;
        }
    }
}
