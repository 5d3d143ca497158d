using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DentalGUIHelper
{
    /// <summary>
    /// Tool window that holds a control as content and supports a hidden mode.
    /// </summary>
    [TemplatePart(Name = PART_TitleBar, Type = typeof(UIElement))]
    [TemplatePart(Name = PART_Close, Type = typeof(Button))]
    public class DentalToolWindowBase : DentalGUIHelper.DockableWindow
    {
        private bool m_HiddenWindowInitialized = false;
        public bool IsDisposed { get; set; }

        public bool HiddenWindowInitialized
        {
            get { return this.m_HiddenWindowInitialized; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="ctrlToHold">The control shown as content of the tool window.</param>
        /// <param name="title"></param>
        public DentalToolWindowBase(System.Windows.Window owner, System.Windows.FrameworkElement ctrlToHold, string title)
            : this(owner, ctrlToHold, title, (string)null)
        { }

        public DentalToolWindowBase(System.Windows.Window owner, System.Windows.FrameworkElement ctrlToHold, string title, string keywordWindowPositionFile_if_ends_with_exclamation_mark_the_file_is_reacreated_on_program_start)
            : base(owner, keywordWindowPositionFile_if_ends_with_exclamation_mark_the_file_is_reacreated_on_program_start)
        {
            this.Title = DentalConfig.ConfigBase.Translation[title];
            this.WindowStyle = WindowStyle.None; //problems with task bar icon otherwise, especially at reopen after Window.hide (altough ShowInTaskbar is false)

            this.WindowState = WindowState.Normal;
            this.ResizeMode = ResizeMode.NoResize; //if resizing allowed, we would have to implement updating the Anchor in the call stack
            this.SizeToContent = System.Windows.SizeToContent.WidthAndHeight; //let the window determine the size all the time - it will recalc everytime the update content layout method is requested

            this.Control = ctrlToHold;
            this.Control.IsVisibleChanged += this.Control_IsVisibleChanged;
            this.Activated += this.DentalToolWindow_Activated;
            this.Closed += this.DentalToolWindow_Closed;
            var cl = ctrlToHold as DentalConfig.IDentalToolWindowConfirmOrRequestClosing;
            if (cl != null)
            {
                cl.RequestClosing += new DentalConfig.RequestClosingEvent(this.CloseToolWindow);
            }

            //we cant use style in XAML since we want to attach the style to the window without using XAML
            if (DentalConfig.ConfigBase.ApplicationSettings.AutoStyleTextBlock)
            {
                this.SetResourceReference(System.Windows.Controls.Control.ForegroundProperty, "BlackBrush");
            }
        }

        public int TitlebarHeight
        {
            get { return (int)GetValue(TitlebarHeightProperty); }
            set { SetValue(TitlebarHeightProperty, value); }
        }
        public static readonly DependencyProperty TitlebarHeightProperty = DependencyProperty.Register(
            "TitlebarHeight", typeof(int), typeof(DentalToolWindowBase), new PropertyMetadata(22));

        protected bool ShowTitleBar
        {
            get { return (bool)GetValue(ShowTitleBarProperty); }
            set { SetValue(ShowTitleBarProperty, value); }
        }

        public static readonly DependencyProperty ShowTitleBarProperty = DependencyProperty.Register(
            "ShowTitleBar", typeof(bool), typeof(DentalToolWindowBase), new PropertyMetadata(true));

        private const string PART_TitleBar = "PART_TitleBar";
        private const string PART_Close = "PART_Close";

        static DentalToolWindowBase()
        {
            //required for styling
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DentalToolWindowBase), new FrameworkPropertyMetadata(typeof(DentalToolWindowBase)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            UIElement titleBar = this.GetTemplateChild(PART_TitleBar) as UIElement;
            if (titleBar != null)
            {
                titleBar.MouseDown += new MouseButtonEventHandler(this.OnTitleBarMouseDown);
                titleBar.MouseUp += new MouseButtonEventHandler(this.OnTitleBarMouseUp);
            }
            Button close = this.Template.FindName(PART_Close, this) as Button;
            if (close != null)
            {
                close.Click += new RoutedEventHandler(this.OnCloseClick);
            }
        }

        /// <summary>
        /// Closes the tool window if the content confirms closing.
        /// </summary>
        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            var cl = this.Control as DentalConfig.IDentalToolWindowConfirmOrRequestClosing;
            if (cl == null || (cl != null && cl.ConfirmClosing()))
            {
                this.CloseToolWindow(cl as System.Windows.UIElement);
            }
        }

        private void CloseToolWindow(System.Windows.UIElement sender)
        {
            var dr = sender as DentalConfig.IDentalToolWindowDialogResult;
            // DialogResult exists only for a window shown modally
            if (dr != null && this.IsModal)
            {
                this.DialogResult = dr.DialogResult;
            }
            this.Close();
        }

        protected void OnTitleBarMouseDown(object sender, MouseButtonEventArgs e)
        {
            Point point = e.GetPosition(this);
            if ((e.ChangedButton == MouseButton.Left) && (e.ClickCount == 1))
                this.DragMove();
        }

        protected void OnTitleBarMouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.Content = null;
                    IsDisposed = true;
                }
                catch (Exception)
                { }
            }
            base.Dispose(disposing);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            this.IsCheckAndCorrectPositionIfNecessary = ShowTitleBar;
            base.OnSourceInitialized(e);

            bool windowHidden = this.Content != null && this.Content is DentalToolWindowAllowHiddenWindowExecutionInterface && (this.Content as DentalToolWindowAllowHiddenWindowExecutionInterface).DentalToolWindowHideDuringExecution;
            if (windowHidden)
            {
                this.m_HiddenWindowInitialized = true;
                this.Visibility = Visibility.Hidden;
                this.Hide();
            }
        }

        private void DentalToolWindow_Closed(object sender, System.EventArgs e)
        {
            var ctrl = this.Control;
            if (ctrl != null)
            {
                try
                {
                    ctrl.Visibility = Visibility.Collapsed;
                    System.IDisposable idis = ctrl as System.IDisposable;
                    if (idis != null)
                    {
                        idis.Dispose();
                    }
                }
                catch (Exception exc) { DentalConfig.ErrorReporting.HandleException(exc); }
            }
            try
            {
                this.Dispose();
            }
            catch (Exception exc) { DentalConfig.ErrorReporting.HandleException(exc); }
        }

        private void DentalToolWindow_Activated(object sender, System.EventArgs e)
        {
            if (m_HiddenWindowInitialized)
            {
                return;
            }
            if (this.Control != null)
            {
                Control.Visibility = this.Visibility;
            }
        }

        private void Control_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = this.Control;
            if (ctrl == null || ctrl.Visibility == System.Windows.Visibility.Hidden || ctrl.Visibility == System.Windows.Visibility.Collapsed)
            {
                try
                {
                    //force closing window content visibility changed because the function exited
                    if (!this.showMethodDone)
                    { this.closePending = true; } //user may have called show and close within one call stack, allowing no time to initialize for closing
                    else if (!this.IsClosingEventRunning)
                    {
                        this.Close();
                    }
                }
                catch (Exception) { }
            }
        }

        private bool showMethodDone = false;
        private bool closePending = false;

        public FrameworkElement Control
        {
            get { return this.Content as FrameworkElement; }
            set { this.Content = value; }
        }

        /// <summary>
        /// Looks for a toolwindow in the owner whose content matches the given type <para></para>
        /// This allows e.g. to check wether ids map window is already open before opening another. 
        /// </summary>
        /// <param name="type"></param>
        /// <param name="owner"></param>
        /// <returns></returns>
        public static Window IsToolWindowOpen(Type type, DependencyObject owner)
        {
            return DentalGUIHelper.UIHelper.FindWindowForControl(type, owner);
        }

        /// <summary>
        /// Looks for an toolwindow in the owner whose content matches the given type and brings it to forground ensuring it is restored and visible.
        /// </summary>
        /// <param name="ofThisType"></param>
        /// <param name="owner"></param>
        /// <returns>The return value is the same as for IsToolWindowOpen</returns>
        public static Window BringToolWindowToForegroundIfExistsAndReturn(Type ofThisType, DependencyObject owner)
        {
            return DentalGUIHelper.UIHelper.BringToolWindowToForegroundIfExistsAndReturn<DentalToolWindowBase>(ofThisType, owner);
        }

        public void Show()
        {
            if (this.m_HiddenWindowInitialized)
            {
                return;
            }
            base.Show();
            this.showMethodDone = true;
            if (this.closePending)
            { this.Close(); }
        }

        public void Activate()
        {
            if (this.m_HiddenWindowInitialized)
            {
                return;
            }
            base.Activate();
        }
    }
}
