using System.Windows.Controls;

namespace DentalConfig
{
    /// <summary>
    /// A view that shows the items of a ListView as in a plain ListBox; a skin style "PlainView" may restyle it.
    /// </summary>
    public class PlainView : ViewBase
    {
    }
}
