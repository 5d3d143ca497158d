using System.Windows;

using System.Windows.Input;

namespace DentalGUIHelper
{
    public interface IValueSlider
    {
        void ConfigureSlider(double minValue, double maxValue, double? currentValue, bool raiseEventChanged, double? CustomStepSize  = null);

        double? Value { get; set; }

        double MinSlider { get; set; }

        double MaxSlider { get; set; }

        double AbsoluteMin { get; set; }
        double AbsoluteMax { get; set; }
        bool MinMaxChangeableByUser { get; set; }
        string Unit { get; set; }
        string Description { get; set; }
        int Decimals { get; set; }
        double SmallChange { get; set; }
        double LargeChange { get; set; }
        bool IsEnabled { get; set; }
        bool AutoCompleteContextIsMaterialDependent { get; set; }
        string AutoCompleteContext { get; set; }

        /// <summary>
        /// Is the text box in the ValueSlider focused?
        /// </summary>
        bool IsFocused { get; }

        /// <summary>
        /// Can a mouse wheel event change the value regardless of focus?
        /// </summary>
        bool AllowMouseWheelWithoutFocus { get; set; }

        /// <summary>
        /// Is the valueSliderElement in the ValueSlider focused?
        /// </summary>
        bool? IsActualySliderElementFocused { get; }

        /// <summary>
        /// Focus on th actual slider element. Actually is the background slider with a line, so only useful if we have a thumb.
        /// </summary>
        /// <returns></returns>
        bool? FocusActualSliderElement();

        /// <summary>
        /// Give focus on the text box in the valueSlider.
        /// </summary>
        /// <returns></returns>
        bool Focus();

        /// <summary>
        /// Makes the whole Slider visible and updates the visual representation
        /// </summary>
        Visibility Visibility { get; set; }

        /// <summary>
        /// Lets you have a mouse wheel event that doesn't influence
        /// </summary>
        bool IsSliderVisibleForMouseWheelScrolling { get; }

        /// <summary>
        /// Method for mouse wheel event control
        /// </summary>
        void ValueSlider_MouseWheel(object sender, MouseWheelEventArgs e);

        void DoMouseWheelEvent(int delta, bool allowCTRLSHIFTHotkeysForSpeed = true);

        void CommitState(ValueSliderState state);
    }
}
