/*
 * Announcement ticker that joins every announcement description into one string and scrolls it
 * right by 2 units every 33 ms. When a tick finds the position has stopped advancing, ScrollRight
 * ends its timer and starts ResetScroll 3 seconds later. ResetScroll jumps back to the start and
 * restarts ScrollRight, and each callback returns false so that only the one just started keeps
 * running.
 */
using System;
using BeldeZo.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldeZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrompterView : ContentView
    {
        public string PrompterText { get; set; }

        /// <summary>
        /// ScrollX at the previous tick: a scroll request moves the view only after the tick.
        /// </summary>
        double lastScrollX = -1;

        public PrompterView()
        {
            InitializeComponent();
            BindingContext = this;
            InitializeData();
        }

        public void InitializeData()
        {
            var announcements = DataManager.Instance.RetrieveList<Announcement>();
            PrompterText = string.Empty;
            foreach (var a in announcements)
            {
                PrompterText += "   - " + a.Description + "     ";
            }

            // Each announcement adds separator text, so the fallback applies only when the list
            // has no items.
            if (string.IsNullOrEmpty(PrompterText))
            {
                PrompterText = "- Kurumsal mobil uygulamamıza hoş geldiniz.   - Hiç duyuru bulunamadı yada birşeyler ters gitti.";
            }

            // PrompterText is a plain auto-property, so the binding is refreshed by hand.
            OnPropertyChanged("PrompterText");

            Device.StartTimer(TimeSpan.FromMilliseconds(33), ScrollRight);
        }

        bool ScrollRight()
        {
            // On the first tick the previous position is -1, so 0 counts as progress; for example,
            // 100 then 102 continues, while 500 then 500 at the end stops.
            double deltaX = lastScrollX;
            lastScrollX = scroll.ScrollX;
            scroll.ScrollToAsync(scroll.ScrollX + 2, 0, animated: false);
            if (deltaX < scroll.ScrollX)
            {
                return true;
            }
            else
            {
                lastScrollX = -1;
                Device.StartTimer(TimeSpan.FromSeconds(3), ResetScroll);
                return false;
            }
        }

        bool ResetScroll()
        {
            scroll.ScrollToAsync(0.0, 0.0, animated: false);
            Device.StartTimer(TimeSpan.FromMilliseconds(33), ScrollRight);
            return false;
        }
    }
}
