/*
 * Toggle button that, on Loaded, fills an empty Text from the translation of KeywordText and a
 * null Content with an image of the KeywordIcon entry. Keyword falls back to the element's Name,
 * and the ".Icon" and ".Text" keys are derived from it unless set explicitly. Changing KeywordIcon
 * after content exists swaps the image immediately.
 */
using DentalConfig;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace DentalGUIHelper
{
	public class ImageAndTextToggleButton : ContentAndTextToggleButton
	{
		private string _keyword;

		private string _keywordIcon;

		private string _keywordText;

		public string Keyword
		{
			get
			{
				if (!string.IsNullOrEmpty(_keyword))
				{
					return _keyword;
				}
				return base.Name;
			}
			set
			{
				_keyword = value;
			}
		}

		public string KeywordIcon
		{
			get
			{
				if (!string.IsNullOrEmpty(_keywordIcon))
				{
					return _keywordIcon;
				}
				if (string.IsNullOrEmpty(Keyword))
				{
					return null;
				}
				return Keyword + ".Icon";
			}
			set
			{
				// The image is replaced only when content already exists; before that, OnLoaded
				// picks up the new key.
				if (!(_keywordIcon == value))
				{
					_keywordIcon = value;
					if (base.Content != null)
					{
						base.Content = new Image
						{
							Source = (ImageSource)ConfigBase.Icon[KeywordIcon]
						};
					}
				}
			}
		}

		public string KeywordText
		{
			get
			{
				if (!string.IsNullOrEmpty(_keywordText))
				{
					return _keywordText;
				}
				if (string.IsNullOrEmpty(Keyword))
				{
					return null;
				}
				return Keyword + ".Text";
			}
			set
			{
				_keywordText = value;
			}
		}

		public ImageAndTextToggleButton()
		{
			Loaded += OnLoaded;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			if (string.IsNullOrEmpty(base.Text))
			{
				base.Text = ConfigBase.Translation[KeywordText];
			}
			if (base.Content == null)
			{
				Image content = new Image
				{
					Source = (ImageSource)ConfigBase.Icon[KeywordIcon]
				};
				base.Content = content;
				// Looks up a visual child named "rectangle" after the content is set.
				UIElement rectangle = VisualTreeConfigurator.FindVisualChildByName<UIElement>(this, "rectangle");
				if (rectangle != null)
				{
					// Clearing OpacityMask and then assigning the same brush back raises two
					// property changes, so the element re-applies its mask after the new content.
					Brush opacityMask = rectangle.OpacityMask;
					rectangle.OpacityMask = null;
					rectangle.OpacityMask = opacityMask;
				}
			}
		}
	}
}
