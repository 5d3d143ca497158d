/*
 * A labelled text box that raises TextPickerValueChanged from its TextChanged handler whenever the
 * box's text differs from the last value assigned through Value or reported by the event. Assigning
 * Value sets both the box and that baseline, so code that fills the field does not itself count as
 * an edit.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DentalGUIHelper
{
    /// <summary>
    /// Interaction logic for TextPicker.xaml
    /// </summary>
    public partial class TextPicker : UserControl
    {
        // Class definition
        #region Events

        /// <summary>
        /// This event is called if the value in the node changed.
        /// </summary>
        public event TextPickerValueChangedHandler TextPickerValueChanged;

        #endregion

        // Properties
        /// <summary>
        /// Sets or gets the Label description
        /// </summary>
        public String Description
        {
            get
            {
                // Appending an empty string turns null label content into "" and any other content
                // into its ToString text.
                return lDescription.Content + "";
            }
            set
            {
                lDescription.Content = value;
            }
        }

        /// <summary>
        /// Sets or gets the textbox value
        /// </summary>
        public String Value
        {
            get
            {
                return tbContent.Text;
            }
            set
            {
                // Stores the baseline that the TextChanged handler compares against, first, so
                // setting the value from code is not reported as an edit.
                _oldContent = value;
                tbContent.Text = value;
            }
        }

        // Variables
        private String _oldContent = "";


        // Constructor
        /// <summary>
        /// Creates a new instance of the TextPicker class.
        /// </summary>
        public TextPicker()
        {
            // initialize the xaml stuff
            InitializeComponent();

            // Add the event
            tbContent.TextChanged += tbContent_TextChanged;
        }

        // Methods and functions
        #region Events functions

        void tbContent_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Raised after every edit (typing, deleting, pasting), with the new text in the box,
            // which then becomes the baseline for the next edit.
            if (_oldContent != tbContent.Text)
            {
                OnTextPickerValueChanged();
                _oldContent = tbContent.Text;
            }
        }

        #region On functions

        protected void OnTextPickerValueChanged()
        {
            // The event is null when nobody has subscribed, so raising it without this check would
            // throw.
            if (TextPickerValueChanged != null)
            {
                TextPickerValueChanged(this);
            }
        }

        #endregion // end On functions

        #endregion // end events functions
    }
}
