using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DentalGUIHelper
{
    public class IconAndTextToggleButton : ToggleButton
    {
        IconAndTextButtonBaseObject _baseObject;

        #region Attributes und Properties

        /// <summary>
        /// Gets and sets the Keyword of this button.
        /// </summary>
        public string Keyword {
            get {
                return _baseObject.Keyword;
            }
            set {
                _baseObject.Keyword = value;
            }
        }

        /// <summary>
        /// Gets or sets the Icon Keyword of this button.
        /// </summary>
        public string KeywordIcon {
            get {
                return _baseObject.KeywordIcon;
            }
            set {
                _baseObject.KeywordIcon = value;
            }
        }

        /// <summary>
        /// Gets and sets the Text Keyword of this button.
        /// </summary>
        public string KeywordText {
            get {
                return _baseObject.KeywordText;
            }
            set {
                _baseObject.KeywordText = value;
            }
        }

        /// <summary>
        /// Gets the TextBlock of this button.
        /// </summary>
        public TextBlock ButtonTextBlock {
            get {
                return _baseObject.ButtonTextBlock;
            }
        }

        /// <summary>
        /// Gets the Image of this button.
        /// </summary>
        public Image ButtonImage {
            get {
                return _baseObject.ButtonImage;
            }
        }

        /// <summary>
        /// Gets and sets the font size of the text of this button.
        /// </summary>
        public double TextFontSize {
            get {
                return _baseObject.TextFontSize;
            }
            set {
                _baseObject.TextFontSize = value;
            }
        }

        /// <summary>
        /// Gets and sets the fonts wrapping of the text.
        /// </summary>
        public TextWrapping TextWrapping {
            get {
                return _baseObject.TextWrapping;
            }
            set {
                _baseObject.TextWrapping = value;
            }
        }

        /// <summary>
        /// Gets and sets the used position for the icon of the button.
        /// </summary>
        public IconAndTextButtonIconPosition IconPosition {
            get {
                return _baseObject.IconPosition;
            }
            set {
                _baseObject.IconPosition = value;
            }
        }

        /// <summary>
        /// Gets or sets the image size.
        /// </summary>
        public Size ImageSize {
            get {
                return _baseObject.ImageSize;
            }
            set {
                _baseObject.ImageSize = value;
            }
        }

        /// <summary>
        /// Gets and sets whether the button is showing the Text or not
        /// </summary>
        public bool ShowText {
            get {
                return _baseObject.ShowText;
            }
            set {
                _baseObject.ShowText = value;
            }
        }

        /// <summary>
        /// Gets and sets the margin of the icon.
        /// </summary>
        public Thickness IconMargin {
            get {
                return _baseObject.IconMargin;
            }
            set {
                _baseObject.IconMargin = value;
            }
        }

        /// <summary>
        /// Gets and sets the button content position.
        /// </summary>
        public IconAndTextButtonContentPosition ButtonContentPosition {
            get {
                return _baseObject.ButtonContentPosition;
            }
            set {
                _baseObject.ButtonContentPosition = value;
            }
        }

        #endregion

        #region Initalizer

        public IconAndTextToggleButton() : base() {
            _baseObject = new IconAndTextButtonBaseObject(this);
        }

        #endregion
    }
}
