/*
 * Attached bool that, when true on an ItemsControl, marks ManipulationBoundaryFeedback as handled,
 * so touch panning past the end of the list no longer makes the window bounce. Objects that aren't
 * ItemsControls are ignored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DentalConfig
{
    /// <summary>
    /// helper container class to set properties
    /// e.g. on touch screen use scrolling has a bouncy effect when the scrollbarreaches the end 
    /// </summary>
	public static class TouchScrollEncountersBoundaryAnimationBehavior
	{
		public static readonly DependencyProperty SuppressEncountersBoundaryAnimationProperty =
			DependencyProperty.RegisterAttached("SuppressEncountersBoundaryAnimation", typeof(bool), typeof(TouchScrollEncountersBoundaryAnimationBehavior), new UIPropertyMetadata(false, OnSuppressEncountersBoundaryAnimation));

		public static bool GetSuppressEncountersBoundaryAnimation(DependencyObject obj)
		{
			return (bool)obj.GetValue(SuppressEncountersBoundaryAnimationProperty);
		}

		public static void SetSuppressEncountersBoundaryAnimation(DependencyObject obj, bool value)
		{
			obj.SetValue(SuppressEncountersBoundaryAnimationProperty, value);
		}

		private static void OnSuppressEncountersBoundaryAnimation(object sender, DependencyPropertyChangedEventArgs e)
		{
			var xScroll = sender as ItemsControl;
			if (xScroll != null)
			{
				var newValue = (bool)e.NewValue;
				if (newValue)
				{
					// Removing before adding keeps exactly one subscription, however often the
					// value is set to true.
					xScroll.ManipulationBoundaryFeedback -= MyManipulationBoundaryFeedbackHandler;
					xScroll.ManipulationBoundaryFeedback += MyManipulationBoundaryFeedbackHandler;
				}
				else
				{
					xScroll.ManipulationBoundaryFeedback -= MyManipulationBoundaryFeedbackHandler;
				}
			}
		}

		private static void MyManipulationBoundaryFeedbackHandler(object sender, ManipulationBoundaryFeedbackEventArgs e)
		{
			// Handling the event is what stops WPF from moving the window as boundary feedback.
			e.Handled = true;
		}
	}
}
