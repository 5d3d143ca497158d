namespace DentalGUIHelper
{
    /// <summary>
    /// Handler for an update notification that can be send to indicate that the visual representation must be updated.
    /// </summary>
    /// <param name="sender"></param>
    public delegate void UpdateVisualRepresentationHandler(object sender);
}
