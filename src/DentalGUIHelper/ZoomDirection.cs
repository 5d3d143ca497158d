namespace DentalGUIHelper
{
    /// <summary>
    /// Specifies zoom direction on occlusion viewer.
    /// </summary>
    public enum ZoomDirection
    {
        /// <summary>
        /// Primary is zoomed into the secondary occlusion shell.
        /// </summary>
        ZoomIn,

        /// <summary>
        /// Primary is zoomed out of the secondary occlusion shell.
        /// </summary>
        ZoomOut
    }
}
