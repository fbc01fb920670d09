/*
 * Displays one News item whose banner image binds through the view's own News property, converted
 * by FirmLogoConverter, and can jump its scroll area back to the top.
 */
using BeldeZo.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldeZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsView : ContentView
    {
        private News news;
        public News News
        {
            set
            {
                news = value;
                // The path News.Image resolves against this view, since the view is its own
                // binding context.
                BannerImage.SetBinding(Image.SourceProperty, "News.Image", BindingMode.OneWay, new Core.FirmLogoConverter());

                // Without this notification, the binding would not re-read News.Image after the
                // field changes.
                OnPropertyChanged("News");
            }
            get
            {
                return news;
            }
        }

        public NewsView()
        {
            BindingContext = this;
            InitializeComponent();
        }

        public void ResetScroll()
        {
            scroll.ScrollToAsync(0, 0, false);
        }
    }
}
