/*
 * Fills one dialog button from its item data, given either directly or built from a keyword
 * through MultiMessageBoxItemData.FromKeyword.
 */
using System.Windows;
using System.Windows.Controls;

namespace DentalConfig
{
    /// <summary>
    /// One large button of a MultiMessageBoxWindow: icon, caption and optional description.
    /// </summary>
    public partial class MultiMessageBoxItem : UserControl
    {
        public MultiMessageBoxItem(string keyword)
            : this(MultiMessageBoxItemData.FromKeyword(keyword))
        {
        }

        public MultiMessageBoxItem(MultiMessageBoxItemData data)
        {
            InitializeComponent();
            // Depends on the XAML layout: the button's content must be a DockPanel whose first
            // child is the Image, or these casts throw.
            Image image = (Image)((DockPanel)Button.Content).Children[0];
            image.Source = data.Icon;
            image.Visibility = data.Icon == null ? Visibility.Collapsed : Visibility.Visible;
            labelContent.Text = data.Caption;
            labelDescription.Text = data.Description;
            labelDescription.Visibility = string.IsNullOrEmpty(data.Description) ? Visibility.Collapsed : Visibility.Visible;
            Button.IsCancel = data.IsCancel;
            // The tag stores the item's identification value on the button itself.
            Button.Tag = data.TagForIdentification;
        }
    }
}
