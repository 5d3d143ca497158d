using System.Windows.Controls.Primitives;

namespace DentalGUIHelper
{
    public delegate void SliderDragCompletedEventHandler(object sender, DragCompletedEventArgs e);
}
