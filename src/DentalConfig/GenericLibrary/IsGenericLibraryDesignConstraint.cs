using System;

namespace DentalConfig.GenericLibrary
{
    /// <summary>
    /// Marks a property of a library entry as a design constraint: its elements are written with IsDesignConstraint="true".
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IsGenericLibraryDesignConstraint : Attribute
    {
    }
}
