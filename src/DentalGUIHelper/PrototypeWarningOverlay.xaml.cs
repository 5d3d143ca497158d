/*
 * A warning overlay showing an icon and a translated prototype warning text that fades out on the
 * first mouse entry or by itself once rendered inside an initialized window. IsHitTestVisible
 * doubles as a one-shot flag: it turns false when a fade is scheduled or started, so each
 * automatic trigger fires at most once and the overlay stops taking mouse input. FadeToValue gives
 * 0 or 0.1 for binding, depending on whether it fades out completely.
 */
using DentalConfig;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System;
using System.Windows.Threading;

namespace DentalGUIHelper
{
    /// <summary>
    /// Interaction logic for PrototypeWarningOverlay.xaml
    /// </summary>
    public partial class PrototypeWarningOverlay : UserControl
    {
        private bool _isMedicalPrototype;
        private bool _fadeOutCompletely;

        public PrototypeWarningOverlay(bool fadeOutCompletely, bool isMedicalPrototype)
        {
            InitializeComponent();
            _fadeOutCompletely = fadeOutCompletely;
            _isMedicalPrototype = isMedicalPrototype;

            this.DataContext = this;
        }

        public PrototypeWarningOverlay(bool fadeOutCompletely) : this(fadeOutCompletely, false) { }

        /// <summary>
        /// By default the overlay fades out completely and shows the non-medical text.
        /// </summary>
        public PrototypeWarningOverlay() : this(true, false) { }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.IsHitTestVisible)
            {
                StartFadeOut();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Uses the FadeOut storyboard from the control's resources, aimed at this control.
        /// </summary>
        public void StartFadeOut() {
            IsHitTestVisible = false;
            var storyboard = FindResource("FadeOut") as Storyboard;
            Storyboard.SetTarget(storyboard, this);
            storyboard.Begin();
        }

        public ImageSource WarningImage { get { return ConfigBase.Icon["MedicalPrototypeWarningIcon"]; } }

        /// <summary>
        /// Chooses between the medical and the general prototype message by the flag given to the
        /// constructor.
        /// </summary>
        public string WarningText => _isMedicalPrototype ? ConfigBase.Translation["MedicalPrototypeWarningMessageEECs"] : ConfigBase.Translation["PrototypeWarningMessage"];

        public double FadeToValue => _fadeOutCompletely ? 0 : 0.1;

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Initial fade down:
            if (this.IsHitTestVisible)
            {
                // try to find the owner window:
                Window parentWindow = Window.GetWindow(this);
                // Waiting until the window is initialized keeps the fade from being scheduled too
                // early. ApplicationIdle priority delays it until the dispatcher has no other
                // pending work, not during the render pass itself.
                if (parentWindow != null && parentWindow.IsInitialized) {
                    IsHitTestVisible = false;
                    parentWindow.Dispatcher.BeginInvoke(new Action(StartFadeOut), DispatcherPriority.ApplicationIdle);
                }
            }
            base.OnRender(drawingContext);
        }
    }
}
