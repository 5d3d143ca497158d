using System.Windows;
using System.Collections.ObjectModel;

using System.Windows.Input;

namespace DentalGUIHelper
{
    public interface IRangeSlider
    {
        void ConfigureSlider(double lowerValueLimit, double upperValueLimit, double currentLowerValue, double currentUpperValue,
                   bool raiseEventChanged, double? CustomStepSize = null);

        double LowerValue { get; set; }
        double UpperValue { get; set; }

        double MinSlider { get; set; }

        double MaxSlider { get; set; }

        double AbsoluteMin { get; set; }
        double AbsoluteMax { get; set; }
        string Unit { get; set; }
        string Description { get; set; }
        int Decimals { get; set; }
        bool MinMaxChangeableByUser { get; set; }
        double SmallChange { get; set; }
        double LargeChange { get; set; }
        bool IsEnabled { get; set; }
        bool AutoCompleteContextIsMaterialDependentLower { get; set; }
        bool AutoCompleteContextIsMaterialDependentUpper { get; set; }

        string AutoCompleteContextLower { get; set; }
        string AutoCompleteContextUpper { get; set; }


        /// <summary>
        /// If set, displays a button to reset the lower slider to this value. Implemented in ValueSlider but regarded as experimental.
        /// </summary>
        double? DefaultLowerValue { get; set; }

        /// <summary>
        /// If set, displays a button to reset the upper slider to this value. Implemented in ValueSlider but regarded as experimental.
        /// </summary>
        double? DefaultUpperValue { get; set; }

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
        void RangeSlider_MouseWheel(object sender, MouseWheelEventArgs e);

        /// <summary>
        /// Delays calling the event until the user finishes sliding or typing.
        /// </summary>
        void Update();

        void CommitState(RangeSliderState state);

        ObservableCollection<RangeSliderPreset> Presets { get; set; }
    }
}
