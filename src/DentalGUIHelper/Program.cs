/*
 * Shows short notices in a borderless, non-activating window pinned near the top right of the
 * application's main window. The window is a single shared instance that Instance creates lazily
 * on the UI thread. Callers on any thread add or remove notices, and each such call re-posts
 * itself to the UI dispatcher so the two ObservableCollections are only changed there. At most
 * four notices are bound to the item list at once; further ones wait in a first-in, first-out
 * buffer and move up one per removal. A row shrinks to zero height when its fade ends, and
 * reaching zero height removes its notice, which frees a slot.
 */
using DentalConfig;
using ExtensionMethods;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
namespace DentalGUIHelper
{
    /// <summary>
    /// Interaction logic for SolverenNotificationsWindow.xaml
    /// </summary>
    public partial class SolverenNotificationsWindow : Window
    {
        /// <summary>
        /// Maximum number of notices shown together; AddNotification sends the fifth and later ones
        /// to _buffer.
        /// </summary>
        private const byte MAX_NOTIFICATIONS = 4;
        /// <summary>
        /// Built once and frozen, so one static instance is shared. The fade-in runs from 0.01 to
        /// full opacity over two seconds. The fade-out starts after the configured number of
        /// seconds and also lasts two seconds; with a setting of 5 it runs from second 5 to second
        /// 7. Both animations target the element named NotificationWindow, which is the row Grid in
        /// the item template.
        /// </summary>
        public static Storyboard FadeStoryboard
        {
            get
            {
                if (_FadeStoryboard == null)
                {
                    _FadeStoryboard = new Storyboard();
                    DoubleAnimation DaFadeIn = new DoubleAnimation(0.01, 1, TimeSpan.FromSeconds(2));
                    Storyboard.SetTargetName(DaFadeIn, "NotificationWindow");
                    Storyboard.SetTargetProperty(DaFadeIn, new PropertyPath(UIElement.OpacityProperty));
                    _FadeStoryboard.Children.Add(DaFadeIn);

                    var DaFadeOut = new DoubleAnimation(1, 0, TimeSpan.FromSeconds(2));
                    Storyboard.SetTargetName(DaFadeOut, "NotificationWindow");
                    Storyboard.SetTargetProperty(DaFadeOut, new PropertyPath(UIElement.OpacityProperty));
                    DaFadeOut.BeginTime = TimeSpan.FromSeconds(ConfigBase.ApplicationSettings.SolverenNotificationHideAfterSeconds);
                    _FadeStoryboard.Children.Add(DaFadeOut);
                    // Freezing makes the storyboard read-only, so it has to come after all
                    // children are added.
                    _FadeStoryboard.Freeze();

                }
                return _FadeStoryboard;
            }
        }
    
        /// <summary>
        /// Notices bound to the item list on screen, through the DataContext set in the
        /// constructor.
        /// </summary>
        private ObservableCollection<Notification> _notifications = new ObservableCollection<Notification>();
        /// <summary>
        /// Notices waiting for a free slot, oldest first; RemoveNotification moves index 0 into
        /// _notifications.
        /// </summary>
        private readonly ObservableCollection<Notification> _buffer = new ObservableCollection<Notification>();
        public SolverenNotificationsWindow()
        {

            InitializeComponent();
            NotificationsControl.DataContext = _notifications;

            // Registers this window as the shared instance even when it is constructed directly
            // rather than through Instance.
            _instance = this;
            this.ContentRendered += SolverenNotificationsWindow_ContentRendered;
        }
        /// <summary>
        /// Makes the ContentRendered repositioning run once per showing; RemoveNotification clears
        /// it when the last notice goes, so the next showing repositions again.
        /// </summary>
        private bool SolverenNotificationsWindow_ContentRendered_DoneOnce = false;
        private void SolverenNotificationsWindow_ContentRendered(object sender, EventArgs e)
        {
            // Repositioning measures against the owner, so it waits until an owner is set and at
            // least one notice exists.
            if (!this.SolverenNotificationsWindow_ContentRendered_DoneOnce && this.Owner != null && this._notifications != null && this._notifications.Count > 0)
            {
                this.SolverenNotificationsWindow_ContentRendered_DoneOnce = true;
                parentWindow_SizeOrLocationChanged(this.Owner, null);
            }
        }
        /// <summary>
        /// Source of notice Ids, starting at 0 for each window; the item template copies the Id
        /// into the row's Tag so NotificationWindowSizeChanged can find the notice again.
        /// </summary>
        private int count;
        private static SolverenNotificationsWindow _instance;

