/*
 * Base modal page that supplies an icon, a title, a main stack for subclasses to fill, a search
 * bar toggled by a button, and shared back handling. Both the hardware back button and the
 * on-screen back control go through OnBackRequested. There, NavigationDepth counts inner views
 * that a subclass has opened, and the page closes itself only when that count drops below zero.
 */
using System;
using System.Threading;
using BeldeZo.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldeZo.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BasePage : ContentPage
	{
		/// <summary>
		/// Starts at 0; for example, a subclass raises it to 1 for a detail view, the first back
		/// lowers it to 0 and keeps the page open, and the second lowers it to -1 and closes the
		/// page.
		/// </summary>
		protected int NavigationDepth;
		protected Thread BackgroundThread;
		bool hasSearchableContent;
		public bool HasSearchableContent { get { return hasSearchableContent; } set { hasSearchableContent = value; OnPropertyChanged(); } }
		public bool SearchButtonVisibility { get { return HasSearchableContent && !IsBusy; } }

		protected Image PageIcon { get { return pageIcon; } }
		protected Label PageTitle { get { return pageTitle; } }
		protected StackLayout MainStack { get { return mainStack; } }


		public BasePage()
		{
			InitializeComponent();

			HasSearchableContent = false;
			BackgroundThread = null;
		}

		/// <summary>
		/// Returning true suppresses the platform's default back action, so OnBackRequested alone
		/// decides whether the page closes.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			OnBackRequested();
			return true;
		}

		void OnBack(object sender, EventArgs args)
		{
			OnBackRequested();
		}

		protected virtual void OnBackRequested()
		{
			NavigationDepth--;
			if (NavigationDepth < 0)
			{
				if (BackgroundThread != null)
				{
					// Where thread abort is not supported, it throws
					// PlatformNotSupportedException, and the catch lets the teardown below
					// continue.
					try { BackgroundThread.Abort(); } catch (PlatformNotSupportedException) { }
				}
				BindingContext = null;
				Content = null;
				GC.Collect();
				(Application.Current as App).MainRootPage.ShowMainGrid();
				Navigation.PopModalAsync();
			}
		}

		protected virtual void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
		{

		}

		void SearchButton_Tapped(object sender, EventArgs e)
		{
			searchBar.IsVisible = !searchBar.IsVisible;
		}

		protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			// SearchButtonVisibility has no setter of its own, so a change to either input
			// re-raises it here to keep bindings current.
			if (propertyName == "IsBusy" || propertyName == "HasSearchableContent")
			{
				OnPropertyChanged("SearchButtonVisibility");
			}
		}
	}
}
