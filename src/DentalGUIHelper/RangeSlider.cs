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
