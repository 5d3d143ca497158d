namespace DentalConfig.GenericLibrary
{
    /// <summary>
    /// Marker: the members of an object of this type are walked when signature values, file-signature names and viewer names are collected.
    /// </summary>
    public interface IEvaluateClassMembersByGenericInfoSignature
    {
    }
}
