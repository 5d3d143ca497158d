/*
 * Three modes with implicit values from zero: Split, then Dropdown, then Button.
 */
namespace DentalGUIHelper
{
    public enum SplitButtonMode
    {
        Split,
        Dropdown,
        Button
    }
}
