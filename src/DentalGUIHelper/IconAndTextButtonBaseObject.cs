/*
 * Builds the content of an icon-and-text button: a StackPanel holding an Image and a TextBlock,
 * which becomes the Content of the ButtonBase passed in. IconAndTextButton, IconAndTextRadioButton
 * and IconAndTextToggleButton each create one in their constructor and forward their properties to
 * it. Text and icon are looked up by keyword when the button raises Loaded, because the keyword
 * can fall back to the button's Name. Changes to IconPosition, ShowText and KeywordIcon, and each
 * SizeChanged, run UpdateButton, which sizes the image and re-adds the children in icon-position
 * order. Content alignment needs the template's ContentPresenter, which may not exist yet, so a
 * flag keeps a pending alignment for the next UpdateButton.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace DentalGUIHelper
{
    internal class IconAndTextButtonBaseObject
    {
        /// <summary>
        /// The control whose Content is replaced by the stack panel; its Width, Height, Name and
        /// visual tree are read on every update.
        /// </summary>
        private ButtonBase _baseButton;

        #region Initializer Methodes

        /// <summary>
        /// Field initializers have already run here, so the panel, image and text block exist
        /// before the constructor body touches them.
        /// </summary>
        public IconAndTextButtonBaseObject(ButtonBase baseButton) {
            if (baseButton == null) {
                throw new Exception("Base button of IconAndTextButton must not be null.");
            }

            _baseButton = baseButton;

            _buttonImage.HorizontalAlignment = HorizontalAlignment.Center;
            _buttonImage.VerticalAlignment = VerticalAlignment.Center;
            _buttonTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
            _buttonTextBlock.VerticalAlignment = VerticalAlignment.Center;

            // A NaN button font size falls back to the FontSize setter of the implicit style,
            // which may itself give NaN.
            _buttonTextBlock.FontSize = double.IsNaN(_baseButton.FontSize) ? FindButtonFontSize() : _baseButton.FontSize;

            // Both handlers end in UpdateButton; Loaded also fills in text and icon, because Name
            // or Keyword set in XAML is only known after construction.
            _baseButton.Loaded += _baseButton_Loaded;
            _baseButton.SizeChanged += _baseButton_SizeChanged;

            _buttonTextBlock.Tag = new DentalConfig.VisualTreeConfigurator.IgnoreToken();

            _baseButton.Content = _contentStackPanel;
        }

        #endregion

        #region Internal Things

        /// <summary>
        /// Depth-first, pre-order search that returns the first descendant of the requested type,
        /// or null when none exists, as when the template has not been applied yet.
        /// </summary>
        ChildItem FindVisualChild<ChildItem>(DependencyObject obj)
    where ChildItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++) {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is ChildItem) {
                    return (ChildItem)child;
                } else {
                    ChildItem childOfChild = FindVisualChild<ChildItem>(child);

                    if (childOfChild != null) {
                        return childOfChild;
                    }
                }
            }

            return null;
        }

        #endregion

        #region IconPosition

        /// <summary>
        /// The single panel reused as the button's Content; UpdateButton clears and refills it
        /// instead of creating a new one.
        /// </summary>
        private StackPanel _contentStackPanel = new StackPanel();
        private TextBlock _buttonTextBlock = new TextBlock();
        private Image _buttonImage = new Image();
        private IconAndTextButtonIconPosition _iconPosition = IconAndTextButtonIconPosition.Top;
        /// <summary>
        /// False means a requested content alignment could not be applied yet; UpdateButton then
        /// retries it.
        /// </summary>
        private bool _contentPositionUpToDate = true;
        private IconAndTextButtonContentPosition _buttonContentPosition = IconAndTextButtonContentPosition.Center;
        /// <summary>
        /// Size.Empty means no explicit size: UpdateButton then uses the image source's size, or 32
        /// by 32 without a source.
        /// </summary>
        private Size _imageSize = Size.Empty;
        /// <summary>
        /// Tells whether the Button is being drawn with Text
        /// </summary>
        private bool _showText = true;

        /// <summary>
        /// Gets the TextBlock of the button.
        /// </summary>
        public TextBlock ButtonTextBlock {
            get {
                return _buttonTextBlock;
            }
        }

        /// <summary>
        /// Gets the Image of the button.
        /// </summary>
        public Image ButtonImage {
            get {
                return _buttonImage;
            }
        }

        /// <summary>
        /// Gets and sets the used position for the icon of the button.
        /// </summary>
        public IconAndTextButtonIconPosition IconPosition {
            get {
                return _iconPosition;
            }
            set {
                _iconPosition = value;

                if (_baseButton != null)
                    UpdateButton();
            }
        }

        /// <summary>
        /// Gets and sets the button content position.
        /// </summary>
        public IconAndTextButtonContentPosition ButtonContentPosition {
            get {
                return _buttonContentPosition;
            }
            set {
                // True when the value is unchanged, so the flag only stays true if nothing new was
                // requested.
                bool updated = _buttonContentPosition == value;

                _buttonContentPosition = value;

                // Example: set to LeftTop before the template exists; no presenter is found, the
                // value differs, so the flag becomes false and a later UpdateButton from Loaded or
                // SizeChanged applies the alignment.
                _contentPositionUpToDate = UpdateButtonContentPosition() ? true : (updated && _contentPositionUpToDate);
            }
        }

        /// <summary>
        /// Gets or sets the image size.
        /// </summary>
        public Size ImageSize {
            get {
                return _imageSize;
            }
            set {
                // Only writes the image size directly; it does not rebuild the panel, and
                // assigning Size.Empty leaves the previous Width and Height on the image until the
                // next UpdateButton.
                _imageSize = value;

                if (!ImageSize.IsEmpty) {
                    _buttonImage.Height = _imageSize.Height;
                    _buttonImage.Width = _imageSize.Width;
                }
            }
        }

        /// <summary>
        /// Gets and sets whether the button is showing the Text or not
        /// </summary>
        public bool ShowText {
            get {
                return _showText;
            }
            set {
                _showText = value;

                if (_baseButton != null) //<- main button checks if in constructor call
                    UpdateButton();
            }
        }

        #endregion

        #region Properties

        private bool OrientationIsHorizontal {
            get {
                return IconPosition == IconAndTextButtonIconPosition.Left || IconPosition == IconAndTextButtonIconPosition.Right;
            }
        }

        /// <summary>
        /// Gets and sets the font size of the text of this button.
        /// </summary>
        public double TextFontSize {
            get {
                return _buttonTextBlock.FontSize;
            }
            set {
                // Infinite sizes are ignored and the old font size is kept.
                if (double.IsInfinity(value)) {
                    return;
                }

                _buttonTextBlock.FontSize = value;
            }
        }

        /// <summary>
        /// Gets and sets the fonts wrapping of the text.
        /// </summary>
        public TextWrapping TextWrapping {
            get {
                return _buttonTextBlock.TextWrapping;
            }
            set {
                _buttonTextBlock.TextWrapping = value;
            }
        }

        /// <summary>
        /// Gets and sets the margin of the icon.
        /// </summary>
        public Thickness IconMargin {
            get {
                return _buttonImage.Margin;
            }
            set {
                _buttonImage.Margin = value;
            }
        }

        #endregion

        #region Public Attributes

        /// <summary>
        /// Only read inside UpdateButton, so changing it takes effect at the next update, such as a
        /// SizeChanged.
        /// </summary>
        private bool _restrictImageSize;
        /// <summary>
        /// Gets and sets whether or not the image size should be restricted to the buttons inner size.
        /// </summary>
        public bool RestrictImageSize {
            get {
                return _restrictImageSize;
            }
            set {
                _restrictImageSize = value;
            }
        }

        #endregion

        #region Internal Methodes

        /// <summary>
        /// Updates the configuration of the button.
        /// </summary>
        private void UpdateButton() {
            // An explicit ImageSize wins; otherwise the source's own Width and Height are used.
            if (_buttonImage.Source != null) {
                _buttonImage.Width = ImageSize.IsEmpty ? _buttonImage.Source.Width : ImageSize.Width;
                _buttonImage.Height = ImageSize.IsEmpty ? _buttonImage.Source.Height : ImageSize.Height;
            } else {
                _buttonImage.Width = ImageSize.IsEmpty ? 32 : ImageSize.Width;
                _buttonImage.Height = ImageSize.IsEmpty ? 32 : ImageSize.Height;
            }

            #region Restrict Size

            double max;

            if (RestrictImageSize) {
                // Uses the button's set Width, not its rendered size; for an auto-sized button
                // Width is NaN, the comparison is false and no clamping happens. Example: Width 40
                // and margins 4 and 4 give max 32, so a 48 wide image becomes 32.
                max = _baseButton.Width - _buttonImage.Margin.Left - _buttonImage.Margin.Right;

                if (max > 0 && _buttonImage.Width > max) {
                    _buttonImage.Width = max;
                }

                max = _baseButton.Height - _buttonImage.Margin.Top - _buttonImage.Margin.Bottom;

                if (max > 0 && _buttonImage.Height > max) {
                    _buttonImage.Height = max;
                }
            }

            #endregion

            // The children are removed before re-adding, since the image and text block can belong
            // to only one parent and their order depends on IconPosition.
            _contentStackPanel.Children.Clear();
            _contentStackPanel.Orientation = OrientationIsHorizontal ? Orientation.Horizontal : Orientation.Vertical;

            // Left and Top put the image first; every other position puts it after the text.
            // Example: Right gives a horizontal panel with text then image, Bottom a vertical
            // panel with text then image.
            if (IconPosition == IconAndTextButtonIconPosition.Left || IconPosition == IconAndTextButtonIconPosition.Top)
                _contentStackPanel.Children.Add(_buttonImage);

            // With ShowText false the panel holds only the image.
            if (ShowText)
                _contentStackPanel.Children.Add(_buttonTextBlock);

            if (IconPosition != IconAndTextButtonIconPosition.Left && IconPosition != IconAndTextButtonIconPosition.Top)
                _contentStackPanel.Children.Add(_buttonImage);

            // Retries an alignment that the ButtonContentPosition setter could not apply; the
            // result is not stored back into the flag.
            if (!_contentPositionUpToDate) {
                UpdateButtonContentPosition();
            }
        }

        /// <summary>
        /// Returns false only when no ContentPresenter is in the button's visual tree; otherwise it
        /// sets its alignment and returns true, even for a value the switch does not handle, which
        /// leaves the alignment unchanged.
        /// </summary>
        private bool UpdateButtonContentPosition() {
            ContentPresenter presenter = FindVisualChild<ContentPresenter>(_baseButton);

            if (presenter == null) {
                return false;
            }

            switch (ButtonContentPosition) {
                case IconAndTextButtonContentPosition.LeftTop:
                    presenter.HorizontalAlignment = HorizontalAlignment.Left;
                    presenter.VerticalAlignment = VerticalAlignment.Top;
                    break;
                case IconAndTextButtonContentPosition.Top:
                    presenter.HorizontalAlignment = HorizontalAlignment.Center;
                    presenter.VerticalAlignment = VerticalAlignment.Top;
                    break;
                case IconAndTextButtonContentPosition.RightTop:
                    presenter.HorizontalAlignment = HorizontalAlignment.Right;
                    presenter.VerticalAlignment = VerticalAlignment.Top;
                    break;
                case IconAndTextButtonContentPosition.Right:
                    presenter.HorizontalAlignment = HorizontalAlignment.Right;
                    presenter.VerticalAlignment = VerticalAlignment.Center;
                    break;
                case IconAndTextButtonContentPosition.RightBottom:
                    presenter.HorizontalAlignment = HorizontalAlignment.Right;
                    presenter.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case IconAndTextButtonContentPosition.Bottom:
                    presenter.HorizontalAlignment = HorizontalAlignment.Center;
                    presenter.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case IconAndTextButtonContentPosition.LeftBottom:
                    presenter.HorizontalAlignment = HorizontalAlignment.Left;
                    presenter.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case IconAndTextButtonContentPosition.Left:
                    presenter.HorizontalAlignment = HorizontalAlignment.Left;
                    presenter.VerticalAlignment = VerticalAlignment.Center;
                    break;
                case IconAndTextButtonContentPosition.Center:
                    presenter.HorizontalAlignment = HorizontalAlignment.Center;
                    presenter.VerticalAlignment = VerticalAlignment.Center;
                    break;
            }

            return true;
        }

        private double FindButtonFontSize() {
            if (_baseButton == null) {
                return double.NaN;
            }

            object lookUpRes = null;

            // The implicit style is looked up by type key; a toggle button and any other
            // ButtonBase use the Button style.
            if (_baseButton is RadioButton) {
                lookUpRes = _baseButton.TryFindResource(typeof(RadioButton));
            } else {
                lookUpRes = _baseButton.TryFindResource(typeof(Button));
            }

            if (lookUpRes != null && lookUpRes is Style) {
                Style style;

                style = (Style)lookUpRes;

                if (style.Setters != null) {
                    // Only the style's own setters are searched, and the first FontSize setter
                    // holding a double wins.
                    foreach (Setter setter in style.Setters) {
                        if (setter.Property == Button.FontSizeProperty) {
                            if (setter.Value is double) {
                                return (double)setter.Value;
                            }
                        }
                    }
                }
            }

            return double.NaN;
        }

        #endregion

        #region Keyword attributes

        /// <summary>
        /// The Keyword to find Icon
        /// </summary>
        private string _Keyword;
        private string _KeywordIcon, _KeywordText;

        public string Keyword {
            get {
                // An empty or null keyword falls back to the button's Name, which is usually still
                // empty during construction.
                if (!string.IsNullOrEmpty(_Keyword))
                    return _Keyword;
                else if (_baseButton != null)
                    return _baseButton.Name;
                return null;
            }
            set {
                _Keyword = value;

            }
        }

        public string KeywordIcon {
            get {
                if (!string.IsNullOrEmpty(_KeywordIcon))
                    return _KeywordIcon;
                // Example: with Name "SaveButton" and no explicit keyword, this yields
                // "SaveButton.Icon", and KeywordText yields "SaveButton.Text".
                return Keyword + ".Icon";
            }
            set {
                // Setting the icon keyword reloads the image at once, unlike KeywordText, whose
                // new value is only shown on the next Loaded.
                _KeywordIcon = value;
                OnKeywordIconChanged();
            }
        }

        public string KeywordText {
            get {
                if (!string.IsNullOrEmpty(_KeywordText))
                    return _KeywordText;
                return Keyword + ".Text";
            }
            set {
                _KeywordText = value;
            }
        }
        #endregion

        #region Events (Loaded & KeywordIconChanged)

        /// <summary>
        /// Sets the Icon and Text only when GUI has been loaded, so Keyword had been inserted
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _baseButton_Loaded(object sender, RoutedEventArgs e) {
            if (_baseButton == null)
                return;

            // In design mode no lookup is made: the text shows the keyword itself and the image
            // keeps its current source.
            if (!DesignerProperties.GetIsInDesignMode(_baseButton)) {
                // Runs on every Loaded event, so text and icon are looked up again each time the
                // button is loaded.
                _buttonTextBlock.Text = DentalConfig.ConfigBase.Translation[KeywordText];
                // The Icon lookup result is cast directly to ImageSource, so the configured value
                // must be one for this cast to succeed.
                _buttonImage.Source = (ImageSource)DentalConfig.ConfigBase.Icon[KeywordIcon];
            } else {
                _buttonTextBlock.Text = KeywordText;

            }

            UpdateButton();
        }

        private void OnKeywordIconChanged() {
            // Unlike the Loaded handler, this lookup runs without a design-mode check.
            _buttonImage.Source = (ImageSource)DentalConfig.ConfigBase.Icon[KeywordIcon];
            UpdateButton();
        }

        private void _baseButton_SizeChanged(object sender, SizeChangedEventArgs e) {
            if (e == null) {
                return;
            }

            // Re-running the update lets RestrictImageSize clamp the image against the new Width
            // and Height.
            UpdateButton();
        }

        #endregion
    }
}
