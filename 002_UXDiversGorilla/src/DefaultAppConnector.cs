/*
 * Implements IAppConnector by swapping an Application's MainPage between the connection, status,
 * issue-detail and error screens and any page handed to Show. The two static factories are the
 * only way to create a connector, and both pass it straight to Coordinator.Initialize.
 * _currentPage records only pages placed by Show, and every built-in screen clears it, so
 * GetCurrentPage returns null while one of those screens is visible.
 */
using System;
using Xamarin.Forms;

namespace UXDivers.Gorilla
{
	/// <summary>
	/// Default application connector.
	/// </summary>
	public class DefaultAppConnector : IAppConnector
	{
		private readonly Application _application;
		private Page _currentPage;

		readonly ContentPage _dummyContentPage = new ContentPage ();

		/// <summary>
		/// Private, so instances come only from the factories, and the Initialized handler removes
		/// itself so it runs at most once.
		/// </summary>
		DefaultAppConnector(Application app)
		{
			_application = app;
			Coordinator.Initialized += CoordinatorInitialized;
		}
		void CoordinatorInitialized(object sender, EventArgs e)
		{
			Coordinator.Initialized -= CoordinatorInitialized;
		}

		/// <summary>
		/// Creates a new application instance simplifying all procedural aspects of conecting the code to the backend.
		/// </summary>
		/// <param name="config">Configuration.</param>
		public static Xamarin.Forms.Application CreateApplication (Config config)
		{
			// Only this nested App forwards sleep and resume to the Coordinator, and an app passed
			// to UseApplication gets no such forwarding here.
			var application = new App {
				MainPage = new ContentPage()
			};
			
			Coordinator.Initialize(new DefaultAppConnector(application), config);
			
			return application;
		}

		/// <summary>
		/// Lets the application be connected to the backend.
		/// </summary>
		/// <param name="app">Application.</param>
		/// <param name="config">Configuration.</param>
		public static Xamarin.Forms.Application UseApplication(Xamarin.Forms.Application app, Config config)
		{
			Coordinator.Initialize(new DefaultAppConnector(app), config);

			return app;
		}

		public void PresentConnectionPage()
		{
			_currentPage = null;
			_application.MainPage = new ConnectPage();
			_application.MainPage.BindingContext = new ConnectPageViewModel();
		}

		public void PresentStatusPage(bool userRequested)
		{
			_currentPage = null;

			var statusPage = new StatusPage ();

			var navigation = new NavigationPage ( statusPage );

			// The closure captures navigation so a tapped issue is pushed onto this status page's
			// own stack.
			var statusViewModel = new StatusPageViewModel ((issue) => {

				PresentIssueDetailsPage(issue, navigation.Navigation);

			});

			statusPage.BindingContext
				= statusViewModel;
	
			_application.MainPage = navigation;
		}

		public void PresentIssueDetailsPage(Issue issue, INavigation navigation)
		{
			var issueDetailsPage = new IssueDetailsPage {
				BindingContext = new IssueDetailsPageViewModel(issue)
			};
			// The returned task is not awaited, so this method returns before the push completes.
			navigation.PushAsync(issueDetailsPage);
		}

		public void PresentErrorPage(string message, Exception exception)
		{
			_currentPage = null;
			_application.MainPage = new ErrorPage (){
				BindingContext = new ErrorPageViewModel(message, exception)
			};
		}

		public void PresentErrorPage(Exception exception)
		{
			_currentPage = null;
			_application.MainPage = new ErrorPage (){
				BindingContext = new ErrorPageViewModel(exception)
			};
		}

		public void Show(Page page, Action<Exception> onCompleted)
		{
			// A null page leaves MainPage unchanged and still reports success with null.
			if (page != null) {
				try {
					_application.MainPage = page;
				} catch (Exception ex) {
					Logger.LogError (ex);
					try {
						// If assigning the page throws, an empty page is set first and the
						// assignment is retried on the main thread. onCompleted then receives null
						// or the retry's exception, and it does so after Show has already
						// returned.
						_application.MainPage = _dummyContentPage;
					} catch (Exception exx) {
						Logger.LogError (exx);
					}
					Device.BeginInvokeOnMainThread (() => {
						Exception error = null;
						try {
							_application.MainPage = page;
							_currentPage = page;

						} catch (Exception exx) {
							Logger.LogError (exx);
							error = exx;
						}
						onCompleted.Invoke(error);
					});
					// Returning here stops onCompleted from also being called synchronously below.
					return;
				}
				_currentPage = page;
				onCompleted.Invoke(null);
			} else {
				onCompleted.Invoke(null);
			}
		}

		public Page GetCurrentPage()
		{
			return _currentPage;
		}

		class App : Application
		{
			public App()
			{
			}
			
			protected override void OnSleep()
			{
				base.OnSleep();
				// The check keeps lifecycle events that arrive before Initialize from touching
				// Coordinator.Instance.
				if (Coordinator.IsInitialized)
					Coordinator.Instance.Sleep();
			}
			
			protected override void OnResume()
			{
				base.OnResume();
				if (Coordinator.IsInitialized)
					Coordinator.Instance.WakeUp();
			}
		}
	}
}
