/*
 * Holds a ValueSlider's settings as plain properties. The parameterless constructor gives the
 * state that changes nothing, and the other constructor copies a live slider.
 */
namespace DentalGUIHelper
{
    /// <summary>
    /// The set-up of a ValueSlider as one object. NaN bounds, null Value, DefaultValue, Unit and Description,
    /// and -1 for Decimals and SmallChange mean "leave unchanged" when the state is committed.
    /// </summary>
    public class ValueSliderState
    {
        /// <summary>
        /// Not taken from a slider, so it stays false in a state copied from one.
        /// </summary>
        public bool SuppressEventChanged { get; set; }
        public bool MinMaxChangeableByUser { get; set; }
        public bool ShowLimitWarnings { get; set; }
        public double AbsoluteMin { get; set; }
        public double AbsoluteMax { get; set; }
        public double MinSlider { get; set; }
        public double MaxSlider { get; set; }
        public double SmallChange { get; set; }
        public double? Value { get; set; }
        public double? DefaultValue { get; set; }
        public string Unit { get; set; }
        public string Description { get; set; }
        public int Decimals { get; set; }

        public ValueSliderState()
        {
            // Limit warnings default to on and MinMaxChangeableByUser to off. Value, DefaultValue,
            // Unit and Description start as null.
            ShowLimitWarnings = true;
            AbsoluteMin = AbsoluteMax = MinSlider = MaxSlider = double.NaN;
            SmallChange = -1;
            Decimals = -1;
        }

        /// <summary>
        /// Copies every property except SuppressEventChanged, taking the slider's current values.
        /// </summary>
        public ValueSliderState(ValueSlider s)
        {
            MinMaxChangeableByUser = s.MinMaxChangeableByUser;
            ShowLimitWarnings = s.ShowLimitWarnings;
            AbsoluteMin = s.AbsoluteMin;
            AbsoluteMax = s.AbsoluteMax;
            MinSlider = s.MinSlider;
            MaxSlider = s.MaxSlider;
            SmallChange = s.SmallChange;
            Value = s.Value;
            DefaultValue = s.DefaultValue;
            Unit = s.Unit;
            Description = s.Description;
            Decimals = s.Decimals;
        }
    }
}
