/*
 * Callback type that receives an ItemsControl and returns nothing.
 */
using System.Windows.Controls;

namespace DentalGUIHelper
{
    public delegate void OnContainersGenerated(ItemsControl ic);
}
