/*
 * A list view column that translates its header text and describes how its rows are sorted. When
 * Header is set to a nonempty string that has a known translation, the translated text replaces
 * it. SortableListView reads the sort property name, the default direction and the default sort
 * column flag when it sorts.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DentalConfig;

namespace DentalGUIHelper
{
    public class SortableGridViewColumn : GridViewColumn
    {
        #region constructor, properties 

        public SortableGridViewColumn()
        {
        }

        /// <summary>
        /// Guards against re-entry. Assigning the translated Header raises OnPropertyChanged again,
        /// and without this flag the translated text would itself be looked up.
        /// </summary>
        private bool _TranslateByI18nActiveRightNow;

        #region TranslateByI18n

        private bool _TranslateByI18n = true;

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Applies only when a Header change carries a nonempty string and a translation
            // exists; otherwise the header stays as given. Turning TranslateByI18n off later does
            // not restore a header that is already translated.
            if ((TranslateByI18n) && (!_TranslateByI18nActiveRightNow))
            {
                String propName = "Header";
                if (e.Property.ToString() == propName)
                {
                    var elem = e.NewValue;
                    if ((elem) is string)
                    {
                        String s = elem as String;
                        if ((s != null) && (s != ""))
                        {
                            String tmp = null;
                            if (ConfigBase.Translation.TryTranslate(s, ref tmp))
                            {
                                _TranslateByI18nActiveRightNow = true;
                                this.Header = tmp;
                                _TranslateByI18nActiveRightNow = false;
                            }
                        }
                    }
                }
            }
        }

        public bool TranslateByI18n
        {
            get
            {
                return _TranslateByI18n;
            }
            set
            {
                _TranslateByI18n = value;
            }
        }

        #endregion

        #region ListSortDirectionDefault

        private ListSortDirection _ListSortDirectionDefault;
        /// <summary>
        /// The direction a column starts with when it becomes the sort column or is clicked after
        /// another column.
        /// </summary>
        public ListSortDirection SortDirectionDefault
        {
            get
            {
                return _ListSortDirectionDefault;
            }
            set
            {
                _ListSortDirectionDefault = value;
            }
        }
        #endregion

        #region AllowSorting

        /// <summary>
        /// When false, SortPropertyName returns null and the list view skips this column as the
        /// primary sort.
        /// </summary>
        private bool _AllowSorting = true;

        public bool AllowSorting
        {
            get
            {
                return _AllowSorting;
            }
            set
            {
                _AllowSorting = value;
            }
        }
        #endregion

        #region SortPropertyName

        public static readonly DependencyProperty SortPropertyNameProperty =
            DependencyProperty.Register("SortPropertyName", typeof(string), typeof(SortableGridViewColumn), new UIPropertyMetadata(""));

        public String SortPropertyName
        {
            get
            {
                if (AllowSorting == false)
                    return null;

                String result = (String)GetValue(SortPropertyNameProperty);
                // Falls back to the DisplayMemberBinding path: with no SortPropertyName and a
                // binding to Name, sorting uses Name.
                if ((result == null) || (result == ""))
                {
                    Binding binding = this.DisplayMemberBinding as Binding;
                    if ((binding != null) && (binding.Path != null))
                    {
                        result = binding.Path.Path;
                    }
                }
                return result;
            }
            set
            {
                SetValue(SortPropertyNameProperty, value);
            }
        }

        #endregion

        #region IsDefaultSortColumn

        /// <summary>
        /// SortByDefaultColumn picks the first column that has this flag set.
        /// </summary>
        public static readonly DependencyProperty IsDefaultSortColumnProperty =
            DependencyProperty.Register("IsDefaultSortColumn", typeof(bool), typeof(SortableGridViewColumn), new UIPropertyMetadata(false));

        public bool IsDefaultSortColumn
        {
            get { return (bool)GetValue(IsDefaultSortColumnProperty); }
            set { SetValue(IsDefaultSortColumnProperty, value); }
        }

        #endregion

        #endregion
    }
}
