/*
 * Declares ColorSlider as a Slider subclass in the global namespace with an empty constructor; the
 * paired XAML adds nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using System.Windows.Documents.DocumentStructures;

/// <summary>
/// Interaction logic for ColorSlider.xaml
/// </summary>
public partial class ColorSlider : System.Windows.Controls.Slider
{
    public ColorSlider()
    {
    }
}
