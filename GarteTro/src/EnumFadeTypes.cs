using System.Linq;

namespace GarteTro
{
    /// <summary>
    /// Defines which way to fade.  In a "FadeIn" the opacity changes from zero to one.  In a "FadeOut" the opacity 
    /// changes from one to zero.
    /// </summary>
    public enum EnumFadeTypes
    {
        /// <summary>
        /// Fade in start with invisible and get more visible
        /// </summary>
        FadeIn,
        /// <summary>
        /// Fade out, start visible and get invisible
        /// </summary>
        FadeOut
    }
}
