/*
 * Deep-clone contract; the optional ReflectionCache defaults to null.
 */
namespace DentalConfig.TypeExtensions
{
    public interface ICloneableDeep
    {
        object CloneDeep(ReflectionCache rcache = null);
    }
}
