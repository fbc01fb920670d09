/*
 * Firm logo bytes become an image; empty bytes give company_icon.png.
 */
using Xamarin.Forms;

namespace BeldeZo.Core
{
    public class FirmLogoConverter : BinaryImageConverter
    {
        protected override ImageSource Placeholder { get { return "company_icon.png"; } }
    }
}
