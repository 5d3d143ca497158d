namespace DentalGUIHelper
{
    /// <summary>
    /// Gets invoked when the SelectedFilesCount in our library changes.
    /// </summary>
    /// <param name="newCount"></param>
    public delegate void SelectedFileFilterCountChangedHandler(int newCount);
}
