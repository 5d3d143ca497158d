/*
 * Property attribute for a given level with the fixed rename string Keyword and a
 * CanBeDefinedFreely flag, off by default.
 */
using System;

namespace DentalConfig.GenericLibrary
{
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class KeywordAttribute : RenamingAttribute
    {
        public KeywordAttribute(int level, bool canBeDefinedFreely = false)
            : base(level, "Keyword")
        {
            this.CanBeDefinedFreely = canBeDefinedFreely;
        }

        public bool CanBeDefinedFreely { get; private set; }
    }
}
