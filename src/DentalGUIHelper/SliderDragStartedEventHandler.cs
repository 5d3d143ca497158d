using System.Windows.Controls.Primitives;

namespace DentalGUIHelper
{
    public delegate void SliderDragStartedEventHandler(object sender, DragStartedEventArgs e);
}
