/*
 * Modal page that shows one Firm in a FirmView, with Firm passed straight through to the view;
 * back closes the page at once unless it is busy.
 */
using BeldeZo.Data;
using BeldeZo.Views;
using Xamarin.Forms;

namespace BeldeZo.Pages
{
    class FirmDetailPage : BasePage
    {
        FirmView View;

        public Firm Firm
        {
            get
            {
                return View.Firm;
            }
            set
            {
                View.Firm = value;
            }
        }

        public FirmDetailPage()
        {
            BindingContext = this;
            PageIcon.Source = "company_icon.png";
            PageTitle.Text = "Firmalar";
            View = new FirmView();
            MainStack.Children.Add(View);
        }

        /// <summary>
        /// Replaces the base logic completely, so NavigationDepth is never used here.
        /// </summary>
        protected override void OnBackRequested()
        {
            if (IsBusy)
            {
                return;
            }
            Navigation.PopModalAsync();
        }
    }
}
