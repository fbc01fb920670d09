/*
 * Shows stored headlines one at a time in a tappable image, cycling them with timed fades.
 * UpdateData reloads Data from the data manager, shows the next headline and starts a timer chain
 * unless one runs:
 * StartFadeOut fades out over two seconds and schedules StartFadeIn, which advances CurrentIndex,
 * fades in and schedules the next fade-out five seconds later.
 */
using BeldeZo.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldeZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CarouselView : ContentView
    {
        public ObservableCollection<Headline> Data { get; set; }

        /// <summary>
        /// Index of the shown headline; it stays -1 until the first advance makes it 0.
        /// </summary>
        private int CurrentIndex = -1;

        /// <summary>
        /// True while a fade chain runs, so that UpdateData starts no second one.
        /// </summary>
        private bool isFading;

        public CarouselView ()
		{
            InitializeComponent();
            BindingContext = this;
            Data = new ObservableCollection<Headline>();
            
            UpdateData();
		}

        public void UpdateData()
        {
            if (!isFading)
            {
                isFading = true;
                Device.StartTimer(TimeSpan.FromSeconds(5), StartFadeOut);
            }

            List<Headline> temp = DataManager.Instance.RetrieveList<Headline>();
            Data.Clear();

            foreach(Headline head in temp)
            {
                Data.Add(head);
            }

            ChangeHeadline();
            OnPropertyChanged("Data");
            
        }

        private bool StartFadeOut()
        {
            if(Data.Count == 0)
            { 
                // Returning without scheduling StartFadeIn ends the cycle when there are no
                // headlines.
                isFading = false;
                return false;
            }

            image.FadeTo(0, 2000);
            Device.StartTimer(TimeSpan.FromSeconds(2), StartFadeIn);
            // Each timer callback returns false, so it fires once; the cycle continues only
            // through the rescheduling above.
            return false;
        }

        private bool StartFadeIn()
        {
            CurrentIndex++;
            // Wraps after the last headline: with three headlines the index runs 0, 1, 2, 0.
            if(CurrentIndex == Data.Count)
            {
                CurrentIndex = 0;
            }
            image.FadeTo(1, 1000);
            image.Source = ImageSource.FromStream(() => new MemoryStream(Data[CurrentIndex].Image));

            Device.StartTimer(TimeSpan.FromSeconds(5), StartFadeOut);
            return false;
        }

        private bool ChangeHeadline()
        {
            if (Data.Count > 0)
            {
                CurrentIndex++;
                if (CurrentIndex >= Data.Count)
                {
                    CurrentIndex = 0;
                }
                image.Source = ImageSource.FromStream(() => new MemoryStream(Data[CurrentIndex].Image));
                return true;
            }
            return false;
        }

        private void Image_Tapped(object sender, EventArgs e)
        {
            // Ignores taps before any headline is shown (index -1) or when the index is past the
            // list.
            if(Data.Count > CurrentIndex && CurrentIndex != -1)
            {
                Headline head = Data[CurrentIndex];
                if (head.Link != null)
                {
                    Device.OpenUri(new Uri(head.Link));
                }
            }
        }
    }
}
