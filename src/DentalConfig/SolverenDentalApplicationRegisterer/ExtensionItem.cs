/*
 * A bindable list entry pairing an extension name with its tick state. Both setters raise
 * PropertyChanged on every assignment, so changes made in code, such as the registry refresh in
 * AppRegistererControl, reach the bound check box.
 */
using System;
using System.ComponentModel;

namespace DentalConfig.SolverenDentalApplicationRegisterer
{
    public class ExtensionItem : INotifyPropertyChanged
    {
        private string name;
        private bool isChecked;

        public string Name
        {
            get { return name; }
            set { name = value; OnPropertyChanged("Name"); }
        }

        public bool IsChecked
        {
            get { return isChecked; }
            set { isChecked = value; OnPropertyChanged("IsChecked"); }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        protected void OnPropertyChanged(String name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
