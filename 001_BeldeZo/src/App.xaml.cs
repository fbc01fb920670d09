/*
 * Sets up the app's root page when the application object is constructed.
 */
using BeldeZo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldeZo
{
    public partial class App : Application
    {
        public MainPage MainRootPage { get; protected set; }

        public App ()
        {
            InitializeComponent();
            
            MainRootPage = new MainPage();
            // The same MainPage instance is kept in MainRootPage and wrapped in navigation, so
            // both refer to one page.
            MainPage = new NavigationPage(MainRootPage);
        }

        protected override void OnStart ()
        {
        }

        protected override void OnSleep ()
        {
        }

        protected override void OnResume ()
        {
        }
    }
}
