/*
 * Markup extension that hands XAML the entry of ConfigBase.Icon under the key given as its
 * argument; the lookup runs each time the extension is evaluated.
 */
using System;
using System.Windows.Markup;
using DentalConfig;

namespace DentalGUIHelper
{
    ///<summary>
    /// Provides images from a central repository. This allows to internalize the image into the resource dll of 
    /// the application.
    /// </summary>
    [MarkupExtensionReturnType(typeof(object))]
    public class IconExtension : MarkupExtension 
    {
        private string Key { get; set; }
 
        public IconExtension(string key) 
        {
            Key = key;
        }
 
        public override object ProvideValue(IServiceProvider serviceProvider) 
        {
            return ConfigBase.Icon[Key];
        }
    }
}
