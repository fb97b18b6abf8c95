using System.Windows.Media.Imaging;

namespace GarteTro
{
    /// <summary>
    /// Implemented by views whose current appearance can be captured and shared as an image.
    /// </summary>
    public interface IShareable
    {
        /// <summary>
        /// Builds a snapshot of the app as it appears currently.
        /// </summary>
        BitmapSource TakeSnapshot();
    }
}
