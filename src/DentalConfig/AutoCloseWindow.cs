/*
 * Shows a window that closes itself TimeToShow milliseconds after its native window exists, with
 * opacity fades whose lengths come from application settings. The constructor adds event triggers
 * for the fades and hooks SourceInitialized and Closing. SourceInitialized starts a
 * DispatcherTimer whose tick calls Close. While a fade-out is configured and unfinished, Closing
 * cancels the close and starts the fade-out storyboard instead. When that storyboard completes, it
 * sets a flag and calls Close again, which is then allowed. OnClosed stops the timer and drops it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using DentalGUIHelper;
using System.Windows.Interop;

namespace DentalConfig
{
    /// <summary>
    /// Will close after some time
    /// fading in and fading out is supported
    /// </summary>
    public class AutoCloseWindow : Window
    {
        #region fields

        /// <summary>
        /// In milliseconds; a value of zero or less means no timer is created and the window stays
        /// until closed by other code.
        /// </summary>
        int _time2Show;
        DispatcherTimer _autoCloseTimer;
        /// <summary>
        /// Stays false while a fade-out is set up and not yet finished, and until then Closing
        /// cancels every close unless DisableFadeout is set.
        /// </summary>
        bool closeStoryBoardCompleted;
        /// <summary>
        /// if the Timer forces the close it is required to call Close again to
        /// close the window
        /// </summary>
        private bool _timerForcesClose = false;

        #endregion //fields


        #region properties

        /// <summary>
        /// Read only in SourceInitialized, so it has to be set before the window is shown to take
        /// effect.
        /// </summary>
        public int TimeToShow
        {
            get { return _time2Show; }
            set { _time2Show = value; }
        }

        #endregion //properties

        /// <summary>
        /// stops the current window from being animated
        /// </summary>
        public bool DisableFadeout { get; set; }

        #region constructors

        public AutoCloseWindow()
        {
            // A setting of zero or less adds no fade-in trigger, so the window appears at full
            // opacity.
            if (ConfigBase.ApplicationSettings.AutoCloseWindow_FadeInDuration > 0)
            {
                EventTrigger trigger1 = new EventTrigger(FrameworkElement.LoadedEvent);
                BeginStoryboard bsk1 = new BeginStoryboard();
                bsk1.Storyboard = GetLoadedStoryboard();
                trigger1.Actions.Add(bsk1);
                this.Triggers.Add(trigger1);
            }

            if (ConfigBase.ApplicationSettings.AutoCloseWindow_FadeOutDuration > 0)
            {
                EventTrigger trigger = new EventTrigger(FrameworkElement.UnloadedEvent);
                BeginStoryboard bsk = new BeginStoryboard();
                bsk.Storyboard = GetCloseStoryboard();
                trigger.Actions.Add(bsk);
                this.Triggers.Add(trigger);
            }
            else
            {
                // no actions required!!
                closeStoryBoardCompleted = true;
            }
            // Needed so that an opacity below one shows what lies behind the window; WPF then
            // requires WindowStyle None by the time the window is shown.
            AllowsTransparency = true;

            // Starting the timer here makes the show time count from creation of the native
            // window, not from construction.
            SourceInitialized += AutoCloseWindow_SourceInitialized;
            Closing += new System.ComponentModel.CancelEventHandler(AutoCloseWindow_Closing);
        }

        void AutoCloseWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // E.g. with a 300 ms fade-out, the first Close is cancelled and a 300 ms animation
            // runs, and its completion closes the window for real; each further cancelled close
            // starts another storyboard.
            if (!closeStoryBoardCompleted && !DisableFadeout)
            {
                GetCloseStoryboard().Begin();
                e.Cancel = true;
            }
        }

        Storyboard GetLoadedStoryboard()
        {
            Storyboard sb = new Storyboard();
            // Animates Opacity once from 0 to 1 over the fade-in setting, in milliseconds.
            DoubleAnimation da = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(ConfigBase.ApplicationSettings.AutoCloseWindow_FadeInDuration)));
            da.AutoReverse = false;
            da.RepeatBehavior = new RepeatBehavior(1);
            sb.Children.Add(da);
            Storyboard.SetTarget(da, this);
            Storyboard.SetTargetProperty(da, new PropertyPath(OpacityProperty));
            return sb;
        }
        Storyboard GetCloseStoryboard()
        {
            Storyboard sb = new Storyboard();
            DoubleAnimation da = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromMilliseconds(ConfigBase.ApplicationSettings.AutoCloseWindow_FadeOutDuration)));
            da.AutoReverse = false; ;
            da.RepeatBehavior = new RepeatBehavior(1);
            sb.Children.Add(da);
            Storyboard.SetTarget(da, this);
            Storyboard.SetTargetProperty(da, new PropertyPath(OpacityProperty));
            // The completion handler performs the second Close that actually ends the window.
            sb.Completed += new EventHandler(sb_Completed);
            return sb;
        }

        void sb_Completed(object sender, EventArgs e)
        {
            closeStoryBoardCompleted = true;
            try
            {
                Close();
            }
            catch { }
        }

        /// <summary>
        /// Same as the default constructor with TimeToShow set in advance.
        /// </summary>
        public AutoCloseWindow(int time2Show_ms)
            : this()
        {
            _time2Show = time2Show_ms;
        }
        #endregion //constructors



        #region methods

        void _autoCloseTimer_Tick(object sender, EventArgs e)
        {
            DispatcherTimer worker = sender as DispatcherTimer;
            // A tick that arrives after OnClosed has cleared the field only stops the timer that
            // raised it.
            if (_autoCloseTimer == null)
            {
                if (worker is DispatcherTimer && worker.IsEnabled)
                {
                    worker.Stop();
                    return;
                }
                return;
            }
            // Stopping before Close means a close that the fade-out cancels cannot be retried by
            // later ticks.
            _autoCloseTimer.Stop(); //do not try to close again
            _timerForcesClose = true;

            try
            {
                Close();
            }
            catch (Exception)
            {}
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // When the window is closed by other code the timer is stopped here so it cannot tick
            // afterwards; when the timer caused the close it was already stopped in the tick
            // handler.
            if((_autoCloseTimer != null) && (!_timerForcesClose))
                _autoCloseTimer.Stop();
            _autoCloseTimer = null;
        }

        void AutoCloseWindow_SourceInitialized(object sender, EventArgs e)
        {
            if (_time2Show > 0)
            {
                _autoCloseTimer = new DispatcherTimer();
                // E.g. TimeToShow 5000 closes the window, or starts its fade-out, five seconds
                // after SourceInitialized.
                _autoCloseTimer.Interval = TimeSpan.FromMilliseconds(_time2Show);
                _autoCloseTimer.Tick += new EventHandler(_autoCloseTimer_Tick);
                _autoCloseTimer.Start();
            }

        }
        #endregion //methods
    }
}
