/*
 * News thumbnail bytes become an image; empty bytes give news_icon.png.
 */
using Xamarin.Forms;

namespace BeldeZo.Core
{
    public class ThumbnailImageConverter : BinaryImageConverter
    {
        protected override ImageSource Placeholder { get { return "news_icon.png"; } }
    }
}
