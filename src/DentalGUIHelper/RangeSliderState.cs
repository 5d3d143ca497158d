namespace DentalGUIHelper
{
    /// <summary>
    /// The set-up of both halves of a RangeSlider; committed only when both are set.
    /// </summary>
    public class RangeSliderState
    {
        public ValueSliderState LowerSliderState { get; set; }
        public ValueSliderState UpperSliderState { get; set; }

        public RangeSliderState()
        {
        }

        public RangeSliderState(RangeSlider rs)
        {
            LowerSliderState = new ValueSliderState(rs.LowerSlider);
            UpperSliderState = new ValueSliderState(rs.UpperSlider);
        }
    }
}
