/*
 * Radio button that, on each Loaded, fills an empty Text from the translation of KeywordText and a
 * null Content with an image of the KeywordIcon entry. Keyword falls back to the element's Name,
 * and the ".Icon" and ".Text" keys are derived from it unless set explicitly. Values already
 * present are never overwritten, so reloading keeps them.
 */
using DentalConfig;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DentalGUIHelper
{
	public class ImageAndTextRadioButton : ContentAndTextRadioButton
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
				_keywordIcon = value;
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

		public ImageAndTextRadioButton()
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
			}
		}
	}
}
