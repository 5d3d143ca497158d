namespace DentalGUIHelper
{
    /// <summary>
    /// Interface for ModelView-representations of structures that contain checkbox information.
    /// </summary>
    public interface IFile
    {
        string Name { get; }
        bool IsChecked { get; set; }
    }
}
