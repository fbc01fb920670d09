/*
 * Product image bytes become an image; empty bytes give null.
 */
namespace BeldeZo.Core
{
    public class FirmProductImageConverter : BinaryImageConverter
    {
    }
}
