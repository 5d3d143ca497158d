/*
 * Supplies a resource by key through the normal dynamic-resource lookup. When the application's
 * resources lack that key, it returns a fixed fallback value instead. The single-argument
 * constructor passes a null fallback, which leaves plain dynamic-resource behaviour.
 */
using System;
using System.Windows;

namespace DentalGUIHelper
{
    public class AppResourceExtension : DynamicResourceExtension
    {
        private object FallbackValue { get; set; }

        public AppResourceExtension(object ResourceKey)
            : this(ResourceKey, null) { }

        public AppResourceExtension(object ResourceKey, object FallbackValue)
        {
            this.ResourceKey = ResourceKey;
            this.FallbackValue = FallbackValue;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The fallback is used only when an application and its resource dictionary exist, the
            // key is absent and a fallback was given. It is a fixed value and does not follow a
            // key added later.
            if (Application.Current != null && Application.Current.Resources != null && !Application.Current.Resources.Contains(ResourceKey) && FallbackValue != null)
            {
                return FallbackValue;
            }
            return base.ProvideValue(serviceProvider);
        }
    }
}
