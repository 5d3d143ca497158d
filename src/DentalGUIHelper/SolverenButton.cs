/*
 * Shows a FocusAdorner over the button while ShowFocusVisual is true and the button is loaded and
 * enabled. The adorner is created once in OnApplyTemplate. The property callback, the Loaded
 * handler and the IsEnabledChanged handler each add or remove it as these conditions change.
 */
namespace DentalGUIHelper
{
	using System.Windows;
	using System.Windows.Documents;
	using System.Windows.Controls;

	public class SolverenButton : Button
	{
		public static readonly DependencyProperty ShowFocusVisualProperty =
			DependencyProperty.Register("ShowFocusVisual", typeof(bool), typeof(SolverenButton),
			new UIPropertyMetadata(false, (o, e) =>
			{
				SolverenButton button = o as SolverenButton;
				// Acts only on a loaded, enabled button. Otherwise the Loaded or IsEnabledChanged
				// handler adds the adorner later.
				if (button.IsLoaded && button.IsEnabled)
				{
					if ((bool)e.NewValue)
					{
						AdornerLayer layer = AdornerLayer.GetAdornerLayer(button);
						layer.Add(button.focusAdorner);
					}
					else
					{
						AdornerLayer layer = AdornerLayer.GetAdornerLayer(button);
						layer.Remove(button.focusAdorner);
					}
				}
			}
		));

		public bool ShowFocusVisual
		{
			get { return (bool)GetValue(ShowFocusVisualProperty); }
			set { SetValue(ShowFocusVisualProperty, value); }
		}

		public static readonly DependencyProperty IsMouseEnteredProperty =
			DependencyProperty.Register("IsMouseEntered", typeof(bool), typeof(SolverenButton),
			new UIPropertyMetadata(false));

		public bool IsMouseEntered
		{
			get { return (bool)GetValue(IsMouseEnteredProperty); }
			set { SetValue(IsMouseEnteredProperty, value); }
		}

		public FocusAdorner focusAdorner { get; private set; }

		public SolverenButton()
		{
			Loaded += (s, e) =>
			{
				// ShowFocusVisual set before loading (e.g. in XAML) takes effect now on an enabled
				// button; a disabled one gets the adorner when it is enabled
				if (ShowFocusVisual && IsEnabled && focusAdorner != null)
				{
					AdornerLayer.GetAdornerLayer(this)?.Add(focusAdorner);
				}
			};
			IsEnabledChanged += (s, e) =>
			{
				// Reacts only while the visual is wanted and the button is loaded.
				if (ShowFocusVisual && IsLoaded && focusAdorner != null)
				{
					IsEnabledChangedHandler(s, e);
				}
			};
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Created only once, so later templates reuse the same instance and Remove finds the
			// adorner that was added.
			if (focusAdorner == null)
			{
				focusAdorner = new FocusAdorner(this);
			}
		}

		private void IsEnabledChangedHandler(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Only real transitions count: going from enabled to disabled removes the adorner, and
			// going from disabled to enabled adds it.
			if ((bool)e.OldValue && !(bool)e.NewValue)
			{
				AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
				layer.Remove(focusAdorner);
			}
			if (!(bool)e.OldValue && (bool)e.NewValue)
			{
				AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
				layer.Add(focusAdorner);
			}
		}
	}
}
