/*
 * Button that fills its text, description and icon from the translation and icon tables, using
 * keys derived from Keyword. Loading happens once and lazily: Loaded, becoming visible, Measure
 * and Arrange each try it. Nothing loads until m_Loaded is set, and
 * _LoadImageAndTextFromKeywordsDone stops repeats. With LoadImageAndTextDeferred on, each attempt
 * also requires the button and its visual parent to be visible, so hidden buttons skip the table
 * lookups until they appear.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DentalConfig;

namespace DentalGUIHelper
{
	public class ImageAndTextButton : ContentAndTextButton
	{
		/// <summary>
		/// NaN, the default, means no override; OverrideIconSize treats it as unset.
		/// </summary>
		public static readonly DependencyProperty OverrideIconWidthProperty = DependencyProperty.Register("OverrideIconWidth", typeof(double), typeof(ImageAndTextButton), new PropertyMetadata(double.NaN));

		public static readonly DependencyProperty OverrideIconHeightProperty = DependencyProperty.Register("OverrideIconHeight", typeof(double), typeof(ImageAndTextButton), new PropertyMetadata(double.NaN));

		private string _keyword;

		private string _keywordIcon;

		private string _keywordText;

		private string _keywordDescription;

		private bool m_Loaded;

		private bool _LoadImageAndTextDeferred;

		private bool _LoadImageAndTextFromKeywordsDone;

		[TypeConverter(typeof(LengthConverter))]
		public double OverrideIconWidth
		{
			get
			{
				return (double)GetValue(OverrideIconWidthProperty);
			}
			set
			{
				SetValue(OverrideIconWidthProperty, value);
			}
		}

		[TypeConverter(typeof(LengthConverter))]
		public double OverrideIconHeight
		{
			get
			{
				return (double)GetValue(OverrideIconHeightProperty);
			}
			set
			{
				SetValue(OverrideIconHeightProperty, value);
			}
		}

		public string Keyword
		{
			get
			{
				// An empty keyword falls back to the element's Name.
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

		/// <summary>
		/// Example: Keyword "Save" gives "Save.Icon"; the result is null when there is neither an
		/// explicit key nor a keyword.
		/// </summary>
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

		public string KeywordDescription
		{
			get
			{
				if (!string.IsNullOrEmpty(_keywordDescription))
				{
					return _keywordDescription;
				}
				if (string.IsNullOrEmpty(Keyword))
				{
					return null;
				}
				return Keyword + ".Description";
			}
			set
			{
				_keywordDescription = value;
			}
		}

		/// <summary>
		/// Has a value only when both dimensions are set and positive; for example, width 32 with
		/// height 0 yields null. Setting null resets both to NaN.
		/// </summary>
		public Size? OverrideIconSize
		{
			get
			{
				if (!double.IsNaN(OverrideIconHeight) && !double.IsNaN(OverrideIconWidth) && OverrideIconWidth > 0.0 && OverrideIconHeight > 0.0)
				{
					return new Size(OverrideIconWidth, OverrideIconHeight);
				}
				return null;
			}
			set
			{
				if (!value.HasValue)
				{
					OverrideIconWidth = double.NaN;
					OverrideIconHeight = double.NaN;
				}
				else
				{
					OverrideIconWidth = value.Value.Width;
					OverrideIconHeight = value.Value.Height;
				}
			}
		}

		public bool LoadImageAndTextDeferred
		{
			get
			{
				return _LoadImageAndTextDeferred;
			}
			set
			{
				// Turning deferral off after load, while nothing has been loaded yet, loads at
				// once without the visibility checks.
				if (_LoadImageAndTextDeferred != value)
				{
					_LoadImageAndTextDeferred = value;
					if (!_LoadImageAndTextFromKeywordsDone && !_LoadImageAndTextDeferred && m_Loaded)
					{
						LoadImageAndTextFromKeywords(onlyIfReallyVisible: false);
					}
				}
			}
		}

		public ImageAndTextButton()
		{
			Loaded += OnLoaded;
			IsVisibleChanged += ImageAndTextButton_IsVisibleChanged;
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			// Before Loaded this call returns immediately, because m_Loaded is still false.
			if (!_LoadImageAndTextFromKeywordsDone)
			{
				LoadImageAndTextFromKeywords(LoadImageAndTextDeferred);
			}
			return base.MeasureOverride(availableSize);
		}

		protected override Size ArrangeOverride(Size availableSize)
		{
			if (!_LoadImageAndTextFromKeywordsDone)
			{
				LoadImageAndTextFromKeywords(LoadImageAndTextDeferred);
			}
			return base.ArrangeOverride(availableSize);
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Must be set before the load call, which otherwise returns immediately.
			m_Loaded = true;
			if (!_LoadImageAndTextFromKeywordsDone)
			{
				LoadImageAndTextFromKeywords(LoadImageAndTextDeferred);
			}
		}

		private void ImageAndTextButton_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Retries a load that an earlier attempt skipped because the button was not visible.
			if (!_LoadImageAndTextFromKeywordsDone && e.NewValue.Equals(true))
			{
				LoadImageAndTextFromKeywords(LoadImageAndTextDeferred);
			}
		}

		public void LoadImageAndTextFromKeywords(bool onlyIfReallyVisible)
		{
			LoadImageAndTextFromKeywords(onlyIfReallyVisible, forceReloadContent: false);
		}

		/// <summary>
		/// The visibility checks return without marking the load done, so a later trigger retries.
		/// The done flag is set before any work, so calls arriving during or after loading skip it.
		/// Text and Content are filled only when empty, unless forceReloadContent is true.
		/// Description is set only when its translation succeeds, and a missing icon hides the
		/// content area.
		/// </summary>
		public void LoadImageAndTextFromKeywords(bool onlyIfReallyVisible, bool forceReloadContent)
		{
			if (!m_Loaded)
			{
				return;
			}
			if (onlyIfReallyVisible)
			{
				if (base.Visibility == Visibility.Collapsed)
				{
					return;
				}
				if (!base.IsVisible)
				{
					return;
				}
				FrameworkElement frameworkElement = VisualTreeHelper.GetParent(this) as FrameworkElement;
				if (frameworkElement == null)
				{
					return;
				}
				if (!frameworkElement.IsVisible || frameworkElement.Visibility == Visibility.Collapsed)
				{
					return;
				}
			}
			bool flag = _LoadImageAndTextFromKeywordsDone;
			_LoadImageAndTextFromKeywordsDone = true;
			if (string.IsNullOrEmpty(base.Text) || forceReloadContent)
			{
				base.Text = ConfigBase.Translation[KeywordText];
			}
			if (string.IsNullOrEmpty(base.Description) || forceReloadContent)
			{
				if (!string.IsNullOrEmpty(KeywordDescription))
				{
					string value = "";
					if (ConfigBase.Translation.TryTranslate(KeywordDescription, ref value))
					{
						base.Description = value;
					}
				}
			}
			if (base.Content == null || forceReloadContent)
			{
				// Example: KeywordIcon "Save.Icon" with a 32x32 override looks up
				// "Save.Icon_32x32"; the sizes are doubles formatted with the current culture.
				ImageSource imageSource = (OverrideIconSize.HasValue ? ConfigBase.Icon[KeywordIcon + "_" + OverrideIconSize.Value.Width + "x" + OverrideIconSize.Value.Height] : ((ImageSource)ConfigBase.Icon[KeywordIcon]));
				if (imageSource != null)
				{
					Image content = new Image
					{
						Source = imageSource
					};
					base.Content = content;
				}
				else
				{
					base.ShowContent = false;
				}
			}
			// The previous flag value makes the layout and render invalidation happen only on the
			// first load, not on a forced reload.
			if (!flag)
			{
				InvalidateMeasure();
				InvalidateVisual();
				InvalidateArrange();
			}
		}
	}
}
