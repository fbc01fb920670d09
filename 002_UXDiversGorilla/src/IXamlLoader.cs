using Xamarin.Forms;

namespace UXDivers.Gorilla
{
    /// <summary>
    /// Provides API to load xaml view/page definition to a Xamarin.Forms view.
    /// </summary>
    public interface IXamlLoader
    {
        void LoadFromXaml<TView>(TView view, string xaml) where TView : BindableObject;
    }
}
