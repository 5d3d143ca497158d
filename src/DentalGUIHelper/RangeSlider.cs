using System.Windows;
using System.Windows.Controls;

namespace DentalGUIHelper
{
    /// <summary>
    /// Handler for the OnUserChangedExpansion event.
    /// </summary>
    public delegate void ValueSliderOnUserChangedExpansionHandler(object sender);

    /// <summary>
    /// Handler for the OnUpdateTicksQuery event. If a custom ImplementsTicks is used,
    /// customImplementationWasUsed must be set true.
    /// </summary>
    /// <remarks>Raised at the start of UpdateTicks; a handler that sets the flag to true stops SmallChange
    /// and LargeChange from being copied into the inner slider, while the text box width
    /// measurement still runs.</remarks>
    /// <param name="sender"></param>
    /// <param name="customImplementationWasUsed"></param>
    public delegate void ValueSliderOnUpdateTicksQueryHandler(object sender, ref bool customImplementationWasUsed);

    /// <summary>
    /// Handler for the ShowMinMaxErrorMessageBox event.
    /// If doNotCallBeginInvoke is set true, you have to call BeginInvoke yourself.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="Description"></param>
    /// <param name="Unit"></param>
    /// <param name="oldValueForDisplay"></param>
    /// <param name="newValueForDisplay"></param>
    /// <param name="minOrMaxError">Is this a min or max error? -1 = min, 0 = None, 1 = max</param>
    /// <remarks>minOrMaxError is 0 for text that could not be used, positive when the requested value was
    /// lowered and negative when it was raised; when doNotCallBeginInvoke is false, the default implementation
    /// reposts itself to the dispatcher instead of showing the box at once.</remarks>
    /// <param name="doNotCallBeginInvoke">If oldValueForDisplay and newValueForDisplay are not computed at the same time,
    /// you can set this true and call BeginInvoke yourself AFTER the values are ready.</param>
    public delegate void ValueSliderShowMinMaxErrorMessageBoxHandler(object sender, string Description, string Unit,
        string oldValueForDisplay, string newValueForDisplay, int minOrMaxError, bool doNotCallBeginInvoke);

    /// <summary>
    /// Handler for the RangeSlider's DragStarted event.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="rmin"></param>
    /// <param name="rmax"></param>
    public delegate void RangeSliderDragStartedEventHandler(object sender, double rmin, double rmax);

    /// <summary>
    /// Handler for the RangeSlider's DragCompleted event.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="rmin"></param>
    /// <param name="rmax"></param>
    public delegate void RangeSliderDragCompletedEventHandler(object sender, double rmin, double rmax);

    /// <summary>
    /// Handler for the RangeSlider's ValueChanged,
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="rmin"></param>
    /// <param name="rmax"></param>
    public delegate void RangeSliderChangedEventHandler(object sender, double rmin, double rmax);
}
