/*
 * Defines the two rotation directions, Clockwise and CounterClockwise, for BizzySpinner.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace DentalGUIHelper
{
    public enum BizzySpinnerDirection { Clockwise, CounterClockwise }
}
