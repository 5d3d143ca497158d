/*
 * Modal window that shows a description, an optional title and a vertical stack of choice items
 * built from keywords or item data. Clicking an item, or pressing Return, stores that item's
 * position in Result and closes the window. _buttonMapping is the shared link between buttons and
 * positions: only clickable items are numbered from 0, while picture-only entries get no number. A
 * non-moveable window either maximizes or attaches modal-overlay behavior when its handle is
 * created, and the moveable subclass restyles itself into a draggable, content-sized window.
 * Ctrl+C copies the visible texts to the clipboard.
 */
using DentalConfig.Behavior;
using DentalGUIHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DentalConfig
{
    public partial class MultiMessageBoxWindow : OptionalCloseButtonWindow, IModalOverlayWindow
    {
        /// <summary>
        /// Maps each clickable item's button to its zero-based position among clickable items;
        /// DefaultButton takes the first key in enumeration order.
        /// </summary>
        private Dictionary<Button, int> _buttonMapping = new Dictionary<Button, int>();

        /// <summary>
        /// Stays -1 until a button is chosen or a result is supplied through
        /// CloseFromOutsideCodeBehind.
        /// </summary>
        public int Result = -1;

        public MultiMessageBoxWindow()
        {
            InitializeComponent();
            // Set here and cleared just before each Close() call in this class.
            DisableCloseButton = true;
            KeyDown += MultiMessageBoxWindow_KeyDown;
            ContentRendered += MultiMessageBoxWindow_ContentRendered;
            SourceInitialized += MultiMessageBoxWindow_Initialized;
            PreviewKeyDown += Window_PreviewKeyDown;
            // Tab cycles within the item panel instead of leaving it.
            KeyboardNavigation.SetTabNavigation(buttonPanel, KeyboardNavigationMode.Cycle);
        }

        public MultiMessageBoxWindow(string description, List<string> selectionKeywords)
            : this(null, description, selectionKeywords)
        {
        }

        public MultiMessageBoxWindow(string title, string description, List<string> selectionKeywords)
            : this()
        {
            ConfigureMultiMessageBox(title, description, selectionKeywords);
        }

        public MultiMessageBoxWindow(string title, string description, List<MultiMessageBoxItemData> selections)
            : this()
        {
            ConfigureMultiMessageBox(title, description, selections);
        }

        /// <summary>
        /// Applies the given size to the window and reports false when ContentScroller currently
        /// shows its vertical scrollbar, true otherwise.
        /// </summary>
        public bool DoesContentFit(Size availableSize)
        {
            Height = availableSize.Height;
            Width = availableSize.Width;
            if (ContentScroller.ComputedVerticalScrollBarVisibility == Visibility.Visible)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Moveable windows return at once. Otherwise the window maximizes when the
        /// SolverenMessageBoxBlocksSoftwareOnly setting is off, there is no owner, or the owner is
        /// maximized, and MaximizeBehavior is attached only when that setting is on. Example: with
        /// the setting on and a non-maximized owner, the window gets ModalOverlayWindowBehavior
        /// instead.
        /// </summary>
        private void MultiMessageBoxWindow_Initialized(object sender, EventArgs e)
        {
            if (sender is MultiMessageBoxWindow && ((MultiMessageBoxWindow)sender).IsMoveable)
            {
                return;
            }
            if (!ConfigBase.ApplicationSettings.SolverenMessageBoxBlocksSoftwareOnly || Owner == null || Owner.WindowState == WindowState.Maximized)
            {
                if (ConfigBase.ApplicationSettings.SolverenMessageBoxBlocksSoftwareOnly)
                {
                    MaximizeBehavior.Attach(this);
                }
                WindowState = WindowState.Maximized;
                return;
            }
            ModalOverlayWindowBehavior.SetIsAttached(this, true);
        }

        /// <summary>
        /// Focuses the default button once content is drawn so the keyboard starts there, and
        /// resets the scroll position to the top.
        /// </summary>
        private void MultiMessageBoxWindow_ContentRendered(object sender, EventArgs e)
        {
            DefaultButton.Focus();
            ContentScroller.ScrollToTop();
        }

        /// <summary>
        /// Expects at least one clickable item, because indexing position 0 of an empty key list
        /// throws.
        /// </summary>
        protected Button DefaultButton
        {
            get
            {
                return _buttonMapping.Keys.ToList()[DefaultButtonPosition];
            }
        }

        protected int DefaultButtonPosition
        {
            get
            {
                // Always the first clickable item.
                return 0;
            }
        }

        protected Button FocusedButton
        {
            get
            {
                return _buttonMapping.Keys.FirstOrDefault(button => button.IsFocused);
            }
        }

        protected int FocusedButtonPosition
        {
            get
            {
                Button focusedButton = FocusedButton;
                if (focusedButton == null)
                {
                    // -1 means no item button has focus.
                    return -1;
                }
                return _buttonMapping[focusedButton];
            }
        }

        private void MultiMessageBoxWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Return picks the focused item, or the first clickable item when none is focused.
                FinishDialog(FocusedButton ?? DefaultButton);
            }
        }

        /// <summary>
        /// The description is always translated. A given title is used verbatim; without one, the
        /// key description + ".Title" is tried, and messageTitle is left unchanged if that lookup
        /// fails. A keyword that has a ".Picture" icon becomes a 460x460 image and takes no
        /// position. Example: ["A", "P", "B"] with a picture for P maps A to 0 and B to 1.
        /// </summary>
        private void ConfigureMultiMessageBox(string title, string description, List<string> selectionKeywords)
        {
            messageDescription.Text = ConfigBase.Translation[description];
            if (!string.IsNullOrEmpty(title))
            {
                messageTitle.Text = title;
            }
            else
            {
                title = "";
                if (ConfigBase.Translation.TryTranslate(description + ".Title", ref title))
                {
                    messageTitle.Text = title;
                }
            }
            int position = 0;
            foreach (string keyword in selectionKeywords)
            {
                if (ConfigBase.Icon[keyword + ".Picture"] != null)
                {
                    Image picture = new Image();
                    picture.Width = 460.0;
                    picture.Height = 460.0;
                    picture.Source = (ImageSource)ConfigBase.Icon[keyword + ".Picture"];
                    buttonPanel.Children.Add(picture);
                }
                else
                {
                    MultiMessageBoxItem item = new MultiMessageBoxItem(keyword);
                    _buttonMapping.Add(item.Button, position);
                    buttonPanel.Children.Add(item);
                    item.Button.Click += Button_Click;
                    position++;
                }
            }
        }

        /// <summary>
        /// The ".Title" lookup runs even when a title was passed, and since title is passed by ref,
        /// a successful lookup can replace it. A non-empty title also becomes the window caption;
        /// an empty one collapses the title text. Items marked HiddenFromUser are still added and
        /// still take a position, but are collapsed.
        /// </summary>
        private void ConfigureMultiMessageBox(string title, string description, List<MultiMessageBoxItemData> selections)
        {
            messageDescription.Text = ConfigBase.Translation[description];
            ConfigBase.Translation.TryTranslate(description + ".Title", ref title);
            if (!string.IsNullOrEmpty(title))
            {
                Title = title;
                messageTitle.Text = title;
                messageTitle.Visibility = Visibility.Visible;
            }
            else
            {
                messageTitle.Visibility = Visibility.Collapsed;
            }
            int position = 0;
            foreach (MultiMessageBoxItemData selection in selections)
            {
                if (selection.UseIconOnly)
                {
                    Image picture = new Image();
                    picture.Width = 460.0;
                    picture.Height = 460.0;
                    picture.Source = selection.Icon;
                    if (selection.HiddenFromUser)
                    {
                        picture.Visibility = Visibility.Collapsed;
                    }
                    buttonPanel.Children.Add(picture);
                }
                else
                {
                    MultiMessageBoxItem item = new MultiMessageBoxItem(selection);
                    _buttonMapping.Add(item.Button, position);
                    buttonPanel.Children.Add(item);
                    item.Button.Click += Button_Click;
                    if (selection.HiddenFromUser)
                    {
                        item.Visibility = Visibility.Collapsed;
                    }
                    position++;
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            FinishDialog((Button)sender);
        }

        /// <summary>
        /// OnButtonClicked decides whether the window closes; an override returning false keeps it
        /// open with whatever Result it set.
        /// </summary>
        protected void FinishDialog(Button button)
        {
            bool close = OnButtonClicked(button);
            if (close)
            {
                DisableCloseButton = false;
                Close();
            }
        }

        /// <summary>
        /// A null result becomes -1. Anything other than a boxed int, such as a boxed long, fails
        /// the unboxing cast, and the catch leaves Result at its previous value.
        /// </summary>
        public override void CloseFromOutsideCodeBehind(object useThisResult)
        {
            if (DisableCloseButton)
            {
                DisableCloseButton = false;
            }
            if (useThisResult == null)
            {
                Result = -1;
            }
            else
            {
                try
                {
                    Result = (int)useThisResult;
                }
                catch
                {
                }
            }
            Close();
        }

        protected virtual bool OnButtonClicked(Button button)
        {
            // The button must come from _buttonMapping; an unknown button makes the dictionary
            // lookup throw.
            Result = _buttonMapping[button];
            return true;
        }

        protected Button GetButtonById(int id)
        {
            if (_buttonMapping == null)
            {
                return null;
            }
            // When no item has that position, FirstOrDefault yields a default pair, so the result
            // is a null Key.
            return _buttonMapping.FirstOrDefault(kvp => kvp.Value == id).Key;
        }

        protected internal StackPanel ItemContainer
        {
            get
            {
                return buttonPanel;
            }
        }

        /// <summary>
        /// Read in the SourceInitialized handler to skip maximizing and the overlay behavior.
        /// </summary>
        public virtual bool IsMoveable
        {
            get
            {
                return false;
            }
        }

        private void ContentScrollerBackground_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Re-raises the same event arguments on the window itself.
            RaiseEvent(e);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marks the key handled and builds one section each for the title and the description.
            // Each item section joins its non-empty label and description with newlines and strips
            // the leading newline with Substring. An item whose labels are both empty produces an
            // empty string, which fails the length test and is skipped. Sections are joined using
            // a dashed separator line.
            if (e.Key == Key.C && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                e.Handled = true;
                List<string> lines = new List<string>();
                lines.Add(messageTitle.Text);
                lines.Add(messageDescription.Text);
                foreach (UIElement child in buttonPanel.Children)
                {
                    MultiMessageBoxItem item = child as MultiMessageBoxItem;
                    if (item != null)
                    {
                        string text = "";
                        if (item.labelContent != null && !string.IsNullOrEmpty(item.labelContent.Text))
                        {
                            text = text + Environment.NewLine + item.labelContent.Text;
                        }
                        if (item.labelDescription != null && !string.IsNullOrEmpty(item.labelDescription.Text))
                        {
                            text = text + Environment.NewLine + item.labelDescription.Text;
                        }
                        if (text.Length > Environment.NewLine.Length)
                        {
                            lines.Add(text.Substring(Environment.NewLine.Length));
                        }
                    }
                }
                ClipboardHelper.SetClipboardData(MessageBoxUtils.ListToMultilineSeparated(lines, "---------------------------"), false);
            }
        }
    }

    /// <summary>
    /// Variant used by MultiMessageBoxMoveable: a normal-state, content-sized window the user can
    /// drag by pressing the left mouse button.
    /// </summary>
    public class MultiMessageBoxMoveableWindow : MultiMessageBoxWindow
    {
        public MultiMessageBoxMoveableWindow(string title, string description, List<string> selectionKeywords)
            : base(title, description, selectionKeywords)
        {
            UpdateGuiStyle();
        }

        public MultiMessageBoxMoveableWindow(string title, string description, List<MultiMessageBoxItemData> selections)
            : base(title, description, selections)
        {
            UpdateGuiStyle();
        }

        /// <summary>
        /// Called from the constructors, before the window is shown, which WPF requires for
        /// changing AllowsTransparency. The content grid's MaxHeight is bound to mainBorder's
        /// actual height. The background comes from the Background1Brush resource, or a fixed
        /// opaque color when that resource is missing. The top and bottom rows are hidden and the
        /// window sizes itself to its content.
        /// </summary>
        private void UpdateGuiStyle()
        {
            Loaded += delegate
            {
                // Forces the normal window state once loaded, whatever state was set earlier.
                WindowState = System.Windows.WindowState.Normal;
            };
            AllowsTransparency = false;
            ContentGrid.Margin = new Thickness(20.0);
            ContentGrid.SetBinding(FrameworkElement.MaxHeightProperty, new Binding
            {
                ElementName = "mainBorder",
                Path = new PropertyPath("ActualHeight")
            });
            Brush brush = TryFindResource("Background1Brush") as Brush;
            if (brush != null)
            {
                mainBorder.Background = brush;
            }
            else
            {
                mainBorder.Background = new SolidColorBrush(Color.FromArgb(byte.MaxValue, 251, 250, byte.MaxValue));
            }
            SizeToContent = SizeToContent.WidthAndHeight;
            topRow.Visibility = Visibility.Collapsed;
            bottomRow.Visibility = Visibility.Collapsed;
            mainBorder.BorderThickness = new Thickness(2.0);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Runs in the left-button-down handler, where the button is pressed as DragMove
            // requires.
            DragMove();
        }

        public override bool IsMoveable
        {
            get
            {
                return true;
            }
        }
    }
}
