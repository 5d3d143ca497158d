/*
 * Markup extension that looks up a public field of ApplicationSettingsProviderBase by the name
 * given in XAML and returns that field's value from ConfigBase.ApplicationSettings, read once when
 * the XAML is loaded.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using DentalConfig;

namespace DentalGUIHelper {
    /// <summary>
    /// Provides Binding with ApplicationSettings as source.
    /// </summary>
    [MarkupExtensionReturnType(typeof(object))]
    public class ApplicationSettingExtension : MarkupExtension 
    {
        private string Key { get; set; }
 
        public ApplicationSettingExtension(string key) 
        {
            Key = key;
        }
 
        public override object ProvideValue(IServiceProvider serviceProvider) 
        {
            // GetField with only a name is case-sensitive and finds public fields only, so a
            // misspelled name or the name of a property returns null.
            FieldInfo fieldInfo = typeof(ApplicationSettingsProviderBase).GetField(Key);
            if (fieldInfo != null && ConfigBase.ApplicationSettings != null)
            {
                return fieldInfo.GetValue(ConfigBase.ApplicationSettings);
            }
            IProvideValueTarget pvt = serviceProvider as IProvideValueTarget;
            // When the key is unknown or no settings object exists, a dependency-property target
            // gets UnsetValue, which WPF treats as no value so the default is kept; any other
            // target gets null.
            if(pvt != null && pvt.TargetProperty is DependencyProperty)
            {
                // Workaround for Bug http://connect.microsoft.com/VisualStudio/feedback/ViewFeedback.aspx?FeedbackID=122916
                return DependencyProperty.UnsetValue;
            }
            return null;
        }
    }
}
