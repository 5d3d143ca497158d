/*
 * Supplies the resource key of the split button style; each read makes a new key that still
 * compares equal for lookup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using DentalConfig;

namespace DentalGUIHelper
{
    public class SplitButtonResources
    {
        public static ComponentResourceKey VistaSplitButtonStyleKey
        {
            get { return new ComponentResourceKey(typeof(SplitButtonResources), "vistaSplitButtonStyle"); }
        }
    }
}
