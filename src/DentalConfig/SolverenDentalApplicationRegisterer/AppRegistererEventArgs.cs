/*
 * Reports which button ended an AppRegistererControl action and, for Apply, whether registration
 * succeeded; Cancel always reports false.
 */
using System;

namespace DentalConfig.SolverenDentalApplicationRegisterer
{
    public class AppRegistererEventArgs : EventArgs
    {
        public AppRegistererButtons ClickedButton { get; set; }
        public bool ChangesApplied { get; set; }
        public AppRegistererEventArgs(AppRegistererButtons clickedButton, bool changesApplied)
        {
            ClickedButton = clickedButton;
            ChangesApplied = changesApplied;
        }
    }
}
