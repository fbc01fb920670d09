/*
 * Lists facilities and, on a tap, shows one of them in a detail view on the same page. The
 * ListView and an ImagedContentView both sit in MainStack, and only one of them is visible at a
 * time. A tap fetches the full record when the list copy has no Image, swaps it into Data, fills
 * the detail view and increments NavigationDepth. OnBackRequested shows the list again.
 */
using System.Threading.Tasks;
using System.Collections.ObjectModel;

using Xamarin.Forms;

using BeldeZo.Data;
using BeldeZo.Views;
using System.IO;

namespace BeldeZo.Pages
{
	public class FacilityPage : BasePage
	{

		ListView listView;
		ImagedContentView textView;

		public ObservableCollection<Facility> Data { get; set; }

		public FacilityPage () : base ()
		{
			BindingContext = this;
			Data = new ObservableCollection<Facility> ();


			PageIcon.Source = "facility_icon.png";
			PageTitle.Text = "Tesisler";

			listView = new ListView (ListViewCachingStrategy.RetainElement) {
				ItemTemplate = Application.Current.Resources ["DataTemplate_Facility"] as DataTemplate,
				Style = Application.Current.Resources ["Style_ListView"] as Style,
				ItemsSource = Data
			};
			listView.ItemTapped += ListView_ItemTapped;
			MainStack.Children.Add (listView);

			textView = new ImagedContentView () {
				IsVisible = false,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			MainStack.Children.Add (textView);

			Task.Factory.StartNew (InitializeData);
		}

		void ListView_ItemTapped (object sender, ItemTappedEventArgs e)
		{
			if (e.Item != null) {

				IsBusy = true;

				var SelectedItem = e.Item as Facility;

				// A null Image marks a partial list record, so the full one is fetched by Id; a
				// facility that has no image at all is fetched again on every tap.
				if (SelectedItem.Image == null) {
					SelectedItem = DataManager.Instance.RetrieveSingle<Facility> (SelectedItem.Id);
				}
				if (SelectedItem != null) {
					UpdateCollection (SelectedItem);

					// The freshly fetched instance is selected, because UpdateCollection has just
					// put it into Data in place of the old one.
					listView.SelectedItem = SelectedItem;

					if (SelectedItem.Image != null) {
						// FromStream takes a factory, so a new MemoryStream over the bytes is made
						// whenever the image is read.
						textView.BannerImage.Source = ImageSource.FromStream (() => new MemoryStream(SelectedItem.Image));
					}
					textView.TitleLabel.Text = SelectedItem.Name;
					textView.ContentLabel.Text = SelectedItem.Description;
					
					listView.IsVisible = false;
					textView.IsVisible = true;
					// Resetting scroll puts a new facility's text at the top rather than at the
					// previous scroll offset.
					textView.ResetScroll ();

					NavigationDepth++;
				}

				IsBusy = false;


			}
		}

		async Task InitializeData ()
		{

			IsBusy = true;

			var SourceData = DataManager.Instance.RetrieveList<Facility> ();

			Device.BeginInvokeOnMainThread (() => {
				Data.Clear ();

				foreach (Facility item in SourceData) {
					Data.Add (item);
				}
			});

			OnPropertyChanged ("Data");

			IsBusy = false;
		}

		protected override void OnBackRequested ()
		{
			listView.IsVisible = true;
			textView.IsVisible = false;
			base.OnBackRequested ();
		}

		void UpdateCollection(Facility facility)
		{
			if (facility == null) {
				return;
			}

			// This is a linear scan by Id that replaces only the first match; when no item
			// matches, Data is left unchanged.
			for (int i = 0; i < Data.Count; i++) {
				if (Data [i].Id == facility.Id) {
					Data [i] = facility;
					return;
				}
			}
		}
	}
}
