namespace GarteTro
{
    /// <summary>
    /// Defines two types of zooming.
    /// </summary>
    public enum EnumZoomDirections
    {
        /// <summary>
        /// The item increases in size
        /// </summary>
        ZoomIn,
        /// <summary>
        /// The item decreases in size
        /// </summary>
        ZoomOut
    }
}
