/*
 * Lists news items with a title search and swaps to a NewsView for a tapped item, all within one
 * page. ListView and NewsView share MainStack, and only one is visible at a time.
 * HasSearchableContent is true only while the list is shown. A tap loads the full record when
 * Image is null, replaces it in Data and hands it to NewsView. IsBusy guards both taps and back so
 * neither acts while loading or switching. The search handler swaps ItemsSource between Data and a
 * filtered view of it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

using Xamarin.Forms;

using BeldeZo.Data;
using BeldeZo.Views;
using BeldeZo.Core;

namespace BeldeZo.Pages
{
	public class NewsPage : BasePage
	{
		ListView listView;
		NewsView newsView;

		public ObservableCollection<News> Data { get; set; }

		public NewsPage () : base ()
		{
			BindingContext = this;
			Data = new ObservableCollection<News> ();

			PageIcon.Source = "news_icon.png";
			PageTitle.Text = "Haberler";

			HasSearchableContent = true;

			var itemTemplate = new DataTemplate (() => {
				var stackMain = new StackLayout { 
					Style = Application.Current.Resources["Style_Stack_Child"] as Style,
					Orientation = StackOrientation.Horizontal,
					BackgroundColor = (Color)Application.Current.Resources["Color_Blue"]
				};
				var imgThumb = new Image { 
					Style = Application.Current.Resources["Style_Image_Thumb"] as Style,
					Margin = 8
				};	
				// ThumbnailImage goes through ThumbnailImageConverter, while the full Image is
				// only used in the detail view.
				imgThumb.SetBinding (Image.SourceProperty, "ThumbnailImage", BindingMode.OneWay, new ThumbnailImageConverter ());
				stackMain.Children.Add (imgThumb);

				var stackContent = new StackLayout {
					Style = Application.Current.Resources["Style_Stack"] as Style,
					Spacing = -2
				};
				stackMain.Children.Add (stackContent);

				var labelTitle = new Label {
					Style = Application.Current.Resources["Style_Label_H2"] as Style,
					LineBreakMode = LineBreakMode.TailTruncation
				};
				labelTitle.SetBinding (Label.TextProperty, "Title", BindingMode.TwoWay);
				stackContent.Children.Add (labelTitle);

				var labelParagraph = new Label { 
					Style = Application.Current.Resources["Style_Label_Paragraph"] as Style,
					TextColor = (Color)Application.Current.Resources["Color_White_Dark"],
					HeightRequest = 60,
					FontSize = 12
				};
				labelParagraph.SetBinding (Label.TextProperty, "Description", BindingMode.TwoWay);
				stackContent.Children.Add (labelParagraph);

				var labelArrow = new Label {
					Style = Application.Current.Resources["Style_Label_H3"] as Style,
					TextColor = (Color)Application.Current.Resources["Color_Black_Bluish"]
				};
				// Created is shown as text through DateConverter.
				labelArrow.SetBinding (Label.TextProperty, "Created", BindingMode.TwoWay, new DateConverter ());
				stackContent.Children.Add (labelArrow);

				var imgArrow = new Image { 
					Style = Application.Current.Resources["Style_Image_Arrow"] as Style,
					Source = "back.png",
					WidthRequest = 32
				};
				stackMain.Children.Add (imgArrow);
				
				return new ViewCell { View = stackMain };
			});

			// No ItemsSource is set here; InitializeData attaches Data later, and the search
			// handler may replace it with a filtered sequence.
			listView = new ListView (ListViewCachingStrategy.RetainElement) {
				ItemTemplate = itemTemplate,
				Style = Application.Current.Resources["Style_ListView"] as Style
			};
			listView.ItemTapped += ListView_ItemTapped;
			MainStack.Children.Add (listView);

			listView.RowHeight = 120;

			newsView = new NewsView () {
				IsVisible = false,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			MainStack.Children.Add (newsView);

			Task.Factory.StartNew (InitializeData);

		}

		void ListView_ItemTapped (object sender, ItemTappedEventArgs e)
		{
			// Taps are ignored while IsBusy is set, so a tap during loading or during another
			// switch does nothing.
			if (!IsBusy && e.Item != null) {
				
				IsBusy = true;

				var SelectedItem = e.Item as News;

				if (SelectedItem.Image == null) {
					// A null Image marks a partial list record, so the full News is fetched by Id
					// before it is shown.
					SelectedItem = DataManager.Instance.RetrieveSingle<News> (SelectedItem.Id);
				}
				if (SelectedItem != null) {
					UpdateCollection (SelectedItem);

					listView.SelectedItem = SelectedItem;

					newsView.News = SelectedItem;

					// Search is switched off while the detail view is visible; OnBackRequested
					// turns it back on.
					HasSearchableContent = false;
					listView.IsVisible = false;
					newsView.IsVisible = true;
					newsView.ResetScroll ();

					NavigationDepth++;
				}

				IsBusy = false;

			}
		}

		protected override void SearchBar_TextChanged (object sender, TextChangedEventArgs e)
		{
			// The filter is a case-insensitive substring match on Title, so "park" matches "Yeni
			// Park Açıldı". Blank or whitespace-only text restores Data. The filtered source is a
			// LINQ sequence, not a collection that raises change notifications.
			listView.BeginRefresh ();
			if (string.IsNullOrWhiteSpace (e.NewTextValue)) {
				listView.ItemsSource = Data;
			} else {
				listView.ItemsSource = Data.Where (i => i.Title.ToLower().Contains (e.NewTextValue.ToLower()));
			}
			listView.EndRefresh ();
		}

		async Task InitializeData ()
		{

			IsBusy = true;

			var SourceData = DataManager.Instance.RetrieveList<News> ();

			// Data is filled here off the main thread, and only the ItemsSource assignment is
			// moved to the main thread, so the list stays unattached until Data is complete.
			Data.Clear ();

			foreach (News item in SourceData) {
				Data.Add (item);
			}

			Device.BeginInvokeOnMainThread (() => {
				listView.ItemsSource = Data;
			});


			OnPropertyChanged ("Data");

			IsBusy = false;
		}

		protected override void OnBackRequested ()
		{
			// Back is ignored while busy so the views do not switch in the middle of a tap.
			if (IsBusy) {
				return;
			}

			HasSearchableContent = true;
			listView.IsVisible = true;

			newsView.IsVisible = false;

			base.OnBackRequested ();
		}

		void UpdateCollection(News news)
		{
			if (news == null) {
				return;
			}

			// Replaces the first item with the same Id; if nothing matches, Data is left as it
			// was.
			for (int i = 0; i < Data.Count; i++) {
				if (Data [i].Id == news.Id) {
					Data [i] = news;
					return;
				}
			}
		}
	}
}
