/*
 * Makes a window that implements IModalOverlayWindow behave as a modal overlay once the attached
 * IsAttached property is set to true. When the window's source is ready, it is either maximized
 * or, if the setting limits blocking to the software and its whole owner chain lies inside the
 * main window, sized to cover its outermost containing owner. In the second case the window can be
 * dragged, and moving it moves the other windows of the application with it. WindowAncestry caches
 * each overlay's owner chain: SetSizeAndPosition fills it, LocationChanged reads its last entry,
 * and Closed removes it. On Windows 10 and Server 2016 the border margin the system adds around
 * bordered windows is taken off every size.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Linq;
using DentalConfig.Utils;
using DentalGUIHelper;

namespace DentalConfig.Behavior
{
    public static class ModalOverlayWindowBehavior
    {
        #region fields
        
        public static readonly string IgnoreThisWindowWhenCreatingOverlay = "IgnoreThisWindowWhenCreatingOverlay";
        /// <summary>
        /// Keyed by overlay window; the list runs from the window's owner outward, and its last
        /// entry is the window the overlay covers. Entries stay in this static dictionary until the
        /// Closed handler removes them.
        /// </summary>
        private static readonly Dictionary<Window, List<Window>> WindowAncestry = new Dictionary<Window, List<Window>>();
        
        public static readonly DependencyProperty IsAttachedProperty = DependencyProperty.RegisterAttached(
            "IsAttached", typeof(bool), typeof(ModalOverlayWindowBehavior), new PropertyMetadata(default(bool), OnIsAttached));
        
        #endregion //fields


        #region properties
        #endregion //properties

        #region constructors
        #endregion //constructors


        #region methods

        public static bool GetIsAttached(DependencyObject obj)
        {
            return (bool) obj.GetValue(IsAttachedProperty);
        }

        public static void SetIsAttached(DependencyObject obj, bool value)
        {
            obj.SetValue(IsAttachedProperty, value);
        }

        public static void OnIsAttached(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The type check comes before the value test, so any change of the value on an object
            // that doesn't implement IModalOverlayWindow throws.
            if(!(d is IModalOverlayWindow))
                throw new System.ArgumentException("ModalOverlayWindowBehavior may only be applied to Windows which implement IModalOverlayWindow!");

            if ((bool)e.NewValue == false)
                return;

            Window modalWindow = d as Window;
            if (modalWindow == null)
                return;

            // A window that is already initialized is set up at once; otherwise setup waits for
            // SourceInitialized, whose handler unsubscribes itself so it runs once per window.
            if(modalWindow.IsInitialized)
                InitializeModalBehavior(modalWindow);
            else modalWindow.SourceInitialized += win_SourceInitialized;
        }

        static void win_SourceInitialized(object sender, System.EventArgs e)
        {
            Window modalWindow = sender as Window;
            if (modalWindow != null)
            {
                modalWindow.SourceInitialized -= win_SourceInitialized;
                InitializeModalBehavior(modalWindow);
            }
        }

        /// <summary>
        /// handles the behaviour of ModalOverlayWindows
        /// </summary>
        static void InitializeModalBehavior(Window win)
        {
            // Maximizes if the setting is off, there is no owner, the owner is maximized, or some
            // window in the owner chain lies outside the main window; MaximizeBehavior is attached
            // only when the setting is on.
            if (!ConfigBase.ApplicationSettings.SolverenMessageBoxBlocksSoftwareOnly ||
                win.Owner == null ||
                win.Owner.WindowState == WindowState.Maximized ||
                !AreAllParentWindowsContainedWithinMainWindow(win))
            {
                if (ConfigBase.ApplicationSettings.SolverenMessageBoxBlocksSoftwareOnly)
                    MaximizeBehavior.Attach(win);
                win.WindowState = WindowState.Maximized;
            }
            else
            {
                // Only this branch sets up the move, drag and cleanup handlers, and the Closed
                // handler removes all three again.
                SetSizeAndPosition(win);
                win.ShowInTaskbar = false;
                win.LocationChanged += ModalOverlayWindow_LocationChanged;
                win.MouseLeftButtonDown += ModalOverlayWindow_MouseLeftButtonDown;
                win.Closed += ModalOverlayWindow_Closed;
            }
        }

       /// <summary>
        /// Find the original Owner of the given Window
        /// Uses the same Algorithm as SetSizeAndPosition()
        /// </summary>
        /// <param name="win"></param>
        /// <param name="Ancestry">Optional List of Parent Windows. This list contains all Windows in the owner-chain from "most outer" towards "win"</param>
        /// <returns>e.g. resulting list for SolverenWPF.MsgBoxes: {MainWindow, tabDentalChart, win}. Note that the Owner of win is tabDentalChart and not 
        ///                                                    MainWindow and so the original owner is MainWindow</returns>
        static Window GetOriginalOwnerIfWithinBounds(Window win, ref List<Window> Ancestry)
        {
            // The list grows from the window passed in outward, so its last entry is the window
            // returned. E.g. called with A whose owner B has no owner: A is added, and if B
            // contains A, B is added and returned. If B has an owner C instead, recursion goes on
            // at B, so the list holds A, B and then whatever testing B against C adds.
            Ancestry.Add(win);

            if (win.Owner == null)
                return win;

            if (Contains(win.Owner, win))
            {
                Window ownersOwner = win.Owner.Owner;
                if (ownersOwner != null)
                    return GetOriginalOwnerIfWithinBounds(win.Owner, ref Ancestry);
                else
                {
                    Ancestry.Add(win.Owner);
                    return win.Owner;
                }
            }
            else
                return win;
        }
        
       
        /// <summary>
        /// helper function. checks return if the window contains the containedWindow completely
        /// also takes care of multiple monitors (the borders of the primary screen can be used)
        /// </summary>
        /// <param name="win"></param>
        /// <param name="containedWindow"></param>
        static bool Contains(this Window win, Window containedWindow)
        {
            // Each window's margin is taken off its width and height twice. E.g. with margin 8, a
            // 400-wide window at Left 100 counts as ending at 492 and must end strictly before the
            // owner's Left plus width minus 16. Top and left edges may touch.
            double windowMargin = GetWindowMargin(containedWindow);
            double ownerMargin = GetWindowMargin(win);

            // ignore windows that are displayed on other monitors
            if (WPFScreen.GetScreenFrom(win).DeviceName != WPFScreen.GetScreenFrom(containedWindow).DeviceName)
                return false;

            // maximized windows contain everything on their monitor
            if (win.WindowState == WindowState.Maximized)
                return true;

            // general case - window is completely contained within the bounds of its parent
            if ((containedWindow.Top >= win.Top &&
                 (containedWindow.Top + (containedWindow.Height - windowMargin * 2)) < (win.Top + (win.Height - ownerMargin * 2)) &&
                 containedWindow.Left >= win.Left &&
                 containedWindow.Left + (containedWindow.Width - windowMargin * 2) < (win.Left + (win.Width - ownerMargin * 2))))
            {
                return true;
            }
            
            return false;
        }
        
        /// <summary>
        /// checks if all Parent Windows of the modalWindow are contained within the MainWindow "bounds" and so the 
        /// modalWindow can be sized accordingly
        /// </summary>
        /// <param name="modalWindow">window which should be checked</param>
        /// <returns>true if the modalWindow can be sized appropriately</returns>
        public static bool AreAllParentWindowsContainedWithinMainWindow(Window modalWindow)
        {
            // The walk starts at the owner, or at the main window if there is none. It stops at a
            // window without an owner or one already in the list, so an owner cycle cannot loop
            // forever.
            Window parentWindow = modalWindow.Owner ?? Application.Current.MainWindow;
            List<Window> parentWindows = new List<Window>() { parentWindow };
            Window ancestor, currentWindow;

            // Get List of Parent-Windows (which are inside their parent-Windows)
            while (true)
            {
                currentWindow = parentWindows.Last();
                if (currentWindow.Owner == null)
                    break;

                ancestor = currentWindow.Owner;
                if (parentWindows.Contains(ancestor))
                    break; // endless loop protection

                parentWindows.Add(ancestor);
            }

            // Returns false only for a window in the owner chain, other than the main window and
            // the modal window, that is visible, initialized, larger than 1x1 and not contained in
            // the main window; windows outside the chain never count.
            foreach(Window win in Application.Current.Windows)  // Application.Current.Windows are all Wpf Windows, also the Main Window, if it is registered in App.xaml as StartUp Window (MainWindow="...")
            {
                if (win != Application.Current.MainWindow && win != modalWindow && win.Visibility == Visibility.Visible && win.IsVisible && !double.IsNaN(win.ActualWidth) && win.ActualWidth > 1 && !double.IsNaN(win.ActualHeight) && win.ActualHeight > 1 && win.IsInitialized && parentWindows.Contains(win) && !((Window)Application.Current.MainWindow).Contains(win))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Adjust size and position of transparent overlay for modal window.
        /// The overlay covers the original owner of the modal window (minus the window margins).
        /// 
        /// This behaviour is made recursively till the original owner is found.
        /// If the original owner is maximized or the content does not fit, the modal window is maximized instead.
        /// </summary>
        /// <param name="win"></param>
        static void SetSizeAndPosition(Window win)
        {
            // A window without an owner is left with its current size and position.
            if((win == null) || (win.Owner == null))
                return;

            // The chain is worked out once per window and then reused, even if the owners move or
            // resize later.
            if (!WindowAncestry.ContainsKey(win))
            {
                List<Window> winAncestry = new List<Window>();
                GetOriginalOwnerIfWithinBounds(win.Owner, ref winAncestry);
                WindowAncestry.Add(win, winAncestry);
            }
            Window originalOwner = WindowAncestry[win].Last();

            #region make sure message is not bigger than it should be

            // The width loses four margins and the height two. E.g. an owner of 1000x800 with
            // margin 8 gives 968x784, and the overlay is placed at the owner's Top and 16 to the
            // right of its Left.
            double wndwMargin = GetWindowMargin(originalOwner);
            Size newWndwSz = new Size()
            {
                Width = originalOwner.Width - wndwMargin * 2 * 2,
                Height = originalOwner.Height - wndwMargin * 2
            };
            IModalOverlayWindow modalWin = (IModalOverlayWindow)win;

            // maximized windows as well as SmallWindows, which do not fit, are maximized
            if (originalOwner.WindowState == WindowState.Maximized || 
                (newWndwSz.Height < ConfigBase.ApplicationSettings.SolverenMessageBoxMinMessageHeight + (ConfigBase.ApplicationSettings.SolverenMessageBoxMinTransparencyMargin * 2)) ||
                (newWndwSz.Width < ConfigBase.ApplicationSettings.SolverenMessageBoxMinMessageWidth) || 
                !modalWin.DoesContentFit(newWndwSz))
            {
                MaximizeBehavior.Attach(win);
                win.WindowState = WindowState.Maximized; // no need for overlay
                return;
            }

            #endregion //make sure message is not bigger than it should be

            win.Top = originalOwner.Top;
            win.Left = originalOwner.Left + (wndwMargin * 2);
            win.Height = newWndwSz.Height;
            win.Width = newWndwSz.Width;
        }

        /// <summary>
        /// returns the space the os inserts around a window which has a border (only on Win10 and Server 2016)
        /// </summary>
        /// <param name="win"></param>
        static double GetWindowMargin(Window win)
        {
            // The margin is zero on other systems and for windows without a border, so sizes then
            // match the owner exactly.
            if (SolverenDentalApplicationRegisterer.OSUtil.GetOSVersion != SolverenDentalApplicationRegisterer.OSNames.Win10 && SolverenDentalApplicationRegisterer.OSUtil.GetOSVersion != SolverenDentalApplicationRegisterer.OSNames.WinS2016)
                return 0;

            if (win.WindowStyle == WindowStyle.None)
                return 0;

            return SystemParameters.ResizeFrameVerticalBorderWidth;
        }

        /// <summary>
        /// cleanup code when windows is closed. Uses ModalOverlayWindow_LocationChanged
        /// </summary>
        static void ModalOverlayWindow_Closed(object sender, System.EventArgs e)
        {
            Window win = (Window)sender;
            // Removing the entry keeps the static dictionary from holding on to the closed window.
            WindowAncestry.Remove(win);

            win.Closed -= ModalOverlayWindow_Closed;
            win.LocationChanged -= ModalOverlayWindow_LocationChanged;
            win.MouseLeftButtonDown -= ModalOverlayWindow_MouseLeftButtonDown;
        }
        
        /// <summary>
        /// move and resize the overlay windows with the modal window
        /// </summary>
        static void ModalOverlayWindow_LocationChanged(object sender, System.EventArgs e)
        {
            Window win = (Window)sender;

            // Only windows whose chain was cached by SetSizeAndPosition are handled.
            if (!WindowAncestry.ContainsKey(win))
                return;

            Window originalOwner = WindowAncestry[win].Last();

            double wndwMargin = GetWindowMargin(originalOwner);
            // The overlay's offset from its covering owner, minus two margins horizontally, is
            // added to every other window of the application, not only to those in the chain. E.g.
            // with margin 8 the overlay starts 16 right of the owner, so nothing moves; after
            // dragging it 50 to the right, the other windows move 50.
            Vector dVec = new Vector(win.Left - originalOwner.Left, win.Top - originalOwner.Top);
            foreach (Window wndw in Application.Current.Windows)
            {
                if (wndw != win)
                {
                    wndw.Left += dVec.X - wndwMargin * 2;
                    wndw.Top += dVec.Y;
                }
            }
        }

        /// <summary>
        /// overlayed windows may be dragged with the left mouse button
        /// </summary>
        static void ModalOverlayWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so it is called only while the
            // button is still pressed.
            if (e.ButtonState == MouseButtonState.Pressed)
                ((Window)sender).DragMove();
        }
        #endregion //methods

    }
}
