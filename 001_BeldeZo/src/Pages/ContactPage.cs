/*
 * Shows contact entries loaded from DataManager and, on a tap, opens the entry's Content as a URI
 * whose form is chosen by its Type. The constructor adds a banner and a ListView bound to Data,
 * then starts InitializeData on a background task. InitializeData fills Data on the main thread,
 * so rows appear once loading finishes. The tap handler sets IsBusy around the URI dispatch.
 */
using System;
using System.Net;
using System.Threading.Tasks;

using System.Collections.ObjectModel;

using Xamarin.Forms;

using BeldeZo.Data;
using BeldeZo.Core;
using System.Net.Mail;

namespace BeldeZo.Pages
{
	public class ContactPage : BasePage
	{

		public ObservableCollection<Contact> Data { get; set; }

		public ContactPage ()
			: base ()
		{
			BindingContext = this;
			Data = new ObservableCollection<Contact> ();

			PageIcon.Source = "contact_icon.png";
			PageTitle.Text = "Bize Ulaşın";

			var Banner = new Image {
				Source = "contact_banner.png"
			};
			MainStack.Children.Add (Banner);

			var itemTemplate = new DataTemplate (() => {
				// This sets the page's own BindingContext each time a row is built; the row's
				// bindings resolve against the Contact item the ListView gives the cell.
				BindingContext = this;
				var stackMain = new StackLayout { 
					Style = Application.Current.Resources["Style_Stack_Child"] as Style,
					Orientation = StackOrientation.Horizontal,
					Margin = 2
				};

				var imgThumb = new Image { 
					Style = Application.Current.Resources["Style_Image_Icon"] as Style
				};
				// Thumb is passed through BinaryImageConverter to produce the image source, one
				// way only.
				imgThumb.SetBinding (Image.SourceProperty, "Thumb", BindingMode.OneWay, new BinaryImageConverter ());
				imgThumb.Margin = 8;
				stackMain.Children.Add (imgThumb);



				var labelInfo = new Label {
					Style = Application.Current.Resources["Style_Label_Item"] as Style
				};
				labelInfo.SetBinding (Label.TextProperty, "Content", BindingMode.OneWay);
				stackMain.Children.Add (labelInfo);

				var imgArrow = new Image { 
					Style = Application.Current.Resources["Style_Image_Arrow"] as Style,
					Source = "back.png",
					WidthRequest = 32
				};
				stackMain.Children.Add (imgArrow);
				
				return new ViewCell { View = stackMain };
			});

			// RetainElement keeps one cell per item instead of recycling cells, and rows have a
			// fixed height of 80.
			var TheListView = new ListView (ListViewCachingStrategy.RetainElement) {
				ItemTemplate = itemTemplate,
				Style = Application.Current.Resources["Style_ListView"] as Style,
				RowHeight = 80,
				ItemsSource = Data
			};
			TheListView.ItemTapped += TheListView_ItemTapped;
			MainStack.Children.Add (TheListView);

			// Loading runs off the UI thread, so the page is shown before DataManager returns.
			Task.Factory.StartNew (InitializeData);
		}

		async Task InitializeData ()
		{
			IsBusy = true;

			var SourceData = DataManager.Instance.RetrieveList<Contact> ();

			// Data drives the ListView, so it is changed on the main thread; Clear runs first so a
			// repeated load does not duplicate rows.
			Device.BeginInvokeOnMainThread (() => {
				Data.Clear ();
				foreach (Contact item in SourceData) {
					Data.Add (item);
				}
			});

			OnPropertyChanged ("Data");

			IsBusy = false;
		}

		void TheListView_ItemTapped (object sender, ItemTappedEventArgs e)
		{
			if (e.Item != null) {
				
				IsBusy = true;

				var SelectedItem = e.Item as Contact;

				// A Type matching no case opens nothing, and an "adres" entry on a platform other
				// than the three listed opens nothing either.
				switch (SelectedItem.Type) {
					
				case "adres":
					switch (Device.RuntimePlatform) {
					case Device.iOS:
						// The address becomes a map search query; UrlEncode turns "Ana Cad 5" into
						// "Ana+Cad+5", while the UWP branch uses EscapeDataString, which gives
						// "Ana%20Cad%205".
						Device.OpenUri (new Uri (string.Format("http://maps.apple.com/?q={0}", WebUtility.UrlEncode(SelectedItem.Content))));
						break;
					case Device.Android:
						Device.OpenUri (new Uri (string.Format("geo:0,0?q={0}", WebUtility.UrlEncode(SelectedItem.Content))));
						break;
					case Device.UWP:
						Device.OpenUri (new Uri(string.Format("bingmaps:?where={0}", Uri.EscapeDataString(SelectedItem.Content))));
						break;
					}	
					break;
				case "eposta":
					Device.OpenUri(new Uri("mailto:" + SelectedItem.Content));
					break;
				case "tel":
					Device.OpenUri (new Uri("tel:" + SelectedItem.Content));
					break;
				case "web":
					// Content must be an absolute URI here, because the Uri constructor throws
					// UriFormatException for a relative string.
					Device.OpenUri (new Uri(SelectedItem.Content));
					break;
				}

				IsBusy = false;
			}


		}
	}
}
