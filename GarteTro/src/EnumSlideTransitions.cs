using System.Linq;

namespace GarteTro
{
    /// <summary>
    /// Defines how the panes can respond with sliding transition animations.
    /// </summary>
    public enum EnumSlideTransitions
    {
        /// <summary>
        /// Slide new pane in from right to left on top of the old pane
        /// </summary>
        SlideInFromRight,
        /// <summary>
        /// Slide entire old pane out from right to left uncovering entire new pane
        /// </summary>
        SlideOutToLeft,
        /// <summary>
        /// Slide new pane in from left to right on top of the old pane
        /// </summary>
        SlideInFromLeft,
        /// <summary>
        /// Slide entire old pane out from left to right uncovering entire new pane
        /// </summary>
        SlideOutToRight
    }
}
