/*
 * Property attribute for a given level whose rename string is fixed to DisplayInformation.
 */
using System;

namespace DentalConfig.GenericLibrary
{
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class DisplayInformationAttribute : RenamingAttribute
    {
        public DisplayInformationAttribute(int level)
            : base(level, "DisplayInformation")
        {
        }
    }
}
