/*
 * Code-behind for the error screen that only loads its XAML.
 */
using Xamarin.Forms;

namespace UXDivers.Gorilla
{
	public partial class ErrorPage : ContentPage
	{
		public ErrorPage()
		{
			InitializeComponent ();
		}
	}
}
