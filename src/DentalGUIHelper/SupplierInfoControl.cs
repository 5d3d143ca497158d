/*
 * Shows a supplier's logo, caption and description in a WPF user control, with an optional warning
 * for unsigned attachments. Most properties pass straight through to the named elements created by
 * InitializeComponent, so the constructor must run first. The Text setter turns the description
 * into inlines with clickable links. Link clicks go to the shared static handler if one is set,
 * otherwise to OnNavigationRequest, which opens the URL and shows a translated message if that
 * fails.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;

namespace DentalGUIHelper
{
    public partial class SupplierInfoControl : UserControl
    {
        /// <summary>
        /// Shared by every instance and read only when Text is assigned, so changing it later does
        /// not rewire links in descriptions already built.
        /// </summary>
        public static RoutedEventHandler LinkClickHandler;

        ImageSource _logo = null;
        string _caption = null;
        string _text = null;
        
        public ImageSource Logo
        {
            get { return _logo; }
            set
            {
                _logo = value;
                // Clearing first means that assigning the same image again still counts as a
                // change on the element.
                imageManufacturerLogo.Source = null;
                imageManufacturerLogo.Source = _logo;
            }
        }

        public double LogoMinHeight
        {
            get { return imageManufacturerLogo.MinHeight; }
            set
            {
                imageManufacturerLogo.MinHeight = value;
            }
        }

        public double LogoMaxHeight
        {
            get { return imageManufacturerLogo.MaxHeight; }
            set { imageManufacturerLogo.MaxHeight = value; }
        }

        public double LogoMinWidth
        {
            get { return imageManufacturerLogo.MinWidth; }
            set { imageManufacturerLogo.MinWidth = value; }
        }

        public double LogoMaxWidth
        {
            get { return imageManufacturerLogo.MaxWidth; }
            set { imageManufacturerLogo.MaxWidth = value; }
        }
        
        public double LogoHeight
        {
            get { return imageManufacturerLogo.Height; }
            set { imageManufacturerLogo.Height = value; }
        }

        public double LogoWidth
        {
            get { return imageManufacturerLogo.Width; }
            set { imageManufacturerLogo.Width = value; }
        }

        public string Caption
        {
            get { return _caption; }
            set
            {
                _caption = value;
                // Emptied before assigning, as with the logo, so that reassigning an equal string
                // still updates the element.
                caption.Text = "";
                caption.Text = _caption;
            }
        }

        public double CaptionFontSize
        {
            get { return caption.FontSize; }
            set { caption.FontSize = value; }
        }

        public FontWeight CaptionFontWeight
        {
            get { return caption.FontWeight; }
            set { caption.FontWeight = value; }
        }

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                // Old inlines are removed so that the new description replaces the previous one
                // rather than being appended to it.
                description.Inlines.Clear();
                // The handler is fixed at this moment: the static one when it is non-null,
                // otherwise this instance's OnNavigationRequest.
                description.Inlines.AddRange(DentalConfig.InTextUrlReplacer.GenerateClickableTextBlockContent(_text, LinkClickHandler ?? new RoutedEventHandler(OnNavigationRequest)));
            }
        }

        public void OnNavigationRequest(object sender, RoutedEventArgs e)
        {
            // Only clicks that come from a Hyperlink are handled; other routed sources are
            // ignored.
            if (e.OriginalSource is Hyperlink link)
            {
                var targetURL = link.NavigateUri.ToString();
                try
                {
                    // Try to open the url with default web browser
                    System.Diagnostics.Process.Start(targetURL);
                }
                catch
                {
                    // Any failure to start the process is caught here, and the URL is inserted
                    // into the translated message at its format placeholder.
                    DentalConfig.SolverenMessageBox.Show(string.Format(DentalConfig.ConfigBase.Translation["CouldNotOpenWebbrowserForURL"], targetURL));
                }
            }
        }

        public SupplierInfoControl()
        {
            InitializeComponent();
        }

        public bool ShowUnsignedWarning
        {
            // Setter only; false collapses the icon and the text, while true also reloads the
            // tooltip, the icon image and the warning text from config every time.
            set
            {
                UnsignedAttachmentWarningIcon.Visibility = (value ? Visibility.Visible : Visibility.Collapsed);
                UnsignedAttachmentWarningText.Visibility = (value ? Visibility.Visible : Visibility.Collapsed);
                if (value)
                {
                    UnsignedAttachmentWarningIcon.ToolTip = DentalConfig.ConfigBase.Translation["UnsignedAttachmentWarning"];
                    UnsignedAttachmentWarningIcon.Source = DentalConfig.ConfigBase.Icon["UnsignedAttachmentWarningIcon"];
                    UnsignedAttachmentWarningText.Text = DentalConfig.ConfigBase.Translation["UnsignedAttachmentWarning"];
                    UnsignedAttachmentWarningText.Visibility = Visibility.Visible;
                }
            }
        }
    }
}
