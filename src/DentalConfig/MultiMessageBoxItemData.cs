using System.Windows.Media;

namespace DentalConfig
{
    using System;

    /// <summary>
    /// Multi message box item data
    /// </summary>
    public class MultiMessageBoxItemData
    {
        #region public properties

        /// <summary>
        /// caption/title to display for this item, see also <see cref="UseIconOnly"/>
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Description or text to display, if available, may be null or empty string
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// view only the icon and the description to choose onto clickable region, good for visual chooser
        /// </summary>
        public System.Windows.Media.ImageSource Icon { get; set; }

        /// <summary>
        /// true if only icon should be displayed, <see cref="Caption"/> will not be applied then
        /// </summary>
        public bool UseIconOnly { get; private set; }

        /// <summary>
        /// true if the user interface should be restricted and not display this kind of button
        /// </summary>
        public bool HiddenFromUser { get; set; }

        /// <summary>
        /// Tag for identification
        /// </summary>
        public object TagForIdentification { get; set; }

        /// <summary>
        /// Is a cancel request
        /// </summary>
        public bool IsCancel { get; set; }

        #endregion

        #region constructor(s)

        public MultiMessageBoxItemData(string caption, string description, ImageSource icon)
        {
            Caption = caption;
            Description = description;
            Icon = icon;
        }

        public MultiMessageBoxItemData(string caption, string description, ImageSource icon, bool HiddenFromUser)
            : this(caption, description, icon)
        {
            this.HiddenFromUser = HiddenFromUser;
        }

        public MultiMessageBoxItemData(ImageSource icon)
        {
            if (icon == null)
            {
                throw new ArgumentNullException("icon", "icon must not be null.");
            }

            this.Icon = icon;
            this.UseIconOnly = true;
        }

        /// <summary>
        /// Convert a key to data
        /// </summary>
        /// <param name="keyword">key like "Key_As_String"</param>
        /// <returns>Multi message box data</returns>
        public static MultiMessageBoxItemData FromKeyword(string keyword)
        {
            if (keyword == null)
            {
                throw new ArgumentNullException("keyword");
            }

            string caption = ConfigBase.Translation[keyword];
            string description = null;
            ConfigBase.Translation.TryTranslate(keyword + ".Description", ref description);

            var icon = ConfigBase.Icon[keyword + ".Icon"];

            return new MultiMessageBoxItemData(caption, description, icon);
        }

        #endregion
    }
}
