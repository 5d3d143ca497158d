/*
 * Carries an old selection, a new selection and a cancel flag for an event.
 * KeywordAndDisplayInformation pairs a keyword with display text. When the keyword is null, the
 * display text serves as the keyword. Equality, hashing, == and != compare only this effective
 * keyword, so entries with different display text but the same keyword are equal.
 */
using System;

namespace DentalConfig.GenericLibrary
{
    public class IFilteredLibraryEventArgs : EventArgs
    {
        public KeywordAndDisplayInformation?[] OldSelection { get; set; }
        public KeywordAndDisplayInformation?[] NewSelection { get; set; }
        public bool Canceled { get; set; }
    }

    public struct KeywordAndDisplayInformation
    {
        private string _Keyword;

        public string Keyword
        {
            get
            {
                // A default value, or one built with a null keyword, falls back to the display
                // text: (null, "Crown") has keyword "Crown" and equals ("Crown", "other").
                if (_Keyword == null)
                {
                    return DisplayInformation;
                }
                return _Keyword;
            }
        }
        public string DisplayInformation;

        public KeywordAndDisplayInformation(string keyword,
            string displayinformation)
        {
            _Keyword = keyword;
            DisplayInformation = displayinformation;
        }

        public override string ToString()
        {
            return DisplayInformation;
        }

        public override bool Equals(object obj)
        {
            // A null, including a boxed empty nullable of this struct, or a value of another type
            // compares unequal.
            if (obj == null || ! (obj is KeywordAndDisplayInformation))
            {
                return false;
            }

            KeywordAndDisplayInformation instance = (KeywordAndDisplayInformation)obj;

            // Return true if the fields match:
            return Keyword == instance.Keyword;
        }

        public override int GetHashCode()
        {
            return Keyword == null ? 0 : Keyword.GetHashCode();
        }

        public static bool operator ==(KeywordAndDisplayInformation k1,
            KeywordAndDisplayInformation k2)
        {
            return k1.Equals(k2);
        }

        // This means NOT equal
        public static bool operator !=(KeywordAndDisplayInformation k1,
            KeywordAndDisplayInformation k2)
        {
            return !k1.Equals(k2);
        }
    }
}
