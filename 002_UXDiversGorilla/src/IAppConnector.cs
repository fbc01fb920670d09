using System;
using Xamarin.Forms;

namespace UXDivers.Gorilla
{
	/// <summary>
    /// Allow the user to change screen to the default screen created by Gorilla for.
    /// Hierarchy Inspection, Connection Screen and Error Reporting.
	/// </summary>
	public interface IAppConnector
	{
		void PresentConnectionPage();
		void PresentStatusPage(bool userRequested);
		void PresentErrorPage(string message, Exception exception);
		void PresentErrorPage(Exception exception);

		void Show(Xamarin.Forms.Page page, Action<Exception> onCompleted);

		Page GetCurrentPage();
	}
}