        private static Storyboard _FadeStoryboard;

        /// <summary>
        /// Extra pixels added to the distance from the main window's right and top edges by
        /// parentWindow_SizeOrLocationChanged.
        /// </summary>
        public static double AdditionalRightBorderOffset = 0;
        public static double AdditionalTopBorderOffset = 0;

        public static SolverenNotificationsWindow Instance
        {

            get
            {
                // A new window is created on first use and again once the previous one has started
                // closing, since a closed WPF window cannot be shown again.
                if (_instance == null || _instance.IsClosingOrWasClosed)
                {
                    if (Application.Current == null)
                        return null;
                    // Creation must run on the UI thread; after that, calls from other threads
                    // work because each public method re-posts itself to the dispatcher.
                    if (!Application.Current.Dispatcher.CheckAccess())
                        throw new Exception("Dear developer, please make sure to initialize the SolverenNotificationsWindow Instance from Main Thread once at the beginning of the application, if you plan to use multithreaded notifications");

                    _instance = new SolverenNotificationsWindow();

                    Window parentWindow = Application.Current.MainWindow;
                    // Owner is assigned only once the main window is loaded, because WPF rejects
                    // an owner window that has not been shown yet.
                    if (parentWindow.IsLoaded)
                        parentWindow_Loaded(parentWindow, null);
                    else
                        parentWindow.Loaded += parentWindow_Loaded;

                    // Keeps the notices aligned with the main window whenever it is resized or
                    // moved.
                    parentWindow.SizeChanged += parentWindow_SizeOrLocationChanged;

                    parentWindow.LocationChanged += parentWindow_SizeOrLocationChanged;

                    // Closes the notification window together with the main window so that it does
                    // not stay open on its own.
                    parentWindow.Closed += parentWindow_Closed;

                    parentWindow_SizeOrLocationChanged(parentWindow, null);
                }
                return _instance;

            }
        }

        private static void parentWindow_Loaded(object sender, EventArgs e)
        {

            Window parentWindow = sender as Window;
            if (_instance != null && parentWindow != null)
            {
                _instance.Owner = parentWindow;
                parentWindow_SizeOrLocationChanged(parentWindow, null);
            }


        }



        private static void parentWindow_Closed(object sender, EventArgs e)
        {
            if (_instance != null)
            {
                _instance.Close();
            }
        }

        /// <summary>
        /// Top is the parent's top plus 40 plus the extra top offset. Left is the parent's left
        /// plus its width, minus this window's width, the extra right offset and 20. For a parent
        /// at left 100 that is 1200 wide, this window's width of 300 and no offsets, Left is 100 +
        /// 1200 - 300 - 0 - 20 = 980.
        /// </summary>
        private static void parentWindow_SizeOrLocationChanged(object sender, EventArgs e)
        {
            Window parentWindow = sender as Window;
            if (parentWindow == null)
                return;

            double topOffset = 40 + AdditionalTopBorderOffset;
            double leftOffset = -_instance.Width - AdditionalRightBorderOffset - 20; // topleft

            _instance.Top = parentWindow.ActualTop() + topOffset;
            _instance.Left = parentWindow.ActualLeft() + parentWindow.ActualWidth + leftOffset;



        }

        public void AddNotification(Notification notification)
        {

            if (!Application.Current.Dispatcher.CheckAccess())
            {
                // BeginInvoke returns at once, so a call from a background thread adds the notice
                // later and asynchronously.
                Application.Current.Dispatcher.BeginInvoke(new Action(() => { this.AddNotification(notification); }));
                return;
            }



            foreach (Notification curNotification in this._notifications)
            {
                // A notice with the same title and message as one already shown is not added
                // again. Instead FadeIn is toggled, which raises change notifications for FadeIn
                // and leaves it at false.
                if (curNotification.Title == notification.Title && curNotification.Message == notification.Message)
                {
                    curNotification.FadeIn = true;
                    curNotification.FadeIn = false;
                    return;
                }
            }
            // A duplicate of a buffered notice is dropped without any change.
            foreach (var curNotification in _buffer)
            {
                if (curNotification.Title == notification.Title && curNotification.Message == notification.Message)
                {
                    return;
                }
            }

            // Only accepted notices take an Id, so duplicates do not use up numbers.
            notification.Id = count++;

            // Count + 1 > 4 means four notices are already shown, so the fifth one goes to the
            // buffer.
            if ((_notifications.Count + 1) > MAX_NOTIFICATIONS)
            {
                _buffer.Add(notification);
            }
            else
            {
                _notifications.Add(notification);
            }

            // only show after first notification is present

            if (_notifications.Count > 0 && !IsActive)
            {
                // Opacity is restored because RemoveNotification sets it to 0 when the list
                // empties.
                Topmost = false;
                this.Opacity = 1;

                try
                {
                    // With ShowActivated off in the XAML the window does not take focus, so
                    // IsActive normally stays false and Show is reached for each added notice.
                    this.Show();
                }
                catch (Exception exc)
                {

                    // Reports the failure without letting the exception reach the caller of
                    // AddNotification.
                    DentalConfig.ErrorReporting.HandleException(new Exception("SolverenNotificationCrashOnShow", exc), true);
                }
            }
        }

