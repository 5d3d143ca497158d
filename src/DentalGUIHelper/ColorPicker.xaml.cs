using System;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace DentalGUIHelper
{
	/// <summary>
	/// Interaction logic for ColorPicker.xaml
	/// </summary>
	public partial class ColorPicker : UserControl
	{
		public event ColorPickerValueChangedHandler ColorPickerValueChanged;
		ICommand _KeyEnterDownCommand = null;

		private readonly DispatcherTimer _removeWrongStringFormatWarningTimer;
		private bool _timerIsRunning;

		public ICommand KeyEnterDownCommand
		{
			get { return _KeyEnterDownCommand; }
		}

		public string ColorPickerDescription
		{
			get => lName.Header.ToString();
			set => lName.Header = value;
		}

		public System.Drawing.Color Value
		{
			get
			{
				return System.Drawing.Color.FromArgb((byte)vsAlpha.Value.Value, (byte)vsRedFraction.Value.Value, (byte)vsGreenFraction.Value.Value, (byte)vsBlueFraction.Value.Value);
			}
			set
			{
				if ((byte)vsAlpha.Value.Value != value.A) { vsAlpha.Value = value.A; }
				if ((byte)vsRedFraction.Value.Value != value.R) { vsRedFraction.Value = value.R; }
				if ((byte)vsGreenFraction.Value.Value != value.G) { vsGreenFraction.Value = value.G; }
				if ((byte)vsBlueFraction.Value.Value != value.B) { vsBlueFraction.Value = value.B; }
			}
		}

		public ColorPicker() //numeric control for an (alpha)RGBA color
		{
			if (_KeyEnterDownCommand == null) { _KeyEnterDownCommand = new RelayCommand(CommandBindingKeyEnterDownCommand_Executed); }
			InitializeComponent();
			this.DataContext = this;
			// components are bytes: 0..255 without decimals, alpha starts opaque
			foreach (var slider in new[] { vsRedFraction, vsGreenFraction, vsBlueFraction, vsAlpha })
			{
				slider.ConfigureSlider(0, 255, slider == vsAlpha ? 255 : 0, false);
				slider.Decimals = 0;
				slider.ValueChanged += ValueSliderChanged;
			}
			vsRedFraction.Description = "R";
			vsGreenFraction.Description = "G";
			vsBlueFraction.Description = "B";
			vsAlpha.Description = "A";
			UpdateColor((byte)vsAlpha.Value.Value, (byte)vsRedFraction.Value.Value, (byte)vsGreenFraction.Value.Value, (byte)vsBlueFraction.Value.Value);

			// Initialize the timer which is used to remove the warning message:
			_removeWrongStringFormatWarningTimer = new DispatcherTimer();
			_removeWrongStringFormatWarningTimer.Tick += _removeWrongStringFormatWarningTimer_Tick;
			_removeWrongStringFormatWarningTimer.Interval = new TimeSpan(0, 0, 3); // The warning message is removed after three seconds.
		}


		private void _removeWrongStringFormatWarningTimer_Tick(object sender, EventArgs e)
		{
			tbWarning.Visibility = Visibility.Hidden;
			_removeWrongStringFormatWarningTimer.Stop();
			_timerIsRunning = false;
		}


		void ValueSliderChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
		{
			if (vsAlpha == null || vsRedFraction == null || vsGreenFraction == null || vsBlueFraction == null) { return; }

			// Immediately remove the warning text message if it is shown.
			if (_timerIsRunning)
			{
				// This removes the warning text immediately
				_removeWrongStringFormatWarningTimer_Tick(null, null);
			}

			UpdateColor((byte)vsAlpha.Value.Value, (byte)vsRedFraction.Value.Value, (byte)vsGreenFraction.Value.Value, (byte)vsBlueFraction.Value.Value);
			OnColorPickerValueChanged(Value);
		}

		void UpdateColor(byte a, byte r, byte g, byte b)
		{
			if (tbHTMLColor == null) { return; }

			System.Windows.Media.Color col = System.Windows.Media.Color.FromArgb(a, r, g, b);

			string asHTMLColor = string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", a, r, g, b);
			tbHTMLColor.Text = asHTMLColor;
			colorPresenter.Fill = new SolidColorBrush(col);
		}

		void OnColorPickerValueChanged(System.Drawing.Color newColor)
		{
			if (ColorPickerValueChanged != null) { ColorPickerValueChanged(this, newColor); }
		}

		void SetHTMLColor(string text)
		{
			// Check if the entered color code has the correct format (with or without the '#', e.g. "#FFFF00FF" or "FFFF00FF" for magenta.
			if (!Regex.IsMatch(text, "^#?(([0-9a-fA-F]{8})|([0-9a-fA-F]{6}))$", RegexOptions.CultureInvariant))
			{
				tbWarning.Visibility = Visibility.Visible;
				_removeWrongStringFormatWarningTimer.Start();
				_timerIsRunning = true;
				return;
			}

			// We need the '#' for the Value setter 
			bool hasTag = text.StartsWith("#");
			if (!hasTag)
			{
				// "A42323" -> "#FFA42323" 
				// "A4232301" -> "#A4232301" 
				if (text.Count() == 6) { tbHTMLColor.Text = "#FF" + text; }
				else { tbHTMLColor.Text = "#" + text; }
			}
			else
			{
				if (text.Count() == 7) { tbHTMLColor.Text = text.Replace("#", "#FF"); } // "#A42323" -> "#FFA42323" 
				else { tbHTMLColor.Text = text; }
			}

			// Try to set new values to value sliders
			Value = System.Drawing.ColorTranslator.FromHtml(tbHTMLColor.Text);
		}

		void ProcessTextBox()
		{
			SetHTMLColor(tbHTMLColor.Text);
		}

		private void tbHTMLColor_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			ProcessTextBox();
		}

		private void CommandBindingKeyEnterDownCommand_Executed(object o)
		{
			ProcessTextBox();
		}

		private void tbHTMLColor_Pasting(object sender, DataObjectPastingEventArgs e)
		{
			if (e.DataObject.GetDataPresent(typeof(string)))
			{
				//get data
				string dataItem = (string)e.DataObject.GetData(typeof(string));
				if (!string.Equals(tbHTMLColor.Text, dataItem, StringComparison.InvariantCultureIgnoreCase))
				{
					SetHTMLColor(dataItem); //user input
				}
			}
			// Cancel the pasting command in any case so that the normal pasting behavior is not executed.
			e.CancelCommand();
		}
	}
}
