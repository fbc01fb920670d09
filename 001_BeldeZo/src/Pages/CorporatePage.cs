/*
 * Lists corporate entries grouped by their Group value and shows a tapped entry either in an
 * inline text view or by opening its content as a URI. The constructor builds the list and text
 * view, then loads data on a background task that fills Data and hands it to the list on the main
 * thread. A tap that shows text increments NavigationDepth, so the next back returns from the text
 * view to the list and the one after that closes the page.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using BeldeZo.Views;
using BeldeZo.Data;
using System.Collections.Generic;

namespace BeldeZo.Pages
{
    class CorporatePage : BasePage
    {
        public ObservableCollection<CorporateGroup> Data { get; set; }
        ListView listView;
        BasicTextView textView;

        public CorporatePage()
        {
            BindingContext = this;
            Data = new ObservableCollection<CorporateGroup>();

            PageIcon.Source = "text_icon.png";
            PageTitle.Text = "Kurumsal";

            Image banner = new Image
            {
                Style = (Style)(Application.Current.Resources["Style_Image_Banner"]),
                Source = "text_banner.png"
            };
            MainStack.Children.Add(banner);

            listView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                IsGroupingEnabled = true,
                GroupHeaderTemplate = (DataTemplate)(Application.Current.Resources["HeaderTemplate_Corporate"]),
                ItemTemplate = (DataTemplate)(Application.Current.Resources["DataTemplate_Default"]),
                Style = (Style)(Application.Current.Resources["Style_ListView"]),
            };
            listView.ItemTapped += ListView_ItemTapped;

            MainStack.Children.Add(listView);

            textView = new BasicTextView
            {
                IsVisible = false,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            MainStack.Children.Add(textView);

            // Loading runs off the UI thread, and IsBusy is true while it runs.
            Task.Factory.StartNew(InitializeData);
        }

        private async Task InitializeData()
        {
            IsBusy = true;
            // Sorting by Id sets both group order (by each group's first Id) and item order; for
            // example, ids 1(A), 2(B), 3(A) give groups A[1,3] then B[2].
            var corporates = new List<Corporate>(DataManager.Instance.RetrieveList<Corporate>().OrderBy(i => i.Id));
            Data.Clear();
            foreach (var c in corporates)
            {
                bool isGrouped = false;
                // Groups are matched by Name with a linear scan, and the first match takes the
                // item.
                foreach (var d in Data)
                {
                    if (d.Name == c.Group)
                    {
                        isGrouped = true;
                        d.Add(c);
                        break;
                    }
                }

                if (!isGrouped)
                {
                    var newGroup = new CorporateGroup(c.Group);
                    newGroup.Add(c);
                    Data.Add(newGroup);
                }
            }

            // ItemsSource is assigned on the main thread because this method runs on the
            // background task.
            Device.BeginInvokeOnMainThread(() =>
            {
                listView.ItemsSource = Data;
            });
            OnPropertyChanged("Data");
            IsBusy = false;
        }

        void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item != null)
            {
                IsBusy = true;
                var corporate = (Corporate)e.Item;
                // A listed item may lack Content, in which case the full record is fetched by Id;
                // if that fetch returns null, the tap only toggles IsBusy.
                if (corporate.Content == null)
                {
                    corporate = DataManager.Instance.RetrieveSingle<Corporate>(corporate.Id);
                }
                if (corporate != null)
                {
                    // The fetched record replaces the listed instance, so a later tap finds
                    // Content already set and skips the fetch.
                    FindAndUpdateItem(corporate);
                    listView.SelectedItem = corporate;
                    // For this ContentAccess value, Content holds a URI that is opened outside the
                    // app, and the list stays visible without a depth change.
                    if (corporate.ContentAccess == "endirekt")
                    {
                        Device.OpenUri(new Uri(corporate.Content));
                    }
                    else
                    {
                        textView.TitleLabel.Text = corporate.Title;
                        textView.SetContentText(corporate.Content);
                        listView.IsVisible = false;
                        textView.IsVisible = true;
                        textView.ResetScroll();
                        // This matches the extra back step the text view needs.
                        NavigationDepth++;
                    }
                }
                IsBusy = false;
            }
        }

        /// <summary>
        /// Finds the group by Name, then the item by Id, and replaces only the first match; nothing
        /// changes if no group or Id matches.
        /// </summary>
        private void FindAndUpdateItem(Corporate corporate)
        {
            if (corporate == null)
            {
                return;
            }

            foreach (var g in Data)
            {
                if (g.Name == corporate.Group)
                {
                    for (int i = 0; i < g.Count; i++)
                    {
                        if (g[i].Id == corporate.Id)
                        {
                            g[i] = corporate;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The list is restored before the base call, whether or not the base then closes the page.
        /// </summary>
        protected override void OnBackRequested()
        {
            listView.IsVisible = true;
            textView.IsVisible = false;
            base.OnBackRequested();
        }
    }
}
