/*
 * Shows given bytes as a full-screen image on a page that a tap pops off the modal stack.
 */
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldeZo.Pages
{
	[XamlCompilation (XamlCompilationOptions.Compile)]

	public partial class ImagePage : ContentPage
	{
		private byte[] imageData;

		public byte[] ImageData { 
			get { return imageData; }
			set 
			{
				imageData = value;
				// The factory makes a new stream over the field's bytes on each call, so every
				// load reads from the start.
				image.Source = ImageSource.FromStream (() => new MemoryStream (imageData));
				OnPropertyChanged ("ImageData");
			}
		}

		public ImagePage ()
		{
			InitializeComponent ();
		}

		private void TapGestureRecognizer_Tapped (object sender, EventArgs e)
		{
			if (IsBusy)
				return;

			Navigation.PopModalAsync ();
		}
	}
}
