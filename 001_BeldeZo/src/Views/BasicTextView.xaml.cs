/*
 * Fills a titled view whose body text sits in a scroll view; callers set the title via TitleLabel
 * and the body via SetContentText.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldeZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BasicTextView : ContentView
    {
        public Label TitleLabel
        {
            get { return title; }
        }
        private static readonly int CharacterLimit = 4900;

        public BasicTextView()
        {
            InitializeComponent();
        }

        public void ResetScroll()
        {
            // Jumps to the top without animation; the returned task is not awaited.
            scroll.ScrollToAsync(0, 0, false);
        }

        public void SetContentText(String text)
        {
            content.Text = text;
        }

        
    }
}
