using System;
using System.Reflection;
using System.Windows.Forms;

namespace DentalConfig
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow
    {
        public AboutWindow(ApplicationSettingsProviderBase ApplicationSettings, I18nProvider Translation, string copyrightYearFrom)
        {
            InitializeComponent();
            var assemblyVersion = Assembly.GetEntryAssembly().GetName().Version;
            var hardCodedMarketingName = ConfigBase.ApplicationSettings.HardCodedMarketingName;
            // A null marketing name becomes empty. Any other value gets a leading space so it sits
            // after "Major.Minor" in the version line.
            hardCodedMarketingName = hardCodedMarketingName == null ? "" : " " + hardCodedMarketingName;
            tbAboutInfo.Text = ApplicationSettings.VendorProductName + ", version " + ApplicationSettings.VendorProductVersion + " " + ApplicationSettings.VendorProductVersionAboutBoxExtended + Environment.NewLine + Environment.NewLine +
                        "Developed by welnodor GmbH" + Environment.NewLine +
                        "Copyright © " + copyrightYearFrom + "-" + ApplicationSettings.CopyrightYearTo + " welnodor GmbH" + Environment.NewLine +
                        "Version " + assemblyVersion.Major + "." + assemblyVersion.Minor + hardCodedMarketingName + " Engine build " + assemblyVersion.Build +
                         " (" + AboutWindow.BuildDateString + ") " + (ConfigBase.Is64Bit ? " [<64-Bit>] " : "[<32-bit>]");
            
            VisualTreeConfigurator.Walk(this);
            string captionCandidate = "About";
            // The caption starts as "About" and is passed by ref so TryTranslate can replace it.
            // Whatever it holds afterwards becomes the window title.
            Translation.TryTranslate("AboutWindow", ref captionCandidate);
            this.Title = captionCandidate;
        }

        /// <summary>
        /// Setting Owner before ShowDialog ties the modal window to the caller's window. The call
        /// blocks until the dialog is closed.
        /// </summary>
        public static void Show(System.Windows.Window owner, ApplicationSettingsProviderBase ApplicationSettings, I18nProvider Translation, string copyrightYearFrom)
        {
            var win = new AboutWindow(ApplicationSettings, Translation, copyrightYearFrom);
            win.Owner = owner;
            win.ShowDialog();
        }

        /// <summary>
        /// "About"-MenuItem unten im Context-Menu des Mainwindows hinzufügen.
        /// </summary>
        public static void AddToContextMenu(System.Windows.Window owner, ToolStripItemCollection objectItem, ApplicationSettingsProviderBase ApplicationSettings, I18nProvider Translation, string copyrightYearFrom)
        {
            ToolStripMenuItem tsmiAbout = null;
            // The label is translated once, when the item is added. The click lambda captures the
            // arguments and opens a new dialog on every click.
            tsmiAbout = new ToolStripMenuItem(Translation["AboutBox"], null, (object sender, EventArgs args) =>
            {
                AboutWindow.Show(owner, ApplicationSettings, Translation, copyrightYearFrom);
            });
            objectItem.Add(tsmiAbout);
        }

        /// <summary>
        /// The assembly's Build number is treated as a count of days after 2000-01-01. For example,
        /// build 40 gives 2000-02-10.
        /// </summary>
        public static DateTime BuildDate
        {
            get
            {
                // Efficiency is not of concern; happens only once at dialog creation.
                DateTime start = new DateTime(2000, 1, 1);
                DateTime date = start.AddDays(Assembly.GetEntryAssembly().GetName().Version.Build);

                return date;
            }
        }

        /// <summary>
        /// The date is formatted as year-month-day, with month and day padded to two digits by
        /// hand. For example, build 40 gives "2000-02-10".
        /// </summary>
        public static string BuildDateString
        {
            get
            {
                // Efficiency is not of concern; happens only once at dialog creation.
                DateTime date = AboutWindow.BuildDate;

                // printing of dates with leading zeroes
                string strDate = date.Year + "-";
                // A single-digit month such as 2 gets a "0" prefix, giving "02". The day is
                // handled the same way below.
                if ((date.Month).ToString().Length < 2)
                {
                    strDate += "0";
                }
                strDate += date.Month + "-";
                if ((date.Day).ToString().Length < 2)
                {
                    strDate += "0";
                }
                strDate += date.Day;

                return strDate;
            }
        }

        private void bClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
