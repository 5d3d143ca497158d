namespace DentalGUIHelper
{
    /// <summary>
    /// A named lower and upper value offered in the range slider's presets menu; NaN makes the preset do nothing.
    /// </summary>
    public class RangeSliderPreset
    {
        public string Name { get; set; }
        public double LValue { get; set; }
        public double RValue { get; set; }

        public RangeSliderPreset()
        {
            LValue = double.NaN;
            RValue = double.NaN;
        }
    }
}