        private bool _notificationWindowWasClosed = false;
        private bool _notificationWindowClosing = false;

        /// <summary>
        /// Instance checks this to decide when to create a replacement window.
        /// </summary>
        public bool IsClosingOrWasClosed
        {
            get
            {
                return this._notificationWindowClosing || this._notificationWindowWasClosed;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            this._notificationWindowWasClosed = true;
            base.OnClosed(e);
        }
        /// <summary>
        /// Marks the window as closing first; if no handler cancels the close, it is also counted
        /// as closed before OnClosed runs.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            this._notificationWindowClosing = true;
            base.OnClosing(e);

            if (!e.Cancel)
            {
                this._notificationWindowWasClosed = true;
            }
        }

        public void RemoveNotificationAll()
        {

            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => { this.RemoveNotificationAll(); }));
                return;
            }

            // The buffer is cleared first, so the removals below have nothing to move up into the
            // visible list.
            _buffer.Clear();
            // Copied to a list because RemoveNotification changes _notifications during the loop.
            var found = _notifications.ToList();
            if (found.Count == 0)
                return;
            foreach (Notification n in found)
            {
                this.RemoveNotification(n, false);
            }
        }
        /// <summary>
        /// A null Message or Title matches any value, so passing both as null removes every notice.
        /// </summary>
        public void RemoveNotification(string Message, string Title)
        {

            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => { this.RemoveNotification(Message, Title); }));
                return;
            }

            // Matching buffered notices are removed first; otherwise a removal below could move
            // one of them into view.
            var found2 = _buffer.Where(n => (Title == null || n.Title == Title) && (Message == null || n.Message == Message)).ToList();
            foreach (var n in found2)
            {
                this._buffer.Remove(n);
            }

            var found = _notifications.Where(n => (Title == null || n.Title == Title) && (Message == null || n.Message == Message)).ToList();
            if (found.Count == 0)
                return;
            foreach (Notification n in found)
            {
                this.RemoveNotification(n, false);
            }
        }
        /// <summary>
        /// With the flag set, every notice with the same title and message is first removed through
        /// the string overload, and then this notice is handled.
        /// </summary>
        public void RemoveNotification(Notification notification, bool alsoRemoveAllNotificationsWithSameTitleAndMessage)
        {

            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => { this.RemoveNotification(notification, alsoRemoveAllNotificationsWithSameTitleAndMessage); }));
                return;
            }

            if (alsoRemoveAllNotificationsWithSameTitleAndMessage)
                this.RemoveNotification(notification.Message, notification.Title);
            if (_notifications.Contains(notification))
            {
                _notifications.Remove(notification);
            }
            // The oldest buffered notice fills the freed slot.
            if (_buffer.Count > 0 && _notifications.Count < MAX_NOTIFICATIONS)
            {
                _notifications.Add(_buffer[0]);
                _buffer.RemoveAt(0);
            }
            if (_notifications.Count < 1)
            {
                // Opacity 0 hides the content at once; Hide then follows through a dispatcher call
                // at Input priority.
                this.Opacity = 0;
                // give opportunity for Input dispatcherpriority to set this.Visible=false (if needed)
                Dispatcher.Invoke(new Action(Hide), DispatcherPriority.Input);
                this.SolverenNotificationsWindow_ContentRendered_DoneOnce = false;
            }


        }

        /// <summary>
        /// Handles each row Grid. When a row's height reaches 0, as it does at the end of the
        /// shrink animation, the notice whose Id is in the row's Tag is removed.
        /// </summary>
        private void NotificationWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize.Height != 0)
            {
                return;
            }
            var element = sender as FrameworkElement;
            if (element != null)
            {
                RemoveNotification(_notifications.First(n => n.Id == (int)element.Tag), false);
            }
        }

        /// <summary>
        /// The running fade of each shown row.
        /// </summary>
        private readonly Dictionary<FrameworkElement, Storyboard> _rowFades = new Dictionary<FrameworkElement, Storyboard>();

        /// <summary>
        /// Starts the fade of a new row; the fade starts again when the same notice is shown once more.
        /// </summary>
        private void NotificationRowLoaded(object sender, RoutedEventArgs e)
        {
            var element = sender as FrameworkElement;
            var notification = element == null ? null : element.DataContext as Notification;
            if (notification == null)
            {
                return;
            }
            PropertyChangedEventHandler restart = (s, args) =>
            {
                if (args.PropertyName == "FadeIn" && notification.FadeIn)
                {
                    StartFade(element);
                }
            };
            notification.PropertyChanged += restart;
            RoutedEventHandler unloaded = null;
            unloaded = (s, args) =>
            {
                notification.PropertyChanged -= restart;
                element.Unloaded -= unloaded;
                _rowFades.Remove(element);
            };
            element.Unloaded += unloaded;
            StartFade(element);
        }

        /// <summary>
        /// Runs a copy of FadeStoryboard on the row; once it has faded out, the row shrinks and is removed.
        /// </summary>
        private void StartFade(FrameworkElement element)
        {
            Storyboard running;
            if (_rowFades.TryGetValue(element, out running))
            {
                running.Stop(element);
            }
            Storyboard fade = FadeStoryboard.Clone();
            foreach (Timeline child in fade.Children)
            {
                child.ClearValue(Storyboard.TargetNameProperty);
                Storyboard.SetTarget(child, element);
            }
            fade.Completed += (s, args) =>
            {
                if (_rowFades.TryGetValue(element, out running) && running == fade)
                {
                    ShrinkRow(element);
                }
            };
            _rowFades[element] = fade;
            fade.Begin(element, true);
        }

        /// <summary>
        /// Animates the row's Height from its current ActualHeight to 0 over one second. The
        /// animation holds 0 at its end, which triggers NotificationWindowSizeChanged.
        /// </summary>
        private void ShrinkRow(FrameworkElement element)
        {
            if (element != null)
            {
                var sb = new Storyboard();
                var da = new DoubleAnimation(element.ActualHeight, 0, new Duration(new TimeSpan(0, 0, 1)));
                Storyboard.SetTargetProperty(da, new PropertyPath("Height"));
                sb.Children.Add(da);
                element.BeginStoryboard(sb);
            }
        }
    }


    /// <summary>
    /// Data for one notice; it raises PropertyChanged so the template's bound image and text update
    /// when a property changes.
    /// </summary>
    public class Notification : INotifyPropertyChanged

    {
        public Notification(string title, string message)
        {
            _title = title;
            _message = message;
        }
        public Notification(string title, string message, ImageSource image)
        {
            _title = title;
            _message = message;
            _image = image;
        }


        private string _title;
        private ImageSource _image;
        private string _message;
        private int _id;
        private bool _fadeIn;
        /// <summary>
        /// Like the other setters, this raises PropertyChanged only when the value actually
        /// differs.
        /// </summary>
        public bool FadeIn
        {
            get
            {
                return _fadeIn;
            }
            set
            {
                if ((_fadeIn) != value)
                {
                    _fadeIn = value;
                    RaisePropertyChanged("FadeIn");
                }
            }
        }
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                if (_message != value)
                {
                    _message = value;
                    RaisePropertyChanged("Message");
                }
            }
        }
        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                if (_id != value)
                {
                    _id = value;
                    RaisePropertyChanged("Id");
                }
            }
        }
        public ImageSource Image
        {
            get
            {
                return _image;
            }
            set
            {
                if ((_image) != value)
                {
                    _image = value;
                    RaisePropertyChanged("Image");
                    // HasImage is derived from Image, so its change is announced as well and the
                    // image visibility binding refreshes.
                    RaisePropertyChanged("HasImage");
                }
            }
        }

        public bool HasImage
        {
            get { return this.Image != null; }
        }


        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    RaisePropertyChanged("Title");
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // Copied to a local so that a handler removed between the null check and the call
            // cannot cause a call on null.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
