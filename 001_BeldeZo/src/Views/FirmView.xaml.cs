/*
 * Shows one firm's details: assigning Firm loads the banner from its byte array, binds the logo
 * and product images through converters, refills the authorisation list from DataManager and then
 * updates which sections are visible. The view is its own BindingContext, so binding paths start
 * with "Firm." and refresh when the setter raises its change notices at the end. Button handlers
 * open map, phone, mail or web URIs, and image taps push a modal ImagePage holding the tapped
 * image's bytes.
 */
using System;
using System.Net;
using BeldeZo.Data;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using BeldeZo.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldeZo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FirmView : ContentView
	{
		Firm firm;
		/// <summary>
		/// The same collection instance is kept and refilled on each firm change rather than
		/// replaced, so anything observing it sees the updates.
		/// </summary>
		public ObservableCollection<FirmAuth> FirmAuth { get; set; }

		public Firm Firm {
			get
			{
				return firm;
			}
			set
			{
				firm = value;
				// When the banner is null the image source is left untouched; CheckVisibilities
				// hides the banner instead.
				if (firm.Banner != null)
				{ 
					// The factory reads Firm.Banner and builds a fresh MemoryStream each time the
					// source asks for a stream.
					BannerImage.Source = ImageSource.FromStream(() => { return new System.IO.MemoryStream(Firm.Banner); });
				}
				LogoImage.SetBinding(Image.SourceProperty, "Firm.Logo", BindingMode.OneWay, new Core.FirmLogoConverter());
				ProductImage1.SetBinding(Image.SourceProperty, "Firm.Product1", BindingMode.OneWay, new Core.FirmProductImageConverter());
				ProductImage2.SetBinding(Image.SourceProperty, "Firm.Product2", BindingMode.OneWay, new Core.FirmProductImageConverter());
				ProductImage3.SetBinding(Image.SourceProperty, "Firm.Product3", BindingMode.OneWay, new Core.FirmProductImageConverter());
				// Auth entries are fetched by the firm's Id.
				List<FirmAuth> lst = DataManager.Instance.RetrieveList<FirmAuth>(firm.Id);
				// A null result leaves the previous firm's entries in the collection.
				if (lst != null)
				{
					FirmAuth.Clear();
					foreach (var fa in lst)
					{
						FirmAuth.Add(fa);
					}
				}
				// Runs after the list is refilled because AuthInfo depends on FirmAuth.Count.
				CheckVisibilities();
				OnPropertyChanged("Firm");
				OnPropertyChanged("FirmAuth");
			}
		}
		public FirmView()
		{
			BindingContext = this;
            // Created before InitializeComponent so the collection exists when the XAML is built.
            FirmAuth = new ObservableCollection<FirmAuth>();
			InitializeComponent();
			// Each list row is built in code from CreateAuthItemCell.
			AuthListView.ItemTemplate = new DataTemplate(CreateAuthItemCell);
		}

		private System.IO.Stream ImageStream()
		{
			return new System.IO.MemoryStream(Firm.Banner);
		}

		private static ViewCell CreateAuthItemCell()
		{
			var stack = new StackLayout();
			stack.SetDynamicResource(VisualElement.StyleProperty, "Style_Stack_Child");
			stack.Margin = new Thickness(1);

			var label = new Label();
			// Binds to each item's Content property.
			label.SetBinding(Label.TextProperty, "Content");
			label.SetDynamicResource(VisualElement.StyleProperty, "Style_Label_Item");
			label.HorizontalOptions = LayoutOptions.Center;
			label.HorizontalTextAlignment = TextAlignment.Center;
			label.Margin = new Thickness(0);

			stack.Children.Add(label);

			return new ViewCell { View = stack };
		}

		void CheckVisibilities()
		{
			BannerImage.IsVisible = Firm.Banner != null;
			BannerImageInfo.IsVisible = !BannerImage.IsVisible;
			// Each extra phone row shows only when its number string is non-empty.
			Phone3Stack.IsVisible = Firm.Phone3WithCode.Length > 0;
			Phone4Stack.IsVisible = Firm.Phone4WithCode.Length > 0;
			Phone5Stack.IsVisible = Firm.Phone5WithCode.Length > 0;
			Email2Stack.IsVisible = Firm.Email2 != null;
			// The grid shows if at least one of the three product images exists; otherwise the
			// info text shows instead.
			ProductImagesGrid.IsVisible = Firm.Product1 != null || Firm.Product2 != null || Firm.Product3 != null;
            ProductImagesInfo.IsVisible = !ProductImagesGrid.IsVisible;
            AuthInfo.IsVisible = FirmAuth.Count == 0;
		}
		void AddressButton_Clicked(object sender, EventArgs e)
		{
			// On any platform other than these three, nothing happens.
			switch (Device.RuntimePlatform)
			{
				case Device.iOS:
					Device.OpenUri(new Uri(string.Format("http://maps.apple.com/?q={0}", WebUtility.UrlEncode(firm.Address))));
					break;
				case Device.Android:
					// Android gets a geo URI with 0,0 coordinates, so the address query decides
					// the location.
					Device.OpenUri(new Uri("geo:" + 0 + "," + 0 + "?q=" + WebUtility.UrlEncode(firm.Address)));
					break;
				case Device.UWP:
					Device.OpenUri(new Uri(string.Format("bingmaps:?where={0}",Uri.EscapeDataString(firm.Address))));
					break;
			}
		}
		void Phone1Button_Clicked(object sender, EventArgs e)
		{
			Device.OpenUri(new Uri("tel: " + firm.Phone1WithCode));
		}
		void Phone2Button_Clicked(object sender, EventArgs e)
		{
			Device.OpenUri(new Uri("tel: " + firm.Phone2WithCode));
		}
		void Phone3Button_Clicked(object sender, EventArgs e)
		{
			Device.OpenUri(new Uri("tel: " + firm.Phone3WithCode));
		}
		void Phone4Button_Clicked(object sender, EventArgs e)
		{
			Device.OpenUri(new Uri("tel: " + firm.Phone4WithCode));
		}
		void Phone5Button_Clicked(object sender, EventArgs e)
		{
			Device.OpenUri(new Uri("tel: " + firm.Phone5WithCode));
		}
		void Email1Button_Clicked(object sender, EventArgs e)
		{
			// An empty or missing address makes the tap do nothing.
			if (string.IsNullOrEmpty(firm.Email1))
				return;
			Device.OpenUri(new Uri("mailto: " + firm.Email1));
		}
		void Email2Button_Clicked(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(firm.Email2))
				return;
			Device.OpenUri(new Uri("mailto: " + firm.Email2));
		}
		void WebAddressButton_Clicked(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(firm.WebAddress))
				return;
			string link = firm.WebAddress;
			if (!link.StartsWith("http://") && !link.StartsWith("https://"))
				link = "http://" + link;
			Device.OpenUri(new Uri(link));
		}

		public void ResetScroll()
		{
			// The scroll is not awaited and jumps to the top without animation.
			scroll.ScrollToAsync(0, 0, false);
		}

		void Banner_Tapped(object sender, EventArgs e)
		{
			var imgPage = new ImagePage();
			imgPage.ImageData = Firm.Banner;
			Navigation.PushModalAsync(imgPage);
		}
		void Product1_Tapped(object sender, EventArgs e)
		{
			// Taps on an empty product slot are ignored.
			if (firm.Product1 == null)
				return;
			var imgPage = new ImagePage();
			imgPage.ImageData = Firm.Product1;
			Navigation.PushModalAsync(imgPage);
		}
		void Product2_Tapped(object sender, EventArgs e)
		{
			if (firm.Product2 == null)
				return;
			var imgPage = new ImagePage();
			imgPage.ImageData = Firm.Product2;
			Navigation.PushModalAsync(imgPage);
		}
		void Product3_Tapped(object sender, EventArgs e)
		{
			if (firm.Product3 == null)
				return;
			var imgPage = new ImagePage();
			imgPage.ImageData = Firm.Product3;
			Navigation.PushModalAsync(imgPage);
		}
	}
}
