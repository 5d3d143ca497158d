/*
 * Interface for an overlay window: fit check and closing with a result.
 */
using System.Windows;

namespace DentalConfig.Behavior
{
    public interface IModalOverlayWindow
    {
        bool DoesContentFit(Size availableSize);
        void CloseFromOutsideCodeBehind(object dialogResult);
    }
}
