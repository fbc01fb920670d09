/*
 * Runs the home screen: it fills two layouts with views, opens a new modal page for each menu
 * button, and hides the main grid until ShowMainGrid shows it again.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldeZo
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Holds only the latest page opened; each OpenPage call replaces it.
        /// </summary>
        private ContentPage CurrentPage;
        public MainPage()
        {
            InitializeComponent();

            PrompterLayout.Children.Add(new Views.PrompterView());
            CarouselLayout.Children.Add(new Views.CarouselView());
        }

        /// <summary>
        /// Undoes the hiding done by OpenPage; this class never calls it itself.
        /// </summary>
        public void ShowMainGrid() { MainGrid.IsVisible = true; }

        void OnTexts(object sender, EventArgs args)
        {
            OpenPage<Pages.CorporatePage>();
        }
        void OnNews(object sender, EventArgs args) {
            OpenPage<Pages.NewsPage>();
        }
        void OnUnits(object sender, EventArgs args) {
            OpenPage<Pages.UnitPage>();
        }
        void OnFacilities(object sender, EventArgs args) {
            OpenPage<Pages.FacilityPage>();
        }
        void OnCompanies(object sender, EventArgs args) {
            OpenPage<Pages.FirmPage>();
        }
        void OnContact(object sender, EventArgs args) {
            OpenPage<Pages.ContactPage>();
        }

        void OnHeadline(object sender, EventArgs args)
        {
        }

        void OnFacebook(object sender, EventArgs args)
        {
            Device.OpenUri(new Uri("https://www.facebook.com/"));
        }
        void OnTwitter(object sender, EventArgs args)
        {
            Device.OpenUri(new Uri("https://www.twitter.com/"));
        }

        /// <summary>
        /// The new() constraint makes each button open a fresh instance, so no page state carries
        /// over between visits.
        /// </summary>
        void OpenPage<T>() where T : ContentPage, new()
        {
            CurrentPage = new T();

            // The push is not awaited, so the grid is hidden as soon as the push starts.
            Navigation.PushModalAsync(CurrentPage);
            MainGrid.IsVisible = false;
        }
    }
}
