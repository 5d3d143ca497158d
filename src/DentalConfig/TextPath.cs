/*
 * Renders a string as a vector outline so it can be filled, stroked and laid out like any other
 * WPF shape. The text, the origin and the five font settings all share one change callback. That
 * callback rebuilds the cached outline through FormattedText.BuildGeometry, and the base Shape
 * class reads the cache through DefiningGeometry when it measures and renders. Each property is
 * also flagged AffectsMeasure and AffectsRender, so the outline is rebuilt inside the setter and
 * the layout pass that follows picks up the new geometry.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DentalConfig
{
    /// <summary>
    /// The text has no glyph rendering of its own. What appears on screen is the Shape's Fill and
    /// Stroke applied to the outline, so a TextPath with neither set shows nothing.
    /// </summary>
    public class TextPath : Shape
    {
        #region DependencyProperties

        /// <summary>
        /// Defaults to an empty string, which gives an empty outline.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextPath),
                                        new FrameworkPropertyMetadata(String.Empty,
                                                                      FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                                      FrameworkPropertyMetadataOptions.AffectsRender,
                                                                      OnPropertyChanged));

        /// <summary>
        /// Registered under the name "Origin", so XAML and bindings use Origin even though the
        /// field is called OriginPointProperty. The default (0,0) puts the top-left of the text's
        /// layout box at the shape's own origin.
        /// </summary>
        public static readonly DependencyProperty OriginPointProperty =
            DependencyProperty.Register("Origin", typeof(Point), typeof(TextPath),
                                        new FrameworkPropertyMetadata(new Point(0, 0),
                                                                      FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                                      FrameworkPropertyMetadataOptions.AffectsRender,
                                                                      OnPropertyChanged));

        /// <summary>
        /// Sets the font family that applies to the text. Dependency property equivalent of .NET Framework's TextElement.FontFamilyProperty.
        /// </summary>
        public static readonly DependencyProperty FontFamilyProperty =
            System.Windows.Documents.TextElement.FontFamilyProperty.AddOwner(
            typeof(TextPath),
            new FrameworkPropertyMetadata(SystemFonts.MessageFontFamily,
                FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsRender |
                FrameworkPropertyMetadataOptions.Inherits,
                OnPropertyChanged));

        /// <summary>
        /// Sets the font size that applies to the text. Dependency property equivalent of .NET Framework's TextElement.FontSizeProperty.
        /// </summary>
        public static readonly DependencyProperty FontSizeProperty =
            System.Windows.Documents.TextElement.FontSizeProperty.AddOwner(
            typeof(TextPath),
            new FrameworkPropertyMetadata(SystemFonts.MessageFontSize,
                FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsRender,
                OnPropertyChanged));

        /// <summary>
        /// Sets the font stretching that applies to the text. Dependency property equivalent of .NET Framework's TextElement.FontStretchProperty.
        /// </summary>
        public static readonly DependencyProperty FontStretchProperty =
            System.Windows.Documents.TextElement.FontStretchProperty.AddOwner(
            typeof(TextPath),
            new FrameworkPropertyMetadata(
                System.Windows.Documents.TextElement.FontStretchProperty.DefaultMetadata.DefaultValue,
                FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsRender |
                FrameworkPropertyMetadataOptions.Inherits,
                OnPropertyChanged));

        /// <summary>
        /// Sets the font style that applies to the text. Dependency property equivalent of .NET Framework's TextElement.FontStyleProperty.
        /// </summary>
        public static readonly DependencyProperty FontStyleProperty =
            System.Windows.Documents.TextElement.FontStyleProperty.AddOwner(
            typeof(TextPath),
            new FrameworkPropertyMetadata(
                SystemFonts.MessageFontStyle,
                FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsRender |
                FrameworkPropertyMetadataOptions.Inherits,
                OnPropertyChanged));

        /// <summary>
        /// Sets the font weight that applies to the text. Dependency property equivalent of .NET Framework's TextElement.FontWeightProperty.
        /// </summary>
        public static readonly DependencyProperty FontWeightProperty =
            System.Windows.Documents.TextElement.FontWeightProperty.AddOwner(
            typeof(TextPath),
            new FrameworkPropertyMetadata(
                SystemFonts.MessageFontWeight,
                FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsRender |
                FrameworkPropertyMetadataOptions.Inherits,
                OnPropertyChanged));
        #endregion

        #region Properties
        ///<summary>
        /// The Top Left Point from where the text geometry should start.
        ///</summary>
        [TypeConverter(typeof(PointConverter))]
        [Bindable(true)]
        [Category("Appearance")]
        public Point Origin
        {
            get
            {
                return (Point)GetValue(OriginPointProperty);
            }
            set
            {
                // As with every property here, SetValue runs the shared change callback only when
                // the effective value changes, so assigning the same point twice does not rebuild
                // the outline.
                SetValue(OriginPointProperty, value);
            }
        }


        /// <summary>
        /// Gets or sets the font family of the control.
        /// </summary>
        /// <returns>
        /// The font family of the control.
        /// </returns>
        [Bindable(true), Category("Appearance"), TypeConverter(typeof(FontFamilyConverter)), Localizability(LocalizationCategory.Font)]
        public FontFamily FontFamily
        {
            get
            {
                // Family, stretch, style and weight are registered with Inherits. Changing one of
                // them on a containing element therefore also runs the callback here and redraws
                // the text in the new font.
                return (FontFamily)GetValue(FontFamilyProperty);
            }
            set
            {
                SetValue(FontFamilyProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the font size.
        /// </summary>
        /// <returns>
        /// The font size.
        /// </returns>
        [Bindable(true), Category("Appearance"), TypeConverter(typeof(FontSizeConverter)), Localizability(LocalizationCategory.None)]
        public double FontSize
        {
            get
            {
                // FontSize is the only font property registered without Inherits. It keeps its own
                // default, the system message font size, instead of taking the size from an
                // enclosing element.
                return (double)GetValue(FontSizeProperty);
            }
            set
            {
                SetValue(FontSizeProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the degree to which a font is condensed or expanded on the screen.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Windows.FontStretch"/> value that specifies the degree to which a font is condensed or expanded on the screen.
        /// </returns>
        [Bindable(true), Category("Appearance"), TypeConverter(typeof(FontStretchConverter))]
        public FontStretch FontStretch
        {
            get
            {
                return (FontStretch)GetValue(FontStretchProperty);
            }
            set
            {
                SetValue(FontStretchProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the font style.
        /// </summary>
        /// <returns>
        /// The font style.
        /// </returns>
        [Bindable(true), Category("Appearance"), TypeConverter(typeof(FontStyleConverter))]
        public FontStyle FontStyle
        {
            get
            {
                return (FontStyle)GetValue(FontStyleProperty);
            }
            set
            {
                SetValue(FontStyleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the thickness of the specified font.
        /// </summary>
        /// <returns>
        /// The thickness of the specified font.
        /// </returns>
        [Bindable(true), Category("Appearance"), TypeConverter(typeof(FontWeightConverter))]
        public FontWeight FontWeight
        {
            get
            {
                return (FontWeight)GetValue(FontWeightProperty);
            }
            set
            {
                SetValue(FontWeightProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the text
        /// </summary>
        [Bindable(true)]
        [Category("Appearance")]
        public string Text
        {
            get
            {
                return (String)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        /// <summary>
        /// Cached outline built by CreateTextGeometry. It stays null until some property change
        /// first runs the callback, so an instance whose properties all keep their defaults never
        /// builds one.
        /// </summary>
        private Geometry _textGeometry;
        #endregion

        ///<summary>
        /// Gets a value that represents the <see cref="T:System.Windows.Media.Geometry"/> of this
        /// <see cref="T:System.Windows.Shapes.Shape"/>. When implemented in a derived class, returns 
        /// <see cref="T:System.Windows.Media.Geometry"/> value that represents the geometry of this 
        /// <see cref="T:System.Windows.Shapes.Shape"/>.
        ///</summary>
        ///<returns>
        /// A value that represents the geometry of this <see cref="T:System.Windows.Shapes.Shape"/>.
        ///</returns>
        protected override Geometry DefiningGeometry
        {
            // Falls back to Geometry.Empty while no outline has been built, so the base class
            // always gets a non-null geometry to measure and render.
            get { return _textGeometry ?? Geometry.Empty; }
        }

        /// <summary>
        /// Shared by all seven properties. The cast holds because the callback is attached only
        /// through metadata registered for TextPath. Which property changed is ignored, since any
        /// change needs the whole outline rebuilt.
        /// </summary>
        private static void OnPropertyChanged(DependencyObject d,
          DependencyPropertyChangedEventArgs e)
        {
            (d as TextPath).CreateTextGeometry();
        }

        /// <summary>
        /// Reads every property at the moment of the call, so the outline reflects the current
        /// combination of text, origin and font values rather than only the one that changed.
        /// </summary>
        private void CreateTextGeometry()
        {
            // Uses the calling thread's current UI culture and a fixed left-to-right flow. The
            // black brush is needed by the constructor but never reaches the screen: only the
            // geometry is kept, and the Shape's own brushes paint it.
            var formattedText = new FormattedText(
                Text ?? String.Empty,
                System.Threading.Thread.CurrentThread.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch),
                FontSize,
                Brushes.Black);

            // The outline is offset so the top-left of the text's layout box lands at Origin. For
            // example, Origin (10,5) moves the whole outline 10 units right and 5 units down
            // within the shape's coordinate space.
            _textGeometry = formattedText.BuildGeometry(Origin);
        }
    }
}
