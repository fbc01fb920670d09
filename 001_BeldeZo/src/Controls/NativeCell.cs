/*
 * Defines a list cell that only carries three string values, Name, Category and ImageFilename, as
 * bindable properties; it declares no View of its own.
 */
using Xamarin.Forms;

namespace BeldeZo.Controls
{
    public class NativeCell : ViewCell
    {
        /// <summary>
        /// Each property defaults to an empty string and binds one way, from the source into the
        /// cell. nameof keeps the registered name in step with the wrapper property.
        /// </summary>
        public static readonly BindableProperty NameProperty = BindableProperty.Create(nameof(Name), typeof(string), typeof(NativeCell), "", BindingMode.OneWay);
        public static readonly BindableProperty CategoryProperty = BindableProperty.Create(nameof(Category), typeof(string), typeof(NativeCell), "", BindingMode.OneWay);
        public static readonly BindableProperty ImageFilenameProperty = BindableProperty.Create(nameof(ImageFilename), typeof(string), typeof(NativeCell), "", BindingMode.OneWay);

        /// <summary>
        /// The wrapper reads and writes through GetValue and SetValue, so bindings and code share
        /// one stored value.
        /// </summary>
        public string Name
        {
            get
            {
                return (string)GetValue(NameProperty);
            }
            set
            {
                SetValue(NameProperty, value);
            }
        }

        public string Category
        {
            get
            {
                return (string)GetValue(CategoryProperty);
            }
            set
            {
                SetValue(CategoryProperty, value);
            }
        }

        public string ImageFilename
        {
            get
            {
                return (string)GetValue(ImageFilenameProperty);
            }
            set
            {
                SetValue(ImageFilenameProperty, value);
            }
        }
    }
}
