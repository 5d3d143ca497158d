/*
 * Markup extension that looks up Key in ConfigBase.Translation once, at load, and returns that
 * value without tracking later changes.
 */
using System;
using System.Windows;
using System.Windows.Markup;

namespace DentalGUIHelper
{
    public class TranslateExtension : MarkupExtension
    {
        private string Key { get; set; }

        public TranslateExtension(string key)
        {
            Key = key;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return DentalConfig.ConfigBase.Translation[Key];
        }
    }
}
