/*
 * Picks a colour that contrasts with a bound Color or SolidColorBrush and can be used both as a
 * converter resource and inline as a markup extension. ColorUtil.IsHighLuminanceColor judges the
 * input. Light inputs get the resource named by DarkConstrastColor and dark inputs the resource
 * named by LightContrastColor. If that key is unset or no Color resource is found, the result
 * falls back to black or white, preferring the BlackColor or WhiteColor resources when they exist.
 * The output matches the input kind, a Color or a brush.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using DentalConfig.Utils;

namespace DentalGUIHelper
{
    public class ColorToContrastColorConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Both properties are resource keys rather than colour strings, and the resource under
        /// each key must be a Color, because a brush stored there is ignored.
        /// </summary>
        public string LightContrastColor { get; set; }
        public string DarkConstrastColor { get; set; }

        #region IValueConverter
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var originalColor = Colors.White;
            var isBrush = false;
            if (value is Color)
            {
                originalColor = (Color)value;
            }
            else if (value is SolidColorBrush)
            {
                isBrush = true;
                originalColor = ((SolidColorBrush)value).Color;
            }
            else
            {
                // Other input, including null and non-solid brushes, passes through unchanged.
                return value;
            }
            var isOriginalColorLight = ColorUtil.IsHighLuminanceColor(originalColor);
            Color? darkColor = null;
            if (!String.IsNullOrEmpty(DarkConstrastColor))
            {
                darkColor = GetResourceIfPresent<Color?>(DarkConstrastColor);
            }
            Color? lightColor = null;
            if (!String.IsNullOrEmpty(LightContrastColor))
            {
                lightColor = GetResourceIfPresent<Color?>(LightContrastColor);
            }
            // Example: a white input is light, so the DarkConstrastColor resource is used, and if
            // that key is empty or not found, the BlackColor resource or Colors.Black is used
            // instead.
            Color? contrastedColor = isOriginalColorLight ? darkColor : lightColor;
            if (contrastedColor == null)
            {
                contrastedColor = isOriginalColorLight ? Colors.Black : Colors.White;
                var backupReference = isOriginalColorLight ? "BlackColor" : "WhiteColor";
                var backupColor = GetResourceIfPresent<Color?>(backupReference);
                if (backupColor != null)
                {
                    contrastedColor = (Color)backupColor;
                }
            }
            if (isBrush)
            {
                // A new brush is built on each call, and the brush passed in is not modified.
                return new SolidColorBrush((Color)contrastedColor);
            }
            return (Color)contrastedColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
        #endregion

        #region MarkupExtension
        /// <summary>
        /// Returning this instance lets XAML write the converter inline with its properties set,
        /// without declaring a resource.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
        #endregion

        /// <summary>
        /// This returns default(T), which is null here, when there is no Application, the key is
        /// missing or the resource is not a T. With T as Color?, a boxed Color matches.
        /// </summary>
        private static T GetResourceIfPresent<T>(String keyword)
        {
            var currentApp = Application.Current;
            if (currentApp != null)
            {
                object resourceObj = null;
                if ((resourceObj = currentApp.TryFindResource(keyword)) != null
                    && resourceObj is T)
                {
                    return (T)resourceObj;
                }
            }
            return default(T);
        }
    }
}
