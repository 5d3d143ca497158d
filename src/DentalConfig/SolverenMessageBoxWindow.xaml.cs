/*
 * Shows a WPF dialog in the manner of MessageBox. The parameterized constructor fills in the
 * title, description and icon and builds one button per MessageBoxResult for the chosen button
 * set, storing each result in the button's Tag. A click, Escape, Alt+F4 or
 * CloseFromOutsideCodeBehind all end in FinishDialog, which stores Result and closes the window.
 * When the native window is created, the application settings and the owner's state decide whether
 * the dialog is maximized or attached as a modal overlay. Ctrl+C copies the title, description and
 * button captions to the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using DentalGUIHelper;
using DentalConfig.Behavior;
using System.Windows.Input;
using System.Windows.Media;

namespace DentalConfig
{
    /// <summary>
    /// Interaction logic for SolverenMessageBoxWindow.xaml
    /// </summary>
    public partial class SolverenMessageBoxWindow : Window, IModalOverlayWindow
    {
        private string _description, _title;
        private MessageBoxButton _buttons;

        /// <summary>
        /// Stays MessageBoxResult.None, the enum default, if the window closes without going
        /// through FinishDialog.
        /// </summary>
        public MessageBoxResult Result;
        Dictionary<Button, int> _buttonMapping = new Dictionary<Button, int>();

        public SolverenMessageBoxWindow()
        {
            this.InitializeComponent();
            this.SourceInitialized += SolverenMessageBoxWindow_Initialized;
            // Cycle keeps Tab moving between the buttons instead of leaving the panel.
            KeyboardNavigation.SetTabNavigation(this.buttonPanel, KeyboardNavigationMode.Cycle);

        }

        void SolverenMessageBoxWindow_Initialized(object sender, EventArgs e)
        {
            // Maximizes when the software-only blocking setting is off, when there is no owner, or
            // when the owner is already maximized, and attaches MaximizeBehavior only when the
            // setting is on. With the setting on and the owner in Normal state, the overlay branch
            // is taken instead.
            if (!ConfigBase.ApplicationSettings.SolverenMessageBoxBlocksSoftwareOnly || Owner == null || Owner.WindowState == WindowState.Maximized)
            {
                if (ConfigBase.ApplicationSettings.SolverenMessageBoxBlocksSoftwareOnly)
                {
                   MaximizeBehavior.Attach(this);
                }
               
                this.WindowState = System.Windows.WindowState.Maximized;
            }
            else
            {
                ModalOverlayWindowBehavior.SetIsAttached(this, true);
            }
        }

        public virtual void CloseFromOutsideCodeBehind(object useThisResult)
        {
            MessageBoxResult r = MessageBoxResult.Cancel;
            // Null, or anything that cannot be unboxed to MessageBoxResult, leaves Cancel, because
            // the failed cast is swallowed.
            if (useThisResult != null)
            {
                try
                {
                    r = (MessageBoxResult)useThisResult;
                }
                catch { }
            }
            FinishDialog(r);
        }

        /// <summary>
        /// Chaining to the parameterless constructor runs InitializeComponent first, so the named
        /// controls exist before ConfigureMultiMessageBox touches them.
        /// </summary>
        public SolverenMessageBoxWindow(string description, string title, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options)
            : this()
        {
            this._description = description;
            this._title = title;
            this._buttons = button;
            ConfigureMultiMessageBox(description, title, button, icon, defaultResult, options);
        }

        private void ConfigureMultiMessageBox(string description, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options)
        {
            messageDescription.Text = description;
            messageTitle.Text = caption;

            // An empty caption hides the title text and leaves the window Title untouched.
            if (string.IsNullOrEmpty(caption)) messageTitle.Visibility = System.Windows.Visibility.Collapsed;

            if (!String.IsNullOrEmpty(caption))
            {
                this.Title = caption;
            }

            if (icon == MessageBoxImage.None)
            {
                messageIcon.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                messageIcon.Visibility = System.Windows.Visibility.Visible;
                // In WPF, Information shares Asterisk's value, Exclamation shares Warning's, and
                // Hand and Stop share Error's, so those values map to the same images.
                switch (icon)
                {
                    case MessageBoxImage.Error:
                        messageIcon.Source = (ImageSource)ConfigBase.Icon["Error.SolverenMessageBox"];
                        break;
                    case MessageBoxImage.Asterisk:
                        messageIcon.Source = (ImageSource)ConfigBase.Icon["Asterix.SolverenMessageBox"];
                        break;
                    case MessageBoxImage.Question:
                        messageIcon.Source = (ImageSource)ConfigBase.Icon["Question.SolverenMessageBox"];
                        break;
                    case MessageBoxImage.Warning:
                        messageIcon.Source = (ImageSource)ConfigBase.Icon["Exclamation.SolverenMessageBox"];
                        break;
                }


            }

            // The default button is the one that matches defaultResult if that result belongs to
            // the set, and otherwise the first button; YesNo with defaultResult Cancel makes Yes
            // the default.
            switch (button)
            {
                case MessageBoxButton.OK:
                    AddButton(MessageBoxResult.OK, true);
                    break;
                case MessageBoxButton.OKCancel:
                    {
                        var useCustomDefault = defaultResult == MessageBoxResult.OK || defaultResult == MessageBoxResult.Cancel;
                        AddButton(MessageBoxResult.OK, useCustomDefault ? defaultResult == MessageBoxResult.OK : true);
                        AddButton(MessageBoxResult.Cancel, useCustomDefault ? defaultResult == MessageBoxResult.Cancel : false);
                    }
                    break;
                case MessageBoxButton.YesNo:
                    {
                        var useCustomDefault = defaultResult == MessageBoxResult.Yes || defaultResult == MessageBoxResult.No;
                        AddButton(MessageBoxResult.Yes, useCustomDefault ? defaultResult == MessageBoxResult.Yes : true);
                        AddButton(MessageBoxResult.No, useCustomDefault ? defaultResult == MessageBoxResult.No : false);
                    }
                    break;
                case MessageBoxButton.YesNoCancel:
                    {
                        var useCustomDefault = defaultResult == MessageBoxResult.Yes || defaultResult == MessageBoxResult.No || defaultResult == MessageBoxResult.Cancel;
                        AddButton(MessageBoxResult.Yes, useCustomDefault ? defaultResult == MessageBoxResult.Yes : true);
                        AddButton(MessageBoxResult.No, useCustomDefault ? defaultResult == MessageBoxResult.No : false);
                        AddButton(MessageBoxResult.Cancel, useCustomDefault ? defaultResult == MessageBoxResult.Cancel : false);
                    }
                    break;
            }
        }

        /// <summary>
        /// The caption starts as the enum name, such as "Cancel", and is replaced by the
        /// translation of "Cancel.SolverenMessageBox" when TryTranslate supplies one.
        /// </summary>
        private void AddButton(MessageBoxResult buttonId, bool isDefault)
        {
            var tempOut = buttonId.ToString();
            var transKey = buttonId.ToString() + ".SolverenMessageBox";

            ConfigBase.Translation.TryTranslate(transKey, ref tempOut);

            // Create and setup button
            Button result = new Button();
            result.Height = 32;
            result.MinWidth = 90;
            result.IsDefault = isDefault;
            result.Content = tempOut;
            // Button_Click reads the result back from Tag.
            result.Tag = buttonId;
            result.Margin = new System.Windows.Thickness(0, 0, 10, 0);
            result.Click += Button_Click;

            buttonPanel.Children.Add(result);

            if (isDefault)
            {
                result.Focus();
            }

            // A resource reference resolves the style dynamically, so the button follows later
            // changes to that resource.
            result.SetResourceReference(Control.StyleProperty, "MessageBoxButtonStyle");
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Button b = (Button)sender;
            if (b == null) return;

            // A Tag that is not a MessageBoxResult yields None.
            MessageBoxResult result = (MessageBoxResult?)(b.Tag as MessageBoxResult?) ?? MessageBoxResult.None;
            FinishDialog(result);
        }

        protected void FinishDialog(MessageBoxResult result)
        {
            this.Result = result;
            this.Close();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Because && binds tighter than ||, this fires for Alt+F4 or for Escape, and it reads
            // the current key state rather than e.Key.
            if ((Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)) && Keyboard.IsKeyDown(Key.F4)
                             || Keyboard.IsKeyDown(Key.Escape))
            {
                e.Handled = true;
                // YesNo has no cancel choice, so the key is marked handled without closing the
                // dialog.
                switch (_buttons)
                {
                    case MessageBoxButton.OK:
                        FinishDialog(MessageBoxResult.OK);
                        break;
                    case MessageBoxButton.OKCancel:
                    case MessageBoxButton.YesNoCancel:
                        FinishDialog(MessageBoxResult.Cancel);
                        break;
                    case MessageBoxButton.YesNo:
                        break;
                    default:
                        break;
                }
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Copies the title, description and captions, with each caption followed by three
            // spaces, as in "Yes   No   ".
            if (e.Key == Key.C && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                e.Handled = true;
                var sb = new System.Text.StringBuilder();
                foreach (object b in buttonPanel.Children)
                {
                    Button actBtn = b as Button;
                    if (actBtn != null)
                    {
                        sb.Append(actBtn.Content + "   ");
                    }
                }
                ClipboardHelper.SetClipboardData(MessageBoxUtils.ListToMultilineSeparated(_title, _description, sb.ToString()), false);
            }
        }

        /// <summary>
        /// Resizes the window to the given size as a side effect, then returns false if the message
        /// scroller shows its vertical scrollbar, meaning the text overflows at that size.
        /// </summary>
        public bool DoesContentFit(Size availableSize)
        {
            this.Height = availableSize.Height;
            this.Width = availableSize.Width;

            if (messageScroller.ComputedVerticalScrollBarVisibility == System.Windows.Visibility.Visible)
            {
                return false;
            }

            return true;
        }
    }
}
