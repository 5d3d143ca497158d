using System.Windows.Controls.Primitives;

namespace DentalGUIHelper
{
    /// <summary>
    /// Raised with the slider's Thumb as sender; the thumb handlers are hooked in the constructor
    /// only when the slider template contains a track with a thumb.
    /// </summary>
    public delegate void SliderDragStartedEventHandler(object sender, DragStartedEventArgs e);
}
