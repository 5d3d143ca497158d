/*
 * WPF window that shows one caller-supplied element in its contentContainer panel and chooses how
 * to cover its owner once the native window exists. Sizing and behaviors are attached in the
 * SourceInitialized handler. Closing goes through FinishDialog, which only closes the window.
 */
using system = global::System;
using collections = global::System.Collections.Generic;
using diagnostics = global::System.Diagnostics;
using io = global::System.IO;
using linq = global::System.Linq;
using net = global::System.Net;
using reflection = global::System.Reflection;
using print = global::System.Printing;
using text = global::System.Text;

using controls = global::System.Windows.Controls;
using media = global::System.Windows.Media;

using config = global::DentalConfig;
using gencon = global::DentalConfig;

namespace DentalGUIHelper
{
    /// <summary>
    /// Interaction logic for SolverenContentInStripeWindow.xaml
    /// </summary>
    public partial class SolverenContentInStripeWindow : gencon.Behavior.IModalOverlayWindow
    {
        public SolverenContentInStripeWindow()
        {
            this.InitializeComponent();
#pragma warning disable 0618
            // SourceInitialized is raised after the window handle is created and before the window
            // is first shown, so the handler reads Owner at that point.
            this.SourceInitialized += this.SolverenMessageBoxWindow_Initialized;
#pragma warning restore 0618
        }

        /// <summary>
        /// A null element throws ArgumentNullException after the chained constructor has already
        /// run InitializeComponent.
        /// </summary>
        public SolverenContentInStripeWindow(system.Windows.UIElement content)
            : this()
        {
            if (content == null)
            {
                throw new system.ArgumentNullException();
            }

            this.contentContainer.Children.Add(content);
        }

        /// <summary>
        /// If SolverenMessageBoxBlocksSoftwareOnly is off, there is no owner, or the owner is
        /// maximized, the window is maximized, and MaximizeBehavior is attached only when the
        /// setting is on. With the setting on and a non-maximized owner, it gets
        /// ModalOverlayWindowBehavior instead. VisualTreeConfigurator.Walk runs in every case.
        /// </summary>
        void SolverenMessageBoxWindow_Initialized(object sender, system.EventArgs e)
        {
            if (!gencon.ConfigBase.ApplicationSettings.SolverenMessageBoxBlocksSoftwareOnly || this.Owner == null || this.Owner.WindowState == system.Windows.WindowState.Maximized)
            {
                if (gencon.ConfigBase.ApplicationSettings.SolverenMessageBoxBlocksSoftwareOnly)
                {
                    MaximizeBehavior.Attach(this);
                }
                this.WindowState = system.Windows.WindowState.Maximized;
            }
            else if (this.Owner != null)
            {
                gencon.Behavior.ModalOverlayWindowBehavior.SetIsAttached(this, true);
            }

            config.VisualTreeConfigurator.Walk(this);
        }

        /// <summary>
        /// A null value, or any value that cannot be unboxed to MessageBoxResult such as a string,
        /// leaves the result at Cancel.
        /// </summary>
        public virtual void CloseFromOutsideCodeBehind(object useThisResult)
        {
            system.Windows.MessageBoxResult r = system.Windows.MessageBoxResult.Cancel;
            if (useThisResult != null)
            {
                try
                {
                    r = (system.Windows.MessageBoxResult)useThisResult;
                }
                catch { }
            }
            this.FinishDialog(r);
        }

        protected void FinishDialog(system.Windows.MessageBoxResult result)
        {
            this.Close();
        }

        /// <summary>
        /// Reports that the content fits for any size.
        /// </summary>
        public bool DoesContentFit(system.Windows.Size availableSize)
        {
            return true;
        }
    }
}
