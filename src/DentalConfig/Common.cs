/*
 * Provides option message boxes, the settings and result types they use, and the country and
 * language lists loaded from an XML culture file. The Show overloads all funnel into the
 * list-based Show. That method logs in auto-run mode and re-dispatches itself onto the UI thread
 * when needed. It then runs the dialog modally and packs its state into a result object. Country
 * and Language compare by short name and derive a translated full name. CultureProvider fills both
 * lists by deserializing a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Xml.Serialization;

namespace DentalConfig
{
    public class MultiMessageBoxWithOptions
    {
        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string description, MultiMessageBoxOptionsSettings<T> optionsSettings, List<string> selections)
        {
            // The cast to List<string> makes this resolve to the list-based overload, with no
            // owner and no boolean selections.
            return Show<T>(description, null, optionsSettings, selections, (List<string>)null);
        }
        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string description, MultiMessageBoxOptionsSettings<T> optionsSettings, params string[] selections)
        {
            // The array argument makes this resolve to the params overload, which strips a
            // trailing null before forwarding.
            return Show<T>(description, null, optionsSettings, null, selections);
        }
        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string description, MultiMessageBoxOptionsSettings<T> optionsSettings, List<string> booleanSelections, params string[] selections)
        {
            return Show<T>(description, null, optionsSettings, booleanSelections, selections);
        }
        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string description, Window owner, MultiMessageBoxOptionsSettings<T> optionsSettings, List<string> booleanSelections, params string[] selections)
        {
            List<string> stringSelections = new List<string>(selections);
            if (stringSelections.Count > 0 && stringSelections[stringSelections.Count - 1] == null)
            {
                // The developer notice appears only when a debugger is attached. The trailing null
                // is removed either way.
                if (System.Diagnostics.Debugger.IsAttached) SolverenMessageBox.Show("Developer, please fix your code (dont add null as last string)");
                // Example: selections "Yes", "No", null become the list ["Yes", "No"], so no null
                // button text reaches the window.
                stringSelections.RemoveAt(stringSelections.Count - 1);
            }

            return Show<T>(description, owner, optionsSettings, stringSelections, booleanSelections);

        }

        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string description, Window owner, MultiMessageBoxOptionsSettings<T> optionsSettings, List<string> selections, List<string> booleanSelection)
        {
            // In auto-run mode the description and one line per selection are logged before the
            // dialog is shown.
            if (ConfigBase.ApplicationSettings.AutoRun)
            {
                StringBuilder sb = new StringBuilder();
                selections.ForEach((s) => sb.AppendLine(s));
                MessageBoxUtils.LogShowMsgBox("MultiMessageBoxWithOptions", true, description, sb.ToString());
            }
            
            // A window may only be created on the dispatcher's thread. From any other thread, this
            // same overload is queued there, the caller blocks until it finishes, and its result
            // is returned.
            if(System.Threading.Thread.CurrentThread != Application.Current.Dispatcher.Thread)
            {
                var task = Application.Current.Dispatcher.BeginInvoke(new Func<string, Window, MultiMessageBoxOptionsSettings<T>, System.Collections.Generic.List<string>, List<string>, MultiMessageBoxWithOptionsResult<T>>(Show<T>),
                     description, owner, optionsSettings, selections, booleanSelection);
                task.Wait();
                return (MultiMessageBoxWithOptionsResult<T>)task.Result;
            }

            // Owner is passed by ref, so the helper can replace it before it is assigned to the
            // dialog.
            SolverenMessageBox.EnsureVisibleOwner(ref owner);

            MultiMessageBoxWithOptionsWindow<T> mmb = new MultiMessageBoxWithOptionsWindow<T>(description, selections, optionsSettings, booleanSelection);
            mmb.Owner = owner;

            // The lock is disposed once ShowDialog returns, so it covers only the time the dialog
            // is modal.
            using (new DentalGUIHelper.HourGlassHolder.TemporaryDisabledLock())
            {
                mmb.ShowDialog();
            }
            // The result is read from the window after it closes: the button id, the single
            // choice, the multiple choices and the check box states.
            return new MultiMessageBoxWithOptionsResult<T>(mmb.Result, mmb.SelectedOption, mmb.SelectedOptions, mmb._selectedBooleans);
        }
    }

    /// <summary>
    /// Holds what the user chose. SelectedBooleans stays null when the caller passes no check box
    /// states.
    /// </summary>
    public class MultiMessageBoxWithOptionsResult<T>
    {
        public int Result { get; set; }
        public T SelectedOption { get; set; }
        public List<T> SelectedOptions { get; set; }
        public List<bool> SelectedBooleans { get; set; }

        public MultiMessageBoxWithOptionsResult(int result, T selectedOption, List<T> selectedOptions, List<bool> selectedBooleans = null)
        {
            this.Result = result;
            this.SelectedOption = selectedOption;
            this.SelectedOptions = selectedOptions;
            this.SelectedBooleans = selectedBooleans;
        }
    }

    /// <summary>
    /// Describes the option list shown in the dialog and which button ids need a selection.
    /// </summary>
    public class MultiMessageBoxOptionsSettings<T>
    {
        public string OptionHeader { get; set; }
        public List<T> Options { get; set; }
        public List<int> MessageBoxButtonIdsRequiringUserSelection { get; set; }
        public System.Windows.DataTemplate ItemPresentationTemplate { get; set; }
        public bool PresentationOnly { get; set; }
        public System.Windows.Controls.ItemsPanelTemplate ItemsPanelTemplate { get; set; }
        public System.Windows.Style ItemContainerStyle { get; set; }

        public T UseAsDefaultValue { get; set; }

        public bool DisableButtonRequiringUserSelectionWhenNoSelection { get; set; }
        public bool AllowMultipleSelection { get; set; }


        public MultiMessageBoxOptionsSettings()
        {

        }

        /// <summary>
        /// The constructors chain. This one uses default(T) as the default value, then the next
        /// passes false for multiple selection. PresentationOnly,
        /// DisableButtonRequiringUserSelectionWhenNoSelection, ItemsPanelTemplate and
        /// ItemContainerStyle are never set here, so they stay false or null unless assigned
        /// afterwards.
        /// </summary>
        public MultiMessageBoxOptionsSettings(string optionHeader, System.Windows.DataTemplate itemPresentationTemplate, List<T> options, List<int> messageBoxButtonIdsRequiringUserSelection)
            : this(optionHeader, itemPresentationTemplate, options, messageBoxButtonIdsRequiringUserSelection, default(T))
        {
        }

        public MultiMessageBoxOptionsSettings(string optionHeader, System.Windows.DataTemplate itemPresentationTemplate, List<T> options, List<int> messageBoxButtonIdsRequiringUserSelection, T valueUseAsDefault)
            : this(optionHeader, itemPresentationTemplate, options, messageBoxButtonIdsRequiringUserSelection, valueUseAsDefault, false)
        {
        }

        public MultiMessageBoxOptionsSettings(string optionHeader, System.Windows.DataTemplate itemPresentationTemplate, List<T> options, List<int> messageBoxButtonIdsRequiringUserSelection, T valueUseAsDefault, bool allowMultipleSelection)
        {
            this.OptionHeader = optionHeader;
            this.ItemPresentationTemplate = itemPresentationTemplate;
            this.Options = options;
            this.MessageBoxButtonIdsRequiringUserSelection = messageBoxButtonIdsRequiringUserSelection;
            this.UseAsDefaultValue = valueUseAsDefault;
            this.AllowMultipleSelection = allowMultipleSelection;
        }
    }

    public class SelectionOption
    {
        public bool IsSelected { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// Adds a typed payload to a selectable entry, so a chosen row can be mapped back to its value.
    /// </summary>
    public class SelectionOptionWithTag<T> : SelectionOption
    {
        public T Tag { get; set; }
    }




    public class Country
    {

        private string _shortName;
        public virtual string ShortName
        {
            get { return _shortName;
            }
            set
            {
                _shortName = value;
            }
        }

        /// <summary>
        /// Derived and read-only, so XmlIgnore keeps it out of the culture XML.
        /// </summary>
        [XmlIgnore]
        public virtual string FullName
        {
            get
            {
                // The short name is the starting value. TryTranslate gets it by ref and may
                // overwrite it. Example: "DE" looks up the key "DE.Country", and if that value is
                // left unchanged, "DE" is returned.
                string l_result = this.ShortName;
                ConfigBase.Translation.TryTranslate(ShortName + ".Country", ref l_result);
                return l_result;
            }
        }

        private Country()
        {
        }

        public Country(string country)
        {
            _shortName = country;
        }

        /// <summary>
        /// Equality is by short name only, through an ordinal string comparison. Two countries
        /// whose short names are both null are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            Country objAsCountry = obj as Country;

            if (objAsCountry == null)
            {
                return false;
            }           

            if(object.ReferenceEquals(this,objAsCountry))
            {
                return true;
            }

            var internalShortName = this._shortName;
            var otherShortName = objAsCountry.ShortName;

            // One side null and the other not is unequal. When both are null, string.Equals below
            // returns true.
            if ((internalShortName == null && otherShortName != null) || (internalShortName != null && otherShortName == null))
            {
                return false;
            }

            return string.Equals(internalShortName, otherShortName);
        }

        public override int GetHashCode()
        {
            // Returns 0 for a null short name, which keeps the hash in line with Equals, where all
            // null-named countries are equal.
            if (ShortName != null) 
                return ShortName.GetHashCode();
            return 0;
        }
    }

    public class Language
    {
        private string _shortName;

        public virtual string ShortName
        {
            get { return _shortName; }
            set
            {
                _shortName = value;
            }
        }

        [XmlIgnore]
        public virtual string FullName
        {
            get
            {
                string l_result = this.ShortName;
                // The same fallback as Country.FullName, but with the ".Language" suffix. Example:
                // "en" looks up "en.Language".
                ConfigBase.Translation.TryTranslate(ShortName + ".Language", ref l_result);
                return l_result;
            }
        }

        private Language()
        {
        }

        public Language(string lang)
        {
            _shortName = lang;
        }

        /// <summary>
        /// Same rules as Country.Equals: compare by short name, and two null short names are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            Language objAsLanguage = obj as Language;

            if (objAsLanguage == null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, objAsLanguage))
            {
                return true;
            }

            var internalShortName = this._shortName;
            var otherShortName = objAsLanguage.ShortName;

            if ((internalShortName == null && otherShortName != null) || (internalShortName != null && otherShortName == null))
            {
                return false;
            }

            return string.Equals(internalShortName, otherShortName);
        }

        public override int GetHashCode()
        {
            if (ShortName != null)
                return ShortName.GetHashCode();
            return 0;
        }
    }

    /// <summary>
    /// A named list type used as the type of CultureProvider.LanguageList.
    /// </summary>
    public class LanguageList:List<Language>
    {
        public LanguageList()
        {
        }
    }

    public class CountryList:List<Country>
    {
        public CountryList()
        {
        }
    }


    /// <summary>
    /// XmlType sets the XML name of this type to "CultureInfo".
    /// </summary>
    [XmlType("CultureInfo")]
    public class CultureProvider
    {
        /// <summary>
        /// Starts as an empty list, so a provider that was never loaded reports no countries rather
        /// than null.
        /// </summary>
        private CountryList _CountryList = new CountryList();

        public CountryList CountryList
        {
            get { return _CountryList; }
            set { _CountryList = value; }
        }
        private LanguageList _LanguageList = new LanguageList();

        public LanguageList LanguageList
        {
            get { return _LanguageList; }
            set { _LanguageList = value; }
        }



        public CultureProvider()
        {
        }

        /// <summary>
        /// A separate instance is deserialized from the file, and its lists then replace this
        /// object's lists. They are the same list references, not copies. Errors from opening or
        /// reading the file propagate to the caller, and in that case the current lists are left
        /// unchanged.
        /// </summary>
        public void Load(string cultureFile)
        {
            XmlSerializer l_XmlSerializer = ConfigBase.GetXmlSerializer(typeof(CultureProvider));
            CultureProvider l_CultureProvider;
            using (FileStream l_Stream = File.OpenRead(cultureFile))
            {
                l_CultureProvider = (CultureProvider)l_XmlSerializer.Deserialize(l_Stream);
            }
            this.CountryList = l_CultureProvider.CountryList;
            this.LanguageList = l_CultureProvider.LanguageList;
        }
    }


}
