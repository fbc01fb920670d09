/*
 * Shows a searchable list of firms that is loaded into Data on a background task started by the
 * constructor and bound to the list on the main thread. Typing three or more characters filters
 * the list by normalized name or sector, and shorter text restores the full list. Tapping a row
 * loads the full firm record when its banner is missing, swaps that record into Data and opens a
 * modal detail page. IsBusy blocks taps and back navigation while loading or opening.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using BeldeZo.Data;
using System.Collections.ObjectModel;
using BeldeZo.Core;
using System.Threading.Tasks;
using System.Threading;

namespace BeldeZo.Pages
{
	class FirmPage : BasePage
	{
		public ObservableCollection<Firm> Data { get; set; }

		ListView listView;
		public FirmPage()
		{
			BindingContext = this;

			Data = new ObservableCollection<Firm>();

			PageIcon.Source = "company_icon.png";
			PageTitle.Text = "Firmalar";

			HasSearchableContent = true;

			listView = new ListView(ListViewCachingStrategy.RecycleElement)
			{
				RowHeight = 80,
				Style = (Style)Application.Current.Resources["Style_ListView"],
				ItemTemplate = new DataTemplate(() =>
				{
					var sL = new StackLayout
					{
						Style = (Style)Application.Current.Resources["Style_Stack_Child"],
						Orientation = StackOrientation.Horizontal
					};
					var i = new Image
					{
						Style = (Style)Application.Current.Resources["Style_Image_Icon"],
						Margin = 8
					};
					i.SetBinding(Image.SourceProperty, "Logo", BindingMode.OneWay, new FirmLogoConverter());
					sL.Children.Add(i);

					var title = new Label
					{
						Style = (Style)Application.Current.Resources["Style_Label_Item"]
					};
					title.SetBinding(Label.TextProperty, "Name");

					sL.Children.Add(title);

					sL.Children.Add(new Image
					{
						Style = (Style)Application.Current.Resources["Style_Image_Arrow"],
						Source = "back.png",
						WidthRequest = 32
					});
					return new ViewCell()
					{
						View = sL
					};
				})
			};
			listView.ItemTapped += TheListView_ItemTapped;

			MainStack.Children.Add(listView);

			Task.Factory.StartNew(InitializeData);

		}

		protected override void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
		{
			listView.BeginRefresh();

			// A null event or text shorter than three characters shows the whole collection.
			if (e == null || string.IsNullOrWhiteSpace(e.NewTextValue) || e.NewTextValue.Length < 3)
				listView.ItemsSource = Data;
			else
			{
				var searched = Utilities.PrepareSearch(e.NewTextValue);
				// The query is deferred, so it runs when the list enumerates ItemsSource, with
				// both sides passed through the same PrepareSearch normalization.
				listView.ItemsSource = Data.Where(i =>
					Utilities.PrepareSearch(i.Name).Contains(searched) ||
					Utilities.PrepareSearch(i.Sector).Contains(searched));
			}
			listView.EndRefresh();
		}

		#region Private Methods

		void TheListView_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			if (e.Item == null || IsBusy)
				return;

			IsBusy = true;

			var company = (Firm)e.Item;
			// A null Banner is taken as a list-only record, so the full firm is loaded by Id. Its
			// comma-separated fields then get a space after each comma, e.g. "TR,DE" becomes "TR,
			// DE".
			if (company.Banner == null)
			{
				company = DataManager.Instance.RetrieveSingle<Firm>(company.Id);
				if (company != null)
				{
					company.Certificates = company.Certificates?.Replace(",",", ");
					company.ExportingCountries = company.ExportingCountries?.Replace(",", ", ");
					company.ImportingCountries = company.ImportingCountries?.Replace(",", ", ");
				}
			}
			
			// IsBusy is cleared before returning so that later taps are not blocked.
			if (company == null)
			{
				IsBusy = false;
				return;
			}

			UpdateItemInCollection(company);
			
			listView.SelectedItem = company;

			FirmDetailPage fdp = new FirmDetailPage();
			fdp.Firm = company;

			// The push is not awaited, so IsBusy is released as soon as the push starts.
			Navigation.PushModalAsync(fdp);

			IsBusy = false;
		}

		async Task InitializeData()
		{
			IsBusy = true;
			// Records the loading task's thread in the inherited BackgroundThread.
			BackgroundThread = Thread.CurrentThread;

			var firms = DataManager.Instance.RetrieveList<Firm>();

			Data.Clear();

			foreach (var firm in firms)
			{
				Data.Add(firm);
			}

			// ItemsSource is set on the main thread, while Data itself is filled on the background
			// task.
			Device.BeginInvokeOnMainThread(() =>
			{
				listView.ItemsSource = Data;
			});

			OnPropertyChanged("Data");

			IsBusy = false;
		}

		#endregion

		/// <summary>
		/// Replaces the first entry with the same Id, and a firm that is not in Data is ignored.
		/// </summary>
		void UpdateItemInCollection(Firm company)
		{
			if (company == null)
				return;
			for (int i = 0; i < Data.Count; i++)
			{
				if (Data[i].Id == company.Id)
				{
					Data[i] = company;

					OnPropertyChanged("Data");

					return;
				}
			}
		}

		#region Back Arrow
		protected override void OnBackRequested()
		{
			// Back is ignored while a load or tap is in progress.
			if (IsBusy)
				return;

			base.OnBackRequested();
		}
		#endregion
	}
}
