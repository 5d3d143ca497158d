/*
 * Tree node for choosing files, and also the collection of its own child nodes. Setting IsChecked
 * pushes a definite value down to children. Checking a non-mandatory node forces and locks its
 * mandatory siblings, and with ForceSynchronizeItemSelectionChildren on the parent, all siblings
 * take the same value. The parent then recomputes its state from its children, which bubbles
 * upward. Changes on a file node are mirrored onto its FileEntry.
 */
using DentalConfig;
using DentalConfig.FileFilters;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace DentalGUIHelper
{
    public class FileFilterModel : ObservableCollection<FileFilterModel>, INotifyPropertyChanged
    {
        /// <summary>
        /// Tri-state: true, false, or null when children disagree.
        /// </summary>
        private bool? _isChecked = false;
        private FileFilterModel _parent;
        private FileEntry _part;
        private bool _isRequiredMissing;

        private bool _isEnabled = true;

        public FileFilterModel Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        public string Name { get; set; }

        public string Id { get; private set; }

        public bool IsMandatory { get; set; }

        public bool ForceSynchronizeItemSelectionChildren { get; set; }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }

            set
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// Marks a container node. When empty it is not a leaf, and propagation skips it.
        /// </summary>
        public bool ShouldHaveChilden { get; set; }

        public bool IsLeaf
        {
            get
            {
                return this.Count == 0 && !ShouldHaveChilden;
            }
        }

        /// <summary>
        /// Returns the node itself, so a binding to Children sees this collection. Collection
        /// changes raise a Children notification.
        /// </summary>
        public FileFilterModel Children { get { return this; } }
        public FileEntry Part
        {
            get { return _part; }
            set
            {
                _part = value;
                OnPropertyChanged("Part");
            }
        }

        public bool IsRequiredMissing
        {
            get
            {
                return _isRequiredMissing;
            }
            set
            {
                _isRequiredMissing = value;
                OnPropertyChanged("IsRequiredMissing");
            }
        }

        protected override void InsertItem(int index, FileFilterModel item)
        {
            // Add and Insert both run through InsertItem, so every child gets Parent, which upward
            // propagation needs.
            item.Parent = this;
            base.InsertItem(index, item);
        }

        public bool DoNotUseChildrenElementsForSelectedFilesGeneration { get; internal set; }

        public IFilterCustomFunctionHandler CustomFunctionHandler{ get; internal set; }

        public FileFilterModel()
        {
            PropertyChanged += ViewerObjectModel_PropertyChanged;
            CollectionChanged += ViewerObjectModel_CollectionChanged;
        }

        void ViewerObjectModel_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("Children");
        }

        public FileFilterModel(string s)
            : this()
        {
            Id = s;
            Name = ConfigBase.Translation[s];
        }

        /// <summary>
        /// The node's own check state starts false and is not taken from p.IsChecked.
        /// </summary>
        public FileFilterModel(FileEntry p)
            : this()
        {
            Id = Name = GetTreeviewNameForObject(p);
            IsMandatory = p.IsRequired;
            Part = p;
        }

        private string GetTreeviewNameForObject(FileEntry p)
        {
            return p.Name;
        }

        /// <summary>
        /// Mirrors only a definite IsChecked onto Part; a mixed null state leaves Part untouched.
        /// </summary>
        private void ViewerObjectModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsChecked")
            {
                if (Part != null && IsChecked != null)
                {
                    if (IsChecked != Part.IsChecked)
                    {
                        Part.IsChecked = IsChecked.Value;
                    }
                }
            }
        }

        public bool? IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                SetIsChecked(value, true, true);
            }
        }

        private void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            // This equality check stops the recursion between children, siblings and
            // VerifyCheckState once values settle.
            if (value == _isChecked)
                return;

            _isChecked = value;

            // A null state from VerifyCheckState is never pushed down to children.
            if (updateChildren && _isChecked.HasValue)
                foreach (var child in this)
                {
                    if (!child.ShouldHaveChilden || child.Count > 0)
                    {
                        child.SetIsChecked(_isChecked, true, false);
                    }
                    // Checked parent: a leaf child becomes disabled, and a populated non-mandatory
                    // container stays enabled. Unchecked parent: every child except an empty
                    // container becomes enabled.
                    if(_isChecked.Value)
                        child.IsEnabled = !child.IsMandatory && (child.ShouldHaveChilden && child.Count > 0);
                    else
                        child.IsEnabled = !child.ShouldHaveChilden || child.Count > 0;
                }

            if (updateParent && Parent != null)
            {
                List<FileFilterModel> siblings = Parent.Children.Where(e => e != this).ToList();    // exclude self from sibling list
                var siblingsMandatory = siblings.Where(e => e.IsMandatory).ToList();
                // Only a non-mandatory node drives its mandatory siblings, and a mandatory node
                // never does.
                if (!IsMandatory)
                {
                    if (value.GetValueOrDefault()) // to be set true, disable siblings
                    {
                        // Mandatory siblings are checked without updating the parent, so the
                        // parent is recomputed only once, at the end.
                        foreach (var child in siblingsMandatory)
                        {
                            child.IsEnabled = false;
                            if (!child.ShouldHaveChilden || child.Count > 0)
                            {
                                //ensure mandatory sibling is set to true
                                child.SetIsChecked(true, true, false);
                            }
                        }
                    }
                    else
                    {
                        // Mandatory siblings unlock only when no other non-mandatory sibling stays
                        // checked.
                        if (!siblings.Any(e => !e.IsMandatory && (e.IsChecked.GetValueOrDefault()))) // if not contains other element which is checked, enable mandatory siblings again
                        {
                            foreach (var child in siblingsMandatory)
                            {
                                if (!child.ShouldHaveChilden || child.Count > 0)
                                {
                                    child.IsEnabled = true;
                                }
                            }
                        }
                    }
                }
                    

                // Siblings copy this value, including null, without their children being updated,
                // and this node and its siblings all become disabled.
                if (Parent.ForceSynchronizeItemSelectionChildren)
                {
                    this.IsEnabled = false;

                    foreach(var sibling in siblings)
                    {
                        sibling.IsEnabled = false;
                        if (!sibling.ShouldHaveChilden || sibling.Count > 0)
                        {
                            sibling.SetIsChecked(value, false, false);
                        }   
                    }
                }

                // Recomputes the parent from its children, which recurses further up.
                Parent.VerifyCheckState();
            }

            OnPropertyChanged("IsChecked");
        }

        public void VerifyCheckState()
        {
            // An empty container reads false. With children [true,true] the result is true; with
            // [true,false,true] it is null.
            bool? state = (ShouldHaveChilden && Count == 0) ? false : (bool?)null;
            for (int i = 0; i < Count; ++i)
            {
                bool? current = this[i].IsChecked;
                if (i == 0)
                {
                    state = current;
                }
                else if (state != current)
                {
                    state = null;
                    break;
                }
            }

            // A fully checked node with IsRequiredMissing still shows null rather than true.
            if(state.GetValueOrDefault() && IsRequiredMissing)
            {
                state = null;
            }

            // Updating children is skipped so that a recomputed state never overwrites the
            // children it came from.
            SetIsChecked(state, false, true);
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raises this class's own PropertyChanged event, which the constructor's handler also
        /// receives, so IsChecked changes reach Part.
        /// </summary>
        private void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
