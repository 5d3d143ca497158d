/*
 * Copies public property values from one WPF element to another by reflection, matching properties
 * by name.
 */
using linq = global::System.Linq;

namespace DentalGUIHelper
{
    using gencon = global::DentalConfig;
    using system = global::System;
    using reflection = global::System.Reflection;
    using controls = global::System.Windows.Controls;
    using media = global::System.Windows.Media;

	public static class UIExtensions
	{
		public static void CopyProperties(this system.Windows.FrameworkElement source, system.Windows.FrameworkElement destination)
		{
			var propertyInfos = destination.GetType().GetProperties();
			foreach (var propInfo in propertyInfos)
			{
				var sourcePropInfo = source.GetType().GetProperty(propInfo.Name);
                // Properties missing on the source or read-only on the destination are skipped.
                // Types are not compared, so a same-named property of another type makes SetValue
                // throw.
                if (propInfo.CanWrite && sourcePropInfo != null)
                {
					propInfo.SetValue(destination, sourcePropInfo.GetValue(source, null), null);
                } 
			}
		}
	}
}
