/*
 * A serializable tree node that raises change notifications for its selection and expansion state,
 * so bound tree views follow. Nodes start expanded, and the level is read-only from outside, set
 * only by derived types. The handler list is excluded from serialization, so deserialized copies
 * start with no listeners.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DentalConfig.GenericLibrary
{
    [Serializable]
    public class GenericTreeviewItem : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private bool _IsSelected;

        protected int _Level;

        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                // Notifies even when the value is unchanged.
                _IsSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        private bool _IsExpanded = true;
        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set
            {
                _IsExpanded = value;
                RaisePropertyChanged("IsExpanded");
            }
        }

        public int Level
        {
            get { return _Level; }
        }

        protected void RaisePropertyChanged([CallerMemberName] String pname = null)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(pname));
        }

        /// <summary>
        /// This class declares no DisplayInformation property itself, so only bindings to that name
        /// on a derived type re-read it.
        /// </summary>
        public void RaiseDisplayInformationUpdate()
        {
            RaisePropertyChanged("DisplayInformation");
        }
    }
}
