/*
 * Describes one image file format by its bitmap encoder, description and file extension.
 */
using System.Windows.Media.Imaging;

namespace GarteTro.Models
{
    public interface IShareImageFileCreator
    {
        BitmapEncoder GetEncoder();
        string Description { get; }
        string Extension { get; }
    }
}
