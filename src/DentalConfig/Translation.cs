/*
 * Defines a serializable keyword-to-text pair, whose parameterless constructor leaves
 * SourceKeyword null, and an exception carrying a message.
 */
using System;

namespace DentalConfig
{
	[Serializable]
	public class Translation
	{
		public string Keyword;

		public string Text;

		public string SourceKeyword;

		public Translation()
		{
			Keyword = "";
			Text = "";
		}

		public Translation(string key, string trans)
		{
			Keyword = key;
			Text = trans;
		}
	}

	public class UntranslatedStringException : Exception
	{
		public UntranslatedStringException(string s)
			: base(s)
		{
		}
	}
}
