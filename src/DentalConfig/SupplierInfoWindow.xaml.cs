/*
 * A borderless, fixed-size window that sizes itself to its content and hosts a supplier
 * information control. The parameterless constructor sets up the window chrome and the optional
 * foreground brush. The detailed constructor chains to it, then fills the control and sets whether
 * the close button is shown.
 */
using DentalGUIHelper;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;

namespace DentalConfig
{
    public partial class SupplierInfoWindow : AutoCloseWindow
    {
        private Dictionary<Button, int> _buttonMapping = new Dictionary<Button, int>();

        public SupplierInfoWindow()
            : base()
        {
            InitializeComponent();
            WindowStyle = System.Windows.WindowStyle.None;
            SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
            ResizeMode = System.Windows.ResizeMode.NoResize;

            VisualTreeConfigurator.Walk(this);

            if (ConfigBase.ApplicationSettings.AutoStyleTextBlock)
            {
                // SetResourceReference makes a dynamic reference, so the foreground follows later
                // changes to the "BlackBrush" resource.
                this.SetResourceReference(System.Windows.Controls.Control.ForegroundProperty, "BlackBrush");
            }
        }

        public SupplierInfoWindow(int duration, bool userCanClose, 
            ImageSource logo, string caption, string description, bool? IsSigned)
            : this()
        {
            TimeToShow = duration;
            supplierInfoContol.Logo = logo;
            supplierInfoContol.Caption = caption;
            supplierInfoContol.Text = description;
            
            // The test is on "not true", so both false and null turn the unsigned warning on. Only
            // true leaves it at the control's own default.
            if (IsSigned != true) supplierInfoContol.ShowUnsignedWarning = true;

            closeButton.Visibility = userCanClose ? Visibility.Visible : Visibility.Collapsed;


        }



        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Any exception thrown while closing is swallowed, so the click handler never lets
                // it escape.
                this.Close();
            }
            catch
            {
            }
        }
    }
}
