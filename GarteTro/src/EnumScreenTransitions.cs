using System.Linq;

namespace GarteTro
{
    /// <summary>
    /// Defines types of screen transitions we support.
    /// </summary>
    public enum EnumScreenTransitions
    {
        /// <summary>
        /// No transition occurs
        /// </summary>
        None,
        /// <summary>
        /// The screen slides in from right to left over another screen
        /// </summary>
        SlideIn,
        /// <summary>
        /// The screen slides in from left to right over another screen
        /// </summary>
        SlideInReverse,
        /// <summary>
        /// The screen grows from a small relative size to full screen while being shown, while the previous screen
        /// shrinks away and fades out
        /// </summary>
        ZoomInFadeOut
    }
}
