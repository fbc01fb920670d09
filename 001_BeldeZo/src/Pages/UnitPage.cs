/*
 * Shows units grouped under their directorships and opens a detail view for a tapped "B" unit. The
 * constructor places a grouped ListView and a hidden ImagedContentView in MainStack, then starts
 * InitializeData on a worker thread, which builds an OrganizationScheme from fetched units and
 * fills data. Tapping swaps the two views and increments NavigationDepth; OnBackRequested swaps
 * them back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;

using Xamarin.Forms;

using BeldeZo.Data;
using BeldeZo.IO;

using System.Threading.Tasks;

namespace BeldeZo.Pages
{
    public class UnitPage : BasePage
    {

        #region Fields

        private ObservableCollection<UnitDirectorship> data;
        private ListView listView;
        private Views.ImagedContentView textView;

        #endregion

		#region Properties

        public ObservableCollection<UnitDirectorship> Data { get { return data; }}

        #endregion

		#region Constructor

        public UnitPage()
        {
            BindingContext = this;
            data = new ObservableCollection<UnitDirectorship>();

            PageIcon.Source = "unit_icon.png";
            PageTitle.Text = "Birimler";

            // Grouping makes each UnitDirectorship a header over its units; RecycleElement reuses
            // cells while scrolling.
            listView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                IsGroupingEnabled = true,
                GroupHeaderTemplate = (DataTemplate)Application.Current.Resources["HeaderTemplate_Unit"]
            };

            listView.ItemTemplate = (DataTemplate)Application.Current.Resources["DataTemplate_Unit"];
            listView.Style = (Style)Application.Current.Resources["Style_ListView"];
            listView.ItemTapped += ListView_ItemTapped;

            MainStack.Children.Add(listView);

            textView = new Views.ImagedContentView();
            textView.IsVisible = false;
            textView.VerticalOptions = LayoutOptions.FillAndExpand;

            MainStack.Children.Add(textView);
            // Loading runs on a thread-pool thread so the constructor returns before the fetch; UI
            // changes inside are posted to the main thread.
            Task.Factory.StartNew(InitializeData);
        }

        #endregion 

		#region Methods

        private async Task InitializeData()
        {
            IsBusy = true;

            // Build consumes objs and Sort and Fill depend on its result, so the three calls must
            // stay in this order.
            List<Unit> objs = DataManager.Instance.RetrieveList<Unit>();
            OrganizationScheme scheme = new OrganizationScheme();
            scheme.Build(objs);
            scheme.Sort();
            scheme.Fill(ref data);
            // ItemsSource is set on the main thread because this method runs on a worker thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                listView.ItemsSource = Data;

            });
            OnPropertyChanged("Data");
            IsBusy = false;
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item != null)
            {
                IsBusy = true;
                Unit SelectedItem = (Unit)e.Item;

                // Rows are Fill copies; when one has no Image, the full record is fetched by Id,
                // and FindAndUpdateItem swaps it into its group so a later tap can skip the fetch.
                if (SelectedItem.Image == null)
                {
                    SelectedItem = DataManager.Instance.RetrieveSingle<Unit>(SelectedItem.Id);
                }

                // A failed fetch gives null and nothing opens; units of other types, such as "G",
                // are not opened.
                if (SelectedItem != null && SelectedItem.Type == "B")
                {
                    FindAndUpdateItem(SelectedItem);

                    listView.SelectedItem = SelectedItem;

                    if (SelectedItem.Image != null)
                    {
                        // The factory makes a fresh MemoryStream each time the image source is
                        // read.
                        textView.BannerImage.Source = ImageSource.FromStream(() => new MemoryStream(SelectedItem.Image));
                    }

                    textView.TitleLabel.Text = SelectedItem.Name;
                    textView.ContentLabel.Text = SelectedItem.Description;

                    listView.IsVisible = false;
                    textView.IsVisible = true;
                    textView.ResetScroll();

                    NavigationDepth++;
                }
                IsBusy = false;
            }
        }

        /// <summary>
        /// Searches only the group whose Id equals unit.ParentId, so only top-level units are
        /// replaced; a child whose parent is another unit stays as it was.
        /// </summary>
        private void FindAndUpdateItem(Unit unit)
        {
            if (unit == null) return;
            foreach (UnitDirectorship directorship in Data)
            {
                if (directorship.Id == unit.ParentId)
                {
                    for (int i = 0; i < directorship.Count; i++)
                    {
                        if (directorship[i].Id == unit.Id)
                        {
                            directorship[i] = unit;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restores the list before base handling so the page is back in list mode.
        /// </summary>
        protected override void OnBackRequested()
        {
            listView.IsVisible = true;
            textView.IsVisible = false;
            base.OnBackRequested();
        }

        #endregion

	}
}
